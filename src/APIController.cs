/*
 * Posts a JSON string to a URL through one shared HttpClient and returns the response body as
 * text, whatever the status; connection failures surface as exceptions.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace App2
{
    public static class APIController
    {
        static readonly HttpClient client = new HttpClient();

        public static async Task<string> CallAPI_POSTMethod(string url, string json)
        {
            var response = await client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
            return await response.Content.ReadAsStringAsync();
        }
    }
}
