/*
 * Issues and checks OAuth state tokens bound to a session id. Generate stores each random token
 * with its session in a process-wide list, where each entry expires 45 minutes after it is
 * created. IsValid purges expired entries, then looks for an exact token and session pair. All
 * access to the list goes through one lock, and the list exists only in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Web;

namespace DorriRio
{
    class StateToken
    {
        class ExpirableStateToken
        {
            public DateTime ExpiresAt { get; private set; }

            public string StateToken { get; private set; }

            public string SessionId { get; private set; }

            public ExpirableStateToken(string stateToken, string sessionId)
            {
                ExpiresAt = DateTime.Now.AddMinutes(45);
                StateToken = stateToken;
                SessionId = sessionId;
            }
        }

        private static object pendingTokensLock = new object();

        private static List<ExpirableStateToken> pendingTokens = new List<ExpirableStateToken>();

        internal static string Generate(string sessionId)
        {
            Byte[] bytes = new Byte[50];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }

            // Fifty random bytes encode to a 68-character URL-safe string.
            var state_token = HttpServerUtility.UrlTokenEncode(bytes);

            lock (pendingTokensLock)
            {
                pendingTokens.Add(new ExpirableStateToken(state_token, sessionId));
            }

            return state_token;
        }

        internal static bool IsValid(string stateToken, string sessionId)
        {
            lock (pendingTokensLock)
            {
                // Each check removes expired entries. A matching entry is not removed, so the same
                // pair stays valid until it expires.
                pendingTokens.RemoveAll(t => t.ExpiresAt < DateTime.Now);

                return pendingTokens.Exists(t => string.Equals(t.StateToken, stateToken) && string.Equals(t.SessionId, sessionId));
            }
        }

        internal static string DumpPendingTokens()
        {
            lock (pendingTokensLock)
            {
                // Produces one line per pending entry, in the form token | session | expiry.
                // Expired entries that have not yet been purged are included.
                return string.Join(
                    "\r\n",
                    pendingTokens.Select(
                        t => string.Join(
                            " | ",
                            new[] {
                                t.StateToken,
                                t.SessionId,
                                t.ExpiresAt.ToString()
                            }
                        )
                    )
                );
            }
        }
    }
}
