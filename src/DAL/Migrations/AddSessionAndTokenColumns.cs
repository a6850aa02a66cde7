/*
 * Schema version 2 adds nullable SessionId, access_token and refresh_token columns, each
 * varchar(50), to both OAuth link tables, so a session and its tokens can be stored beside the
 * OAuth id. RunMigrations orders by VersionNumber, so this migration runs after the table creation
 * at version 1.
 */
using InovarMais.Core;

namespace DorriRio.DAL.Migrations
{
    class AddSessionAndTokenColumns : MigrationBase
    {
        protected override string Description
        {
            get { return "Adição dos campos SessionId, access_token e refresh_token."; }
        }

        protected override int VersionNumber
        {
            get { return 2; }
        }

        /// <summary>
        /// Each ALTER is sent as a separate statement, one column per call.
        /// </summary>
        protected override void Run()
        {
            SQL.X(
                BdItem.InovarMais,
                "alter table dbo.API_OauthUtilizador add SessionId varchar(50) null"
            );

            SQL.X(
                BdItem.InovarMais,
                "alter table dbo.API_OauthUtilizador add access_token varchar(50) null"
            );

            SQL.X(
                BdItem.InovarMais,
                "alter table dbo.API_OauthUtilizador add refresh_token varchar(50) null"
            );

            SQL.X(
                BdItem.InovarMais,
                "alter table dbo.API_OauthAluno add SessionId varchar(50) null"
            );

            SQL.X(
                BdItem.InovarMais,
                "alter table dbo.API_OauthAluno add access_token varchar(50) null"
            );

            SQL.X(
                BdItem.InovarMais,
                "alter table dbo.API_OauthAluno add refresh_token varchar(50) null"
            );
        }
    }
}
