using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PanaceaLib.Implementations.ServerCommunication
{
    /// <summary>
    ///     Posts form fields to the hospital server and reads its JSON answers.
    /// </summary>
    public class ServerCommunicator
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public ServerCommunicator(string baseUrl)
        {
            BaseUrl = baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
        }

        public string BaseUrl { get; }

        public string RelativeToAbsoluteFromServer(string path)
        {
            return new Uri(new Uri(BaseUrl), path).ToString();
        }

        /// <summary>
        ///     Posts to the server's API for this terminal and the signed-in user. A successful answer is kept in
        ///     IBTCache when cacheResult is set; when the server can't be reached, the cached answer is used if
        ///     allowCache (by default cacheResult) is set.
        /// </summary>
        public async Task<ServerResponse<T>> GetObject<T>(string url, List<KeyValuePair<string, string>> postData = null,
            bool? allowCache = null, bool cacheResult = false)
        {
            var json = await Post(url, postData, allowCache ?? cacheResult, cacheResult);
            return JsonConvert.DeserializeObject<ServerResponse<T>>(json);
        }

        /// <summary>
        ///     The result as a JToken (read as dynamic); a refusal throws with the server's message.
        /// </summary>
        public async Task<JToken> GetObject(string url, List<KeyValuePair<string, string>> postData = null,
            bool? allowCache = null, bool cacheResult = false)
        {
            var response = await GetObject<JToken>(url, postData, allowCache, cacheResult);
            if (!response.Success)
                throw new InvalidOperationException(response.Error);
            return response.Result;
        }

        private async Task<string> Post(string url, List<KeyValuePair<string, string>> postData, bool allowCache, bool cacheResult)
        {
            var address = RelativeToAbsoluteFromServer($"api/{Utils.GetMacAddress()}/test/{Host.User.ID ?? "0"}/{url}");
            var fields = postData ?? new List<KeyValuePair<string, string>>();
            var cacheKey = address + "?" + string.Join("&", fields.Select(f => f.Key + "=" + f.Value));
            string json;
            try
            {
                var response = await Client.PostAsync(address, new FormUrlEncodedContent(fields));
                response.EnsureSuccessStatusCode();
                json = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                var cached = IBTCache.GetDataEntry(cacheKey);
                if (!allowCache || !cached.Exists)
                    throw;
                Host.Logger.Debug("ServerCommunicator", $"Using the cached answer of {url}: {ex.Message}");
                return Encoding.UTF8.GetString(cached.Data);
            }
            if (cacheResult && JObject.Parse(json).Value<bool>("success"))
                IBTCache.SetEntry(new CacheEntry { Url = cacheKey, Data = Encoding.UTF8.GetBytes(json) });
            return json;
        }
    }
}
