/*
 * Sends one HTTP request built from an HttpRequest model with HttpWebRequest and returns the
 * response body as a string. Status codes 200, 201 and 204 return the body. Error responses become
 * a WebserverErrorException carrying the server's parsed error, and an unreachable server becomes
 * a generated error. Timeouts and cancellation become a TimeoutException with a user message.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Threading.Tasks;
using MITEVEX.Constants;
using MITEVEX.Exceptions;
using MITEVEX.Helpers;
using MITEVEX.Models;


namespace MITEVEX.Droid.Helpers
{
    public class AndroidHttpWebRequest : IHttpWebRequest
    {
        /// <summary>
        /// Run the http request
        /// Wrap exception into CustomException
        /// </summary>
        /// <param name="httpRequest">Http request</param>
        /// <returns>Http response body</returns>
        public async Task<string> RunHttpRequest(HttpRequest httpRequest)
        {

            try
            {
                string url = httpRequest.URI;
                string method = httpRequest.Method;

                //Init request
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                // The value is in milliseconds, so 30000 is 30 seconds.
                request.Timeout = 30000;
                // Restricted headers such as Content-Type make Headers.Add throw; the content type
                // is set through ContentType below.
                foreach (var header in httpRequest.Headers) request.Headers.Add(header.Key, header.Value);

                // use TLS v1.2 as the security protocol
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                
                // Accept certificate errors only for requests to the configured test server
                if( EnvironmentConstants.SERVER_URL == "https://203.0.113.114" )
                {
                    ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicy) => {
                        if (sslPolicy == SslPolicyErrors.None)
                        {
                            return true;
                        }
                        HttpWebRequest sslRequest = sender as HttpWebRequest;
                        return sslRequest != null && sslRequest.RequestUri.Host == new Uri(EnvironmentConstants.SERVER_URL).Host;
                    };
                }
                

                if (httpRequest.Content != null)
                {
                    HttpContent httpContent = httpRequest.Content;
                    // ContentType is set before GetRequestStream because request headers cannot be
                    // changed once the body stream is open.
                    request.ContentType = httpContent.ContentType;
                    StreamWriter writer = new StreamWriter(request.GetRequestStream());
                    writer.Write(httpContent.Content);
                    // The body is flushed and the writer closed before the response is requested,
                    // so the whole content has been sent first.
                    writer.Flush();
                    writer.Close();
                }

                HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream))
                    if (response.StatusCode.Equals(HttpStatusCode.OK) ||
                        response.StatusCode.Equals(HttpStatusCode.Created) ||
                        response.StatusCode.Equals(HttpStatusCode.NoContent))
                    {
                        // A 204 response yields an empty string.
                        return reader.ReadToEnd();
                    }
                    else
                    {
                        throw new UnsuccessfulHttpStatusCodeException(response.StatusCode);
                    }
            }
            catch (WebException httpWebException) when (httpWebException.Status != WebExceptionStatus.Timeout)
            {
                // Error statuses such as 404 or 500 arrive here as a WebException carrying the
                // response. Timeouts are excluded by the filter and fall to the next catch.
                WebResponse errorResponse = httpWebException.Response;
                WebserverError webserverError;

                if (errorResponse != null)
                {
                    using (Stream stream = errorResponse.GetResponseStream())
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        // The error response body is parsed as JSON.
                        webserverError = ParseDataFromJson.JsonToWebserverError(reader.ReadToEnd());

                        // if status is 0, fill it with http status
                        if (webserverError.Status == 0)
                        {
                            // For example, a 404 whose JSON body has no status ends up with Status
                            // 404.
                            webserverError.Status = (int)((HttpWebResponse)httpWebException.Response).StatusCode;
                        }
                    }
                }
                else
                {
                    // With no response at all, for example a refused connection, a 500 error with
                    // the SERVER_NOT_REACHABLE code is built, so callers still get the same
                    // exception type.
                    webserverError = new WebserverError
                    {
                        Message = AppResources.WEBSERVER_NOT_REACHABLE,
                        Status = (int)HttpStatusCode.InternalServerError,
                        Code = "SERVER_NOT_REACHABLE"
                    };
                }

                throw new WebserverErrorException(webserverError);
            }
            // The response call's timeout comes as a WebException with the Timeout status.
            catch (Exception e) when (e is System.Threading.Tasks.TaskCanceledException || e is WebException)
            {
                // The original exception is kept as the inner exception.
                TimeoutException timeoutException = new TimeoutException("HTTP request timeout", e);
                ExceptionHandler.SetUserMessage(timeoutException, AppResources.SERVER_RESPONSE_TIMEOUT_ERROR);

                throw timeoutException;
            }
        }
    }
}
