/*
 * Token endpoint response. The property names follow the JSON fields so RestSharp can fill them,
 * and ToString serializes the object back to JSON.
 */
namespace DorriRio.Leap.Models
{
    public class AuthorizationCodes
    {
        public int expires_in { get; set; }
        public string token_type { get; set; }
        public string refresh_token { get; set; }
        public string id_token { get; set; }
        public string access_token { get; set; }

        public override string ToString()
        {
            return this.ToJson();
        }
    }
}
