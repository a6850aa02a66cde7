/*
 * Reads and writes the OAuth link tables using SQL text built by string formatting. Logins are
 * resolved from an OAuth subject or from a session id, and tokens are stored, read and cleared per
 * session. Staff rows live in API_OauthUtilizador and student rows in API_OauthAluno. Writes touch
 * both tables with the same key, while reads check the staff table first. Every string value
 * placed inside quotes goes through Escape.
 */
using DorriRio.Leap.Models;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using System;
using System.Linq;

namespace DorriRio.DAL
{
    class OauthRepository
    {
        /// <summary>
        /// Doubles single quotes so the value stays inside a T-SQL string literal; for example,
        /// O'Neil becomes O''Neil. Null stays null, and string.Format then writes it as an empty
        /// string.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        internal static AuthorizationCodes TokensFromSession(string sessionId)
        {
            var dt = SQL.Q(
                BdItem.InovarMais,
                "select * from API_OauthUtilizador where SessionId = '{0}'".FormatWith(Escape(sessionId))
            );

            // The staff table is checked first, so a session present in both tables returns the
            // staff row's tokens. When neither table matches, the method returns an empty
            // AuthorizationCodes, never null.
            if (dt.Rows.Count == 0)
            {
                dt = SQL.Q(
                    BdItem.InovarMais,
                    "select * from API_OauthAluno where SessionId = '{0}'".FormatWith(Escape(sessionId))
                );

                if (dt.Rows.Count == 0)
                    return new AuthorizationCodes();
            }

            var row = dt.Rows[0];

            return new AuthorizationCodes
            {
                access_token = row.Try("access_token"),
                refresh_token = row.Try("refresh_token"),
            };
        }

        internal static string StaffLoginFromOauthId(string oauthId)
        {
            return StaffLoginWith("OauthId", oauthId);
        }

        internal static string StaffLoginFromSession(string session)
        {
            return StaffLoginWith("SessionId", session);
        }

        private static string StaffLoginWith(string field, string value)
        {
            // Resolves the login in two steps. It first reads the user key from the link table,
            // with 0 passed as the fallback. It then reads the login from Utilizador in the
            // separate inovarmais_gacto database, with an empty string as the fallback.
            var userNumber = SQL.Q(
                BdItem.InovarMais,
                "select Fk_Utilizador from API_OauthUtilizador where {0} = '{1}'".FormatWith(field, Escape(value))
            ).FirstCell<int>(0);

            var docente_login = SQL.Q(
                BdItem.inovarmais_gacto,
                "select login from Utilizador where Pk_Utilizador = {0}".FormatWith(userNumber)
            ).FirstCell("");

            return docente_login;
        }

        internal static string StudentLoginFromOauthId(string oauthId)
        {
            return StudentLoginWith("OauthId", oauthId);
        }

        internal static string StudentLoginFromSession(string session)
        {
            return StudentLoginWith("SessionId", session);
        }

        internal static string StudentLoginWith(string field, string value)
        {
            var studentNumber = SQL.Q(
                BdItem.InovarMais,
                "select Fk_Aluno from API_OauthAluno where {0} = '{1}'".FormatWith(field, Escape(value))
            ).FirstCell<int>(0);

            var aluno = SQL.Q(
                BdItem.InovarMais,
                "select login from LoginDoAluno where Fk_Aluno = {0}".FormatWith(studentNumber)
            ).FirstCell("");

            // A student without a LoginDoAluno entry falls back to their NumeroProcesso, looked up
            // in I_IdentAluno with the same key.
            if (string.IsNullOrEmpty(aluno))
            {
                aluno = SQL.Q(
                    BdItem.InovarMais,
                    "select NumeroProcesso from I_IdentAluno where Pk_IdentAluno = {0}".FormatWith(studentNumber)
                ).FirstCell("");
            }

            return aluno;
        }

        internal static void ClearSession(string session)
        {
            // Sets the session and token columns to empty strings, not null, in both tables for
            // every row holding this session.
            SQL.X(
                BdItem.InovarMais,
                @"
update API_OauthAluno set SessionId = '', access_token = '', refresh_token = '' where SessionId = '{0}';
update API_OauthUtilizador set SessionId = '', access_token = '', refresh_token = '' where SessionId = '{0}'"
                .FormatWith(Escape(session))
            );
        }

        internal static void SetTokensToSession(string session, AuthorizationCodes tokens, TokenInfo info)
        {
            // Rows are matched by OauthId rather than by session. The session and tokens therefore
            // land on every link row of this subject in either table, replacing any session stored
            // there before.
            SQL.X(
                BdItem.InovarMais,
                @"
update API_OauthUtilizador set SessionId = '{0}', access_token = '{1}', refresh_token = '{2}' where OauthId = '{3}';
update API_OauthAluno set SessionId = '{0}', access_token = '{1}', refresh_token = '{2}' where OauthId = '{3}';"
                .FormatWith(Escape(session), Escape(tokens.access_token), Escape(tokens.refresh_token), Escape(info.sub))
            );
        }
    }
}
