using System.Net.Http;

namespace GarreNix.Net
{
    /// <summary>
    /// A request that the server answered with a failure status; the response is kept.
    /// </summary>
    public class HttpRequestFailedException : HttpRequestException
    {
        public HttpResponseMessage Response { get; }

        public HttpRequestFailedException(HttpResponseMessage response)
            : base($"HTTP {(int) response.StatusCode} ({response.ReasonPhrase})")
        {
            Response = response;
        }
    }
}
