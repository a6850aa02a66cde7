/*
 * Wraps the OAuth server endpoints: building the authorization URL with a session-bound state
 * token, exchanging a code for tokens, refreshing tokens and introspecting an access token. Each
 * call builds a new RestClient and returns RestSharp's deserialized Data, which callers treat as
 * possibly null.
 */
using DorriRio.Leap.Models;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using RestSharp;
using System;

namespace DorriRio.Leap
{
    class Authorization
    {
        internal static string GetAuthUrl(string sessionId)
        {
            //Create a state token
            var state_token = StateToken.Generate(sessionId);

            return OAuthConstants.Url.Authorization(state_token);
        }

        internal static string GetOauthIdFromCodeToken(string code)
        {
            var authorizationCodes = GetTokens(code);
            var info = GetTokenInfo(authorizationCodes.access_token);

            // Chains the code exchange and introspection to return the token's subject, or an
            // empty string when introspection returns nothing.
            if (info == null)
                return "";

            return info.sub;
        }

        internal static AuthorizationCodes GetTokens(string code)
        {
            var client = new RestClient(OAuthConstants.Url.BaseUrl);
            var request = new RestRequest(OAuthConstants.Url.Token, Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddParameter("code", code);
            request.AddParameter("client_id", OAuthConstants.Inovar.ClientId);
            request.AddParameter("client_secret", OAuthConstants.Inovar.ClientSecret);
            // The authorization_code grant sends the configured redirect URI again; it must match
            // the one used in the authorization request.
            request.AddParameter("redirect_uri", OAuthConstants.Url.RedirectUrl);
            request.AddParameter("grant_type", "authorization_code");

            IRestResponse<AuthorizationCodes> response = client.Execute<AuthorizationCodes>(request);

            return response.Data;
        }

        internal static AuthorizationCodes RefreshTokens(string refreshToken)
        {
            var client = new RestClient(OAuthConstants.Url.BaseUrl);
            var request = new RestRequest(OAuthConstants.Url.Token, Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddParameter("client_id", OAuthConstants.Inovar.ClientId);
            request.AddParameter("client_secret", OAuthConstants.Inovar.ClientSecret);
            request.AddParameter("grant_type", "refresh_token");
            // The refresh grant sends no redirect URI. Callers store the returned pair in place of
            // the old tokens.
            request.AddParameter("refresh_token", refreshToken);

            IRestResponse<AuthorizationCodes> response = client.Execute<AuthorizationCodes>(request);

            return response.Data;
        }

        internal static TokenInfo GetTokenInfo(string accessToken)
        {
            var client = new RestClient(OAuthConstants.Url.BaseUrl);
            var request = new RestRequest(OAuthConstants.Url.TokenInfo, Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            // Callers read a blank sub in the result as a sign of an expired or unknown token.
            request.AddParameter("token", accessToken);

            IRestResponse<TokenInfo> response = client.Execute<TokenInfo>(request);

            return response.Data;
        }
    }
}
