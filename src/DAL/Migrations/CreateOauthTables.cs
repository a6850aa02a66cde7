/*
 * Schema version 1 creates the two tables that link an OAuth subject id to a staff user key or to
 * a student key. Each table has an identity primary key and a creation timestamp.
 */
using InovarMais.Core;

namespace DorriRio.DAL.Migrations
{
    class CreateOauthTables : MigrationBase
    {
        protected override string Description
        {
            get { return "Estruturas para suportar o registo dos dados oauth2 que suportam o SSO Solvolix."; }
        }

        protected override int VersionNumber
        {
            get { return 1; }
        }

        protected override void Run()
        {
            // OauthId and the foreign key are required; CreatedOn may be null.
            SQL.X(
                BdItem.InovarMais,
                @"
create table dbo.API_OauthUtilizador(
	Pk_OauthUtilizador int identity primary key,
	Fk_Utilizador int not null,
	OauthId varchar(50) not null,
    CreatedOn datetime)"
            );

            SQL.X(
                BdItem.InovarMais,
                @"
create table dbo.API_OauthAluno(
	Pk_OauthAluno int identity primary key,
	Fk_Aluno int not null,
	OauthId varchar(50) not null,
    CreatedOn datetime)"
            );
        }
    }
}
