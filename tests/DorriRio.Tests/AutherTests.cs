using DorriRio.DAL;
using DorriRio.Leap;
using InovarMais.Core;
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace DorriRio.Tests
{
    public class AutherTests : IClassFixture<Host>
    {
        private readonly Host host;

        public AutherTests(Host host)
        {
            this.host = host;
        }

        [Fact]
        public void FirstTouchCreatesTheTablesAndRecordsEachVersionOnce()
        {
            foreach (var table in new[] { "API_OauthUtilizador", "API_OauthAluno" })
            {
                // A select over the whole table yields its columns whatever rows other tests have
                // added.
                var columns = SQL.Q(BdItem.InovarMais, "select * from " + table).Columns;

                Assert.True(columns.Contains("SessionId") && columns.Contains("access_token") && columns.Contains("refresh_token"));
            }

            // Auther is touched by Host and again by the tests, so finding exactly versions 1 and
            // 2 shows that repeated touches record no version twice.
            var versions = SQL.Q(BdItem.InovarMais, "select Version from VersionedHistory where Registry = 'InovarMais.API' order by Version")
                .Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0]));

            Assert.Equal(new[] { 1, 2 }, versions);
        }

        [Fact]
        public void GetAuthUrlGivesTheSignInAddressWithAStateValidForItsSessionOnly()
        {
            var url = Auther.GetAuthUrl("sessao-1");
            // Takes all text after "&state=" (seven characters), so this holds only while state is
            // the last parameter: "...&state=ab12" gives "ab12".
            var state = url.Substring(url.IndexOf("&state=") + 7);

            Assert.StartsWith("http://127.0.0.1:5077/oauth2/authorization?client_id=inovar-testes&", url);
            Assert.Contains("&redirect_uri=http://127.0.0.1/inovar/oauth&", url);
            Assert.Contains(state + " | sessao-1", Auther.DumpPendingTokens());
            Assert.True(Auther.StateTokenIsValid("sessao-1", state));
            Assert.False(Auther.StateTokenIsValid("sessao-outra", state));
        }

        [Fact]
        public void StaffSignInGivesTheLinkedLoginAndStoresTheTokens()
        {
            var (state, code) = Host.SignIn("sessao-2", Host.StaffAccount);

            Assert.Equal("", Auther.GetStaffLoginFor("sessao-2", "estado-errado", code));
            Assert.Null(OauthRepository.TokensFromSession("sessao-2").access_token);

            Assert.Equal("prof.silva", Auther.GetStaffLoginFor("sessao-2", state, code));
            Assert.NotEmpty(OauthRepository.TokensFromSession("sessao-2").access_token);

            (state, code) = Host.SignIn("sessao-2b", "conta-sem-ligacao");

            // An account with no API_OauthUtilizador row gets no login and leaves no tokens
            // stored.
            Assert.Equal("", Auther.GetStaffLoginFor("sessao-2b", state, code));
            Assert.Null(OauthRepository.TokensFromSession("sessao-2b").access_token);
        }

        [Fact]
        public void StoredStaffSessionIsRefreshedWhenItsAccessTokenEndsAndClearedWhenTheRefreshFails()
        {
            var (state, code) = Host.SignIn("sessao-3", Host.StaffAccount);
            Auther.GetStaffLoginFor("sessao-3", state, code);
            var first = OauthRepository.TokensFromSession("sessao-3");

            Assert.Equal("prof.silva", Auther.GetStaffLoginFor("sessao-3"));

            host.Leap.End(first.access_token);
            Assert.Equal("prof.silva", Auther.GetStaffLoginFor("sessao-3"));

            var refreshed = OauthRepository.TokensFromSession("sessao-3");
            Assert.NotEqual(first.access_token, refreshed.access_token);
            Assert.NotEqual(first.refresh_token, refreshed.refresh_token);

            // Ending both tokens makes the refresh fail, after which the session answers "" and
            // its stored tokens are gone.
            host.Leap.End(refreshed.access_token);
            host.Leap.End(refreshed.refresh_token);
            Assert.Equal("", Auther.GetStaffLoginFor("sessao-3"));
            Assert.Null(OauthRepository.TokensFromSession("sessao-3").access_token);
        }

        [Fact]
        public void StudentSignInGivesTheStudentLoginElseTheProcessNumber()
        {
            var (state, code) = Host.SignIn("sessao-4", Host.StudentAccount);

            Assert.Equal("aluno.costa", Auther.GetStudentLoginFor("sessao-4", state, code));
            host.Leap.End(OauthRepository.TokensFromSession("sessao-4").access_token);
            Assert.Equal("aluno.costa", Auther.GetStudentLoginFor("sessao-4"));

            (state, code) = Host.SignIn("sessao-4b", Host.StudentAccountWithoutLogin);

            // Account 11 has no LoginDoAluno row, so its I_IdentAluno process number, 2024011, is
            // given instead, both at sign-in and from the stored session.
            Assert.Equal("2024011", Auther.GetStudentLoginFor("sessao-4b", state, code));
            Assert.Equal("2024011", Auther.GetStudentLoginFor("sessao-4b"));
        }

        [Fact]
        public void TokenCallsAndMeAnswerForTheSignedInAccount()
        {
            var (state, code) = Host.SignIn("sessao-5", Host.StaffAccount);
            var tokens = Auther.GetTokens(code);
            var info = Auther.GetTokenInfo(tokens.access_token);

            Assert.Equal(Host.StaffAccount, info.sub);
            Assert.Equal("inovar-testes", info.aud);
            Assert.Equal(Host.StaffAccount, Auther.Me(tokens.access_token).uid);
            Assert.Null(Auther.Me().uid);
            Assert.False(UserAccounts.DeleteUserAccount(Host.StaffAccount)); // the stand-in serves no deletion: refused
            Assert.True(Auther.OauthActive());
        }

        [Fact]
        public void LogoutClearsTheSessionAndReturnsTheReport()
        {
            var (state, code) = Host.SignIn("sessao-6", Host.StaffAccount);
            Auther.GetStaffLoginFor("sessao-6", state, code);

            var report = Auther.Logout("sessao-6");

            Assert.Contains("status:", report);
            Assert.DoesNotContain("error", report);
            Assert.Null(OauthRepository.TokensFromSession("sessao-6").access_token);
            Assert.Equal("", Auther.GetStaffLoginFor("sessao-6"));
        }
    }
}
