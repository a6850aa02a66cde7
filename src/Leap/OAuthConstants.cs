/*
 * Gathers the OAuth client settings, endpoint paths and scope names for the Leap accounts service.
 * Credentials and the base and redirect URLs are read from appSettings when each nested class is
 * first used, so a missing key leaves null. Most paths are relative; only Authorization builds a
 * full URL.
 */
using System.Configuration;

namespace DorriRio.Leap
{
    internal static class OAuthConstants
    {
        internal static class Inovar
        {
            internal static string ClientId = ConfigurationManager.AppSettings["solvolix.oauth.client.id"];
            internal static string ClientSecret = ConfigurationManager.AppSettings["solvolix.oauth.client.secret"];
            internal static string ApiKey = ConfigurationManager.AppSettings["solvolix.oauth.api.key"];
        }

        internal static class Url
        {
            internal static string BaseUrl = ConfigurationManager.AppSettings["solvolix.oauth.base.url"];
            internal static string RedirectUrl = ConfigurationManager.AppSettings["solvolix.oauth.redirect.url"];

            internal const string Token = "oauth2/token";

            internal const string TokenInfo = "oauth2/tokeninfo";
            /// <summary>
            /// BaseUrl is joined to the path with no separator, so it must end with a slash; only
            /// the openid scope is requested, and the state token is inserted as given.
            /// </summary>
            internal static string Authorization(string stateToken)
            {
                return "{0}oauth2/authorization?client_id={1}&response_type=code&scope={2}&redirect_uri={3}&state={4}"
                    .FormatWith(BaseUrl, Inovar.ClientId, string.Join(" ", Scope.OpenId), RedirectUrl, stateToken);
            }

            internal const string Logout = "authentication/logout";

            private const string BaseUserAccountsUrl = "user_accounts";

            internal const string PostUserAccount = BaseUserAccountsUrl;

            /// <summary>
            /// The account id is appended as given, e.g. "42" gives user_accounts/42.
            /// </summary>
            internal static string DeleteUserAccount(string accountId)
            {
                return "{0}/{1}".FormatWith(BaseUserAccountsUrl, accountId);
            }

            /// <summary>
            /// Paging is appended only when offset plus limit is positive: (0, 0) yields
            /// user_accounts, while (10, 20) yields user_accounts?offset=10&amp;limit=20.
            /// </summary>
            internal static string GetUserAccounts(int offset, int limit)
            {
                string url = BaseUserAccountsUrl;
                if ((offset + limit) > 0) url += "?offset={0}&limit={1}".FormatWith(offset,limit);
                return url;
            }

            internal const string GetMe = BaseUserAccountsUrl + "/me";
        }

        internal static class Scope
        {
            internal const string Read = "leap.accounts/useraccounts.me.read";
            internal const string ReadEmail = "leap.accounts/useraccounts.me.email.read";
            internal const string Update = "leap.accounts/useraccounts.me.update";
            internal const string UpdateEmail = "leap.accounts/useraccounts.me.email.update";
            internal const string OpenId = "openid";
        }
    }
}
