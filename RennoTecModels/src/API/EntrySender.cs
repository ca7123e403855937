/*
 * Posts an entry's four fields as a URL-encoded form to the service's "entry" address and returns
 * the response body as text, using one HttpClient for every call.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace RennoTec.Models.API
{
    public class EntrySender
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Sends the entry and returns the service's answer; HttpRequestException when it fails.
        /// </summary>
        public async Task<string> SendEntryAsync(Entry entry)
        {
            // "entry" is resolved against ServiceRoot, so a root ending in "/" gets "entry"
            // appended, while a root without it has its last path segment replaced.
            var response = await client.PostAsync(new System.Uri(NortaVioAuth.ServiceRoot, "entry"), new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "provider", entry.Provider },
                { "item", entry.Item },
                { "name", entry.Name },
                { "mail", entry.Mail },
            }));
            // A non-success status throws here, so the body is read only from successful answers.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }
    }
}
