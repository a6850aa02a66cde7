/*
 * Data object whose snake_case properties follow the JSON it maps to; ToString returns its JSON
 * form.
 */
namespace DorriRio.Leap.Models
{
    public class ActivationDetails
    {
        public string uid_account { get; set; }
        public string status { get; set; }
        public string activation_date { get; set; }

        public override string ToString()
        {
            return this.ToJson();
        }
    }
}
