using System.Net;
using System.Text;

namespace Stokes
{
    public static class Http
    {
        /// <summary>
        /// Posts the url-encoded parameters as a form and returns the answer's text, or null when
        /// no server answers.
        /// </summary>
        public static string Post(string url, string parameters)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    return client.UploadString(url, parameters);
                }
            }
            catch (WebException)
            {
                return null;
            }
        }
    }
}
