/*
 * Holds a request before it is sent: target URI, HTTP method, a header map that starts empty, and
 * an optional body that can be set later.
 */
using System.Collections.Generic;

namespace MITEVEX.Helpers
{
    /// <summary>
    /// A request built by WebServicesRouting and sent by an IHttpWebRequest.
    /// </summary>
    public class HttpRequest
    {
        public string URI { get; }
        public string Method { get; }
        public Dictionary<string, string> Headers { get; }
        public HttpContent Content { get; set; }

        public HttpRequest(string uri, string method)
        {
            URI = uri;
            Method = method;
            Headers = new Dictionary<string, string>();
        }

        public void AddAuthorizationHeader(string token)
        {
            // Indexer assignment replaces an existing Authorization header, where Dictionary.Add
            // would throw.
            Headers["Authorization"] = "Bearer " + token;
        }
    }
}
