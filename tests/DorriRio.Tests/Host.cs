using InovarMais.Core;
using Leap;
using System;
using System.Configuration;
using System.IO;
using System.Net;

namespace DorriRio.Tests
{
    /// <summary>
    /// What the host web application holds, for every test: fresh database files with its staff
    /// and student rows, and the sign-in service (the stand-in in stubs/Leap) on 127.0.0.1.
    /// </summary>
    public class Host : IDisposable
    {
        internal const string StaffAccount = "conta-docente";
        internal const string StudentAccount = "conta-aluno";
        internal const string StudentAccountWithoutLogin = "conta-aluno-sem-login";

        internal readonly LeapServer Leap = new LeapServer(ConfigurationManager.AppSettings["solvolix.oauth.base.url"]);

        public Host()
        {
            foreach (var file in new[] { "InovarMais.db", "inovarmais_gacto.db" })
                File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));

            SQL.X(
                BdItem.inovarmais_gacto,
                "create table Utilizador(Pk_Utilizador int, login varchar(50)); insert into Utilizador values (1, 'prof.silva')"
            );

            SQL.X(
                BdItem.InovarMais,
                @"
create table LoginDoAluno(Fk_Aluno int, login varchar(50));
create table I_IdentAluno(Pk_IdentAluno int, NumeroProcesso varchar(20));
insert into LoginDoAluno values (10, 'aluno.costa');
insert into I_IdentAluno values (10, '2024010'), (11, '2024011')"
            );

            // The first touch of Auther runs its migrations, which make the tables linked below.
            Auther.OauthActive();

            SQL.X(
                BdItem.InovarMais,
                @"
insert into API_OauthUtilizador(Fk_Utilizador, OauthId) values (1, 'conta-docente');
insert into API_OauthAluno(Fk_Aluno, OauthId) values (10, 'conta-aluno'), (11, 'conta-aluno-sem-login')"
            );

            Leap.Start();
        }

        /// <summary>
        /// Signs the account in at the address that GetAuthUrl gives, as the browser does, and
        /// takes state and code from the redirect.
        /// </summary>
        internal static (string state, string code) SignIn(string session, string account)
        {
            var request = (HttpWebRequest)WebRequest.Create(Auther.GetAuthUrl(session) + "&login=" + account);
            request.AllowAutoRedirect = false;

            using (var response = request.GetResponse())
            {
                var query = new Uri(response.Headers["Location"]).Query.TrimStart('?').Split('&', '=');

                return (Uri.UnescapeDataString(query[3]), query[1]);
            }
        }

        public void Dispose()
        {
            Leap.Dispose();
        }
    }
}
