/*
 * Exposes the OAuth login flow through static methods. Callers get an authorization URL bound to
 * their session, then resolve the session to a staff or student login, either from a returned code
 * and state or from tokens already stored against the session. Database migrations run once
 * through the class's static initialization. Most methods forward to the Leap HTTP helpers,
 * OauthRepository and StateToken. The GetStaffLoginFor and GetStudentLoginFor overloads combine
 * introspection, refresh and repository lookups to check that the session's stored login still
 * matches the token's subject.
 */
using DorriRio.DAL;
using DorriRio.DAL.Migrations;
using DorriRio.Leap;

namespace DorriRio
{
    public static class Auther
    {
        /// <summary>
        /// The initializer runs all pending migrations during the class's static initialization;
        /// the stored true is never read.
        /// </summary>
        private static bool Inited = Init();

        private static bool Init()
        {
            MigrationBase.RunMigrations();

            return true;
        }

        public static string DumpPendingTokens()
        {
            return StateToken.DumpPendingTokens();
        }

        public static Leap.Models.UserAccount Me(string accessToken)
        {
            return UserAccounts.GetMe(accessToken);
        }

        public static Leap.Models.UserAccount Me()
        {
            return UserAccounts.GetMe();
        }

        public static bool StateTokenIsValid(string session, string state)
        {
            // The arguments go to StateToken.IsValid in the reverse order, state first.
            return StateToken.IsValid(state, session);
        }

        public static Leap.Models.AuthorizationCodes GetTokens(string code)
        {
            return Leap.Authorization.GetTokens(code);
        }

        public static Leap.Models.TokenInfo GetTokenInfo(string access_token)
        {
            return Leap.Authorization.GetTokenInfo(access_token);
        }

        public static bool OauthActive()
        {
            // OAuth counts as active whenever a non-blank redirect URL is configured.
            return !string.IsNullOrWhiteSpace(OAuthConstants.Url.RedirectUrl);
        }

        public static string Logout(string session)
        {
            return Leap.Authentication.Logout(session);
        }

        //Step 1
        public static string GetAuthUrl(string sessionId)
        {
            return Leap.Authorization.GetAuthUrl(sessionId);
        }

        //Step 2 (default)
        public static string GetStaffLoginFor(string session)
        {
            // The login and the tokens are both looked up by session id. TokensFromSession returns
            // an empty object rather than null when no row matches, so the blank check below
            // handles an unknown session.
            var docente_login = OauthRepository.StaffLoginFromSession(session);
            var tokens = OauthRepository.TokensFromSession(session);

            if (string.IsNullOrWhiteSpace(docente_login) || string.IsNullOrWhiteSpace(tokens.access_token))
                return "";

            var oauthInfo = Authorization.GetTokenInfo(tokens.access_token);

            // A blank subject from introspection is treated as an expired or unknown access token,
            // so one refresh is tried. If the refresh yields no access token, the session's stored
            // tokens are cleared and the login is refused.
            if (string.IsNullOrWhiteSpace(oauthInfo?.sub)) //try refresh
            {
                tokens = Authorization.RefreshTokens(tokens.refresh_token);

                if (string.IsNullOrWhiteSpace(tokens?.access_token))
                {
                    OauthRepository.ClearSession(session);
                    return "";
                }

                oauthInfo = Authorization.GetTokenInfo(tokens.access_token);
            }

            var docente_login_from_sub = OauthRepository.StaffLoginFromOauthId(oauthInfo?.sub);

            // The login stored for the session must equal the one mapped to the token's subject.
            // For example, a session row for login x whose refreshed token maps to login y returns
            // empty.
            if (docente_login != docente_login_from_sub)
                return "";

            // Writes the possibly refreshed tokens back to every row with this subject.
            OauthRepository.SetTokensToSession(session, tokens, oauthInfo);

            return docente_login;
        }

        //Step 2 (used only with tokens not yet associated to a session)
        public static string GetStaffLoginFor(string session, string state, string code)
        {
            // The state must be one that GetAuthUrl issued for this same session and that has not
            // yet expired.
            if (!StateToken.IsValid(state, session))
                return "";

            var authCodes = Authorization.GetTokens(code);
            var oauthInfo = Authorization.GetTokenInfo(authCodes?.access_token);

            var staffLogin = OauthRepository.StaffLoginFromOauthId(oauthInfo?.sub);

            // Tokens are bound to the session only when the subject maps to a known login;
            // otherwise the empty login is returned and nothing is written.
            if (!string.IsNullOrWhiteSpace(staffLogin))
                OauthRepository.SetTokensToSession(session, authCodes, oauthInfo);

            return staffLogin;         
        }

        //Step 2 (default)
        public static string GetStudentLoginFor(string session)
        {
            // Runs the same checks as the staff overload, against the student link table.
            var studentLogin = OauthRepository.StudentLoginFromSession(session);

            if (string.IsNullOrWhiteSpace(studentLogin))
                return "";

            var tokens = OauthRepository.TokensFromSession(session);

            if (string.IsNullOrWhiteSpace(tokens.access_token))
                return "";

            var oauthInfo = Authorization.GetTokenInfo(tokens.access_token);

            if (string.IsNullOrWhiteSpace(oauthInfo?.sub)) //try refresh
            {
                tokens = Authorization.RefreshTokens(tokens.refresh_token);

                if (string.IsNullOrWhiteSpace(tokens?.access_token))
                {
                    OauthRepository.ClearSession(session);
                    return "";
                }

                oauthInfo = Authorization.GetTokenInfo(tokens.access_token);
            }

            var studentLoginFromSub = OauthRepository.StudentLoginFromOauthId(oauthInfo?.sub);

            if (studentLogin != studentLoginFromSub)
                return "";

            OauthRepository.SetTokensToSession(session, tokens, oauthInfo);

            return studentLogin;
        }

        //Step 2 (used only with tokens not yet associated to a session)
        public static string GetStudentLoginFor(string session, string state, string code)
        {
            if (!StateToken.IsValid(state, session))
                return "";

            var authCodes = Authorization.GetTokens(code);
            var oauthInfo = Authorization.GetTokenInfo(authCodes?.access_token);

            var studentLogin = OauthRepository.StudentLoginFromOauthId(oauthInfo?.sub);

            if (!string.IsNullOrWhiteSpace(studentLogin))
                OauthRepository.SetTokensToSession(session, authCodes, oauthInfo);

            return studentLogin;
        }
    }
}
