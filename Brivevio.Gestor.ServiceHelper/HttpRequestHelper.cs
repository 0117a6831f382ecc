/*
 * Fetches a URL's response body as a string through a short-lived HttpClient that is disposed
 * after the awaited request finishes.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Brivevio.Gestor.ServiceHelper
{
	public static class HttpRequestHelper
    {

        public static async Task<string> getWebString(string url)
        {
            using (var httpClient = new HttpClient())
            {
                // Asks the server to close the connection after this single response, since the
                // client is discarded right after.
                httpClient.DefaultRequestHeaders.ConnectionClose = true;
                return await httpClient.GetStringAsync(url);
            }
        }
    }
}
