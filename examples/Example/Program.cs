using DorriRio;
using InovarMais.Core;
using System;
using System.Net;

namespace Example
{
    /// <summary>
    /// Plays the calling web application: signs one account in as staff or student through
    /// Auther, against the sign-in stand-in that examples/run starts.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2 || (args[0] != "staff" && args[0] != "student"))
            {
                Console.WriteLine("usage: Example.exe staff|student <account id>");
                return 2;
            }

            var staff = args[0] == "staff";
            var session = Guid.NewGuid().ToString("N");
            Func<string> sessionLogin = () => staff ? Auther.GetStaffLoginFor(session) : Auther.GetStudentLoginFor(session);

            Console.WriteLine("OauthActive: " + Auther.OauthActive());
            MakeHostRows();

            var url = Auther.GetAuthUrl(session);
            Console.WriteLine("GetAuthUrl: " + url);

            var (state, code) = SignIn(url, args[1]);
            Console.WriteLine("login (session, state, code): " + (staff ? Auther.GetStaffLoginFor(session, state, code) : Auther.GetStudentLoginFor(session, state, code)));
            Console.WriteLine("login (session): " + sessionLogin());

            (state, code) = SignIn(Auther.GetAuthUrl(session), args[1]);
            var tokens = Auther.GetTokens(code);
            Console.WriteLine("GetTokens: " + tokens);
            Console.WriteLine("GetTokenInfo: " + Auther.GetTokenInfo(tokens.access_token));
            Console.WriteLine("Me: " + Auther.Me(tokens.access_token));

            Console.WriteLine("Logout: " + Auther.Logout(session));
            Console.WriteLine("login (session) after logout: " + sessionLogin());

            return 0;
        }

        /// <summary>
        /// The host's rows, made when missing: staff user 1 linked to the account conta-docente,
        /// student 10 linked to conta-aluno. Auther's migrations have made the API_Oauth tables.
        /// </summary>
        private static void MakeHostRows()
        {
            SQL.X(
                BdItem.inovarmais_gacto,
                @"
create table if not exists Utilizador(Pk_Utilizador int primary key, login varchar(50));
insert or ignore into Utilizador values (1, 'prof.silva')"
            );

            SQL.X(
                BdItem.InovarMais,
                @"
create table if not exists LoginDoAluno(Fk_Aluno int primary key, login varchar(50));
create table if not exists I_IdentAluno(Pk_IdentAluno int primary key, NumeroProcesso varchar(20));
insert or ignore into LoginDoAluno values (10, 'aluno.costa');
insert into API_OauthUtilizador(Fk_Utilizador, OauthId)
    select 1, 'conta-docente' where not exists (select 1 from API_OauthUtilizador where OauthId = 'conta-docente');
insert into API_OauthAluno(Fk_Aluno, OauthId)
    select 10, 'conta-aluno' where not exists (select 1 from API_OauthAluno where OauthId = 'conta-aluno')"
            );
        }

        /// <summary>
        /// Signs in at the stand-in as the browser would, without following its redirect, and
        /// takes state and code from the redirect's address.
        /// </summary>
        private static (string state, string code) SignIn(string url, string account)
        {
            var request = (HttpWebRequest)WebRequest.Create(url + "&login=" + Uri.EscapeDataString(account));
            request.AllowAutoRedirect = false;

            using (var response = request.GetResponse())
            {
                var query = new Uri(response.Headers["Location"]).Query.TrimStart('?').Split('&', '=');

                return (Uri.UnescapeDataString(query[3]), query[1]);
            }
        }
    }
}
