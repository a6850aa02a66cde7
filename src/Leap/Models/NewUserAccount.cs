/*
 * Request body for creating an account through UserAccounts.CreateUserAccount. It is sent as JSON,
 * with the locale preset to pt_PT unless the caller changes it.
 */
namespace DorriRio.Leap.Models
{
    public class NewUserAccount
    {
        public string first_name { get; set; }
        public string surname { get; set; }
        public string email { get; set; }
        public string password { get; set; }
        public string default_locale { get; set; }

        public NewUserAccount()
        {
            default_locale = "pt_PT";
        }

        public override string ToString()
        {
            return this.ToJson();
        }
    }
}
