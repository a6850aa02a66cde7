// Stand-in for the OAuth2 sign-in and accounts service that src/Leap calls over HTTP. A sign-in
// service is not rebuilt here: this plain stand-in answers the calls that src/Leap makes, keeps
// its codes and tokens in memory, and takes the `login` query parameter of the authorization
// address as the account id that signs in (it stands for the sign-in form).
using RestSharp.Serialization.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading;

namespace Leap
{
    public class LeapServer : IDisposable
    {
        class Grant
        {
            public string Account;
            public string ClientId;
            public string Id;
            public DateTime IssuedAt;
        }

        private const int Lifetime = 3600;

        private readonly HttpListener listener = new HttpListener();
        private readonly string baseAddress;
        private readonly Dictionary<string, Grant> codes = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> accessTokens = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> refreshTokens = new Dictionary<string, Grant>();

        public LeapServer(string baseAddress)
        {
            this.baseAddress = baseAddress;
            listener.Prefixes.Add(baseAddress);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// For tests only: ends a token before its time.
        /// </summary>
        public void End(string token)
        {
            lock (codes)
            {
                accessTokens.Remove(token);
                refreshTokens.Remove(token);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;

                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }

                lock (codes)
                {
                    Answer(context.Request, context.Response);
                }

                context.Response.Close();
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath.Substring(new Uri(baseAddress).AbsolutePath.Length);
            var query = Parse(request.Url.Query.TrimStart('?'));
            var form = Parse(request.ContentType == "application/x-www-form-urlencoded" ? new StreamReader(request.InputStream).ReadToEnd() : "");

            switch (request.HttpMethod + " " + path)
            {
                case "GET oauth2/authorization":
                    Authorize(query, response);
                    break;
                case "POST oauth2/token":
                    Token(form, response);
                    break;
                case "POST oauth2/tokeninfo":
                    TokenInfo(form["token"], response);
                    break;
                case "GET user_accounts/me":
                    Me(request.Headers["Authorization"] ?? "", response);
                    break;
                case "POST authentication/logout":
                    break;
                default:
                    response.StatusCode = 404;
                    break;
            }
        }

        private void Authorize(NameValueCollection query, HttpListenerResponse response)
        {
            if (query["response_type"] != "code" || string.IsNullOrEmpty(query["login"]) || string.IsNullOrEmpty(query["redirect_uri"]))
            {
                Error(response, 400, "invalid_request");
                return;
            }

            var code = NewToken();
            // The code is kept with its account only, not with a client, a redirect address or a
            // time, so any client can trade it and it lasts until traded. An OAuth2 server binds
            // the code to the client and redirect address it was issued for, and makes it expire
            // shortly after issue.
            codes[code] = new Grant { Account = query["login"] };

            response.Redirect(query["redirect_uri"] + "?code=" + code + "&state=" + Uri.EscapeDataString(query["state"] ?? ""));
        }

        private void Token(NameValueCollection form, HttpListenerResponse response)
        {
            Grant grant;
            var grantType = form["grant_type"];

            // Only the grant type and the code or refresh token are checked. The client id is
            // copied into the new grant as given and no client secret is read, whereas an OAuth2
            // server authenticates a confidential client at this endpoint.
            if (!(grantType == "authorization_code" && Take(codes, form["code"], out grant))
                && !(grantType == "refresh_token" && Take(refreshTokens, form["refresh_token"], out grant)))
            {
                Error(response, 400, "invalid_grant");
                return;
            }

            var issued = new Grant { Account = grant.Account, ClientId = form["client_id"], Id = NewToken(), IssuedAt = DateTime.UtcNow };
            var accessToken = NewToken();
            var refreshToken = NewToken();
            accessTokens[accessToken] = issued;
            refreshTokens[refreshToken] = issued;

            Json(response, 200, new Dictionary<string, object>
            {
                { "access_token", accessToken },
                { "refresh_token", refreshToken },
                { "token_type", "Bearer" },
                { "expires_in", Lifetime }
            });
        }

        private void TokenInfo(string accessToken, HttpListenerResponse response)
        {
            var grant = Live(accessToken);

            if (grant == null)
            {
                Error(response, 400, "invalid_token");
                return;
            }

            var issuedAt = (long)(grant.IssuedAt - new DateTime(1970, 1, 1)).TotalSeconds;

            Json(response, 200, new Dictionary<string, object>
            {
                { "sub", grant.Account },
                { "iss", baseAddress },
                { "aud", grant.ClientId },
                { "iat", issuedAt },
                { "exp", issuedAt + Lifetime },
                { "jti", grant.Id }
            });
        }

        private void Me(string authorization, HttpListenerResponse response)
        {
            var grant = authorization.StartsWith("Bearer ") ? Live(authorization.Substring(7)) : null;

            if (grant == null)
                Error(response, 401, "unauthorized");
            else
                Json(response, 200, new Dictionary<string, object> { { "uid", grant.Account } });
        }

        private Grant Live(string accessToken)
        {
            Grant grant;

            if (accessToken == null || !accessTokens.TryGetValue(accessToken, out grant) || grant.IssuedAt.AddSeconds(Lifetime) < DateTime.UtcNow)
                return null;

            return grant;
        }

        private static bool Take(Dictionary<string, Grant> store, string key, out Grant grant)
        {
            grant = null;

            return key != null && store.TryGetValue(key, out grant) && store.Remove(key);
        }

        private static string NewToken()
        {
            return Guid.NewGuid().ToString("N");
        }

        private static void Error(HttpListenerResponse response, int status, string error)
        {
            Json(response, status, new Dictionary<string, object> { { "error", error } });
        }

        private static void Json(HttpListenerResponse response, int status, Dictionary<string, object> body)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(new JsonSerializer().Serialize(body));

            response.StatusCode = status;
            response.ContentType = "application/json";
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads a query string or a urlencoded form (not with HttpUtility, which under xunit on Mono made
        /// the test's connection strings vanish).
        /// </summary>
        private static NameValueCollection Parse(string text)
        {
            var values = new NameValueCollection();

            foreach (var pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                values[Decode(parts[0])] = parts.Length > 1 ? Decode(parts[1]) : "";
            }

            return values;
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            using (var server = new LeapServer(args[0]))
            {
                server.Start();
                Console.WriteLine("Leap stand-in listening on " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
