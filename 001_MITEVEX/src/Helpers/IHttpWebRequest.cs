/*
 * Abstracts sending an HttpRequest, with the result awaited as a string.
 */
using Xamarin.Forms;
using Plugin.DeviceInfo;

using System.Threading.Tasks;
using System.Net.Http;

namespace MITEVEX.Helpers
{
    public interface IHttpWebRequest
    {
        Task<string> RunHttpRequest(HttpRequest httpRequest);

    }
}
