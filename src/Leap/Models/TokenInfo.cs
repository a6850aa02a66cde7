/*
 * Holds a token-info response whose lowercase property names mirror its keys; ToString returns the
 * JSON produced by ToJson.
 */
namespace DorriRio.Leap.Models
{
    public class TokenInfo
    {
        public long exp { get; set; }

        public string sub { get; set; }

        public string iss { get; set; }

        public string aud { get; set; }

        public string jti { get; set; }

        public long iat { get; set; }

        public override string ToString()
        {
            return this.ToJson();
        }
    }
}
