// Stand-in for the maker's core library (Eonevpn.Core.API), which is not in the repo.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Eonevpn.Core.API
{
    public static class ApiClientOptions
    {
        /// <summary>
        /// Scheme, host and port (as "https://host" or "http://host:port") that the client may call.
        /// </summary>
        public static HashSet<string> AllowedHosts { get; set; } = new HashSet<string>();
    }

    public static class ApiClient
    {
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Posts body as JSON to url and gives the answer's status. A url whose scheme, host and
        /// port are not in ApiClientOptions.AllowedHosts is refused with an exception.
        /// </summary>
        public static async Task<HttpStatusCode> PostJsonAsync(string url, object body)
        {
            var uri = new Uri(url);
            string host = uri.GetLeftPart(UriPartial.Authority);
            if (!ApiClientOptions.AllowedHosts.Contains(host))
                throw new InvalidOperationException("Host not allowed: " + host);

            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            using (HttpResponseMessage response = await Http.PostAsync(uri, content))
            {
                return response.StatusCode;
            }
        }
    }
}
