/*
 * Logs a session out. The stored tokens are cleared locally first, then a logout POST goes to the
 * OAuth server, and a readable text report of the response is returned.
 */
using RestSharp;

namespace DorriRio.Leap
{
    internal class Authentication
    {
        internal static string Logout(string session)
        {
            DAL.OauthRepository.ClearSession(session);

            var client = new RestClient(OAuthConstants.Url.BaseUrl);
            var request = new RestRequest(OAuthConstants.Url.Logout, Method.POST);
            request.AddHeader("Content-Type", "application/json");

            IRestResponse response = client.Execute(request);

            // The report puts any exception and any error message on their own lines, followed by
            // the body and the status description.
            var doc = "";

            if (response.ErrorException != null)
                doc += "exception: " + response.ErrorException.ToJson() + "\r\n";

            if (!string.IsNullOrEmpty(response.ErrorMessage))
                doc += "error message: " + response.ErrorMessage + "\r\n";

            doc += "status: " + response.Content + " " + response.StatusDescription;

            return doc;
        }
    }
}
