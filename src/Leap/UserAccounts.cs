/*
 * Calls the OAuth server's account endpoints. Listing, creating and deleting accounts authenticate
 * with the application API key. GetMe reads the current account using either a user's bearer token
 * or the API key. Each call uses a new RestClient. Both GetMe variants return an empty UserAccount
 * on any non-200 status instead of the deserialized body.
 */
using DorriRio.Leap.Models;
using InovarMais.Core;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;

namespace DorriRio.Leap
{
    static class UserAccounts
    {
        internal static List<UserAccount> GetUserAccounts(int offset, int limit)
        {
            var client = new RestClient(OAuthConstants.Url.BaseUrl);
            // The offset and limit values go to the URL builder for paging.
            var request = new RestRequest(OAuthConstants.Url.GetUserAccounts(offset, limit), Method.GET);
            request.AddHeader("Api-Key", OAuthConstants.Inovar.ApiKey);

            IRestResponse<List<UserAccount>> response = client.Execute<List<UserAccount>>(request);

            return response.Data;
        }

        internal static UserAccount CreateUserAccount(NewUserAccount account)
        {
            var client = new RestClient(OAuthConstants.Url.BaseUrl);
            var request = new RestRequest(OAuthConstants.Url.PostUserAccount, Method.POST);
            request.AddHeader("Api-Key", OAuthConstants.Inovar.ApiKey);
            request.AddHeader("Content-Type", "application/json");
            // The object is serialized as the JSON body, so its property names become the field
            // names that are sent.
            request.AddJsonBody(account);

            IRestResponse<UserAccount> response = client.Execute<UserAccount>(request);

            return response.Data;
        }

        internal static bool DeleteUserAccount(string accountId)
        {
            var client = new RestClient(OAuthConstants.Url.BaseUrl);
            var request = new RestRequest(OAuthConstants.Url.DeleteUserAccount(accountId), Method.DELETE);
            request.AddHeader("Api-Key", OAuthConstants.Inovar.ApiKey);

            IRestResponse response = client.Execute(request);

            // Returns true only when the request completed with a success status code; the
            // response body is ignored.
            return response.IsSuccessful;
        }

        public static UserAccount GetMe(string accessToken)
        {
            var client = new RestClient(OAuthConstants.Url.BaseUrl);
            var request = new RestRequest(OAuthConstants.Url.GetMe, Method.GET);
            // The user's access token authenticates this call, so the account returned belongs to
            // the token's owner.
            request.AddHeader("Authorization", "Bearer " + accessToken);
            request.AddHeader("Content-Type", "application/json");

            IRestResponse<UserAccount> response = client.Execute<UserAccount>(request);

            if (response.StatusCode != HttpStatusCode.OK)
                return new UserAccount();

            return response.Data;
        }

        public static UserAccount GetMe()
        {
            var client = new RestClient(OAuthConstants.Url.BaseUrl);
            var request = new RestRequest(OAuthConstants.Url.GetMe, Method.GET);
            // Calls the same endpoint, authenticated with the API key instead of a user token.
            request.AddHeader("Api-Key", OAuthConstants.Inovar.ApiKey);
            request.AddHeader("Content-Type", "application/json");

            IRestResponse<UserAccount> response = client.Execute<UserAccount>(request);

            if (response.StatusCode != HttpStatusCode.OK)
                return new UserAccount();

            return response.Data;
        }
    }
}
