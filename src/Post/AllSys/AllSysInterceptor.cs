/*
 * Posts one message to the gateway as JSON with an ApiKey header. PostAddress builds the base
 * address from an environment variable and is shared with the SMMControl client.
 */
using System.Net.Http.Json;

namespace Post.AllSys
{
    // The AllSys messaging gateway's client: a message, with an optional file sent inline as base64.
    // The gateway's address is the ALLSYS_BASE_URL environment variable.
    public static class AllSysInterceptor
    {
        public const string BaseUrlVariable = "ALLSYS_BASE_URL";
        /// <summary>
        /// One static client is reused for every call rather than a new one per message.
        /// </summary>
        static readonly HttpClient client = new();

        public static async Task<HttpResponseMessage> SendMessage(string apiKey, string mobile, string message, string? fileName, string? base64)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, PostAddress.Get(BaseUrlVariable) + "api/SendMessage")
            {
                Content = JsonContent.Create(new { mobile, message, fileName, file = base64 })
            };
            request.Headers.Add("ApiKey", apiKey);
            return await client.SendAsync(request);
        }
    }
}

namespace Post
{
    static class PostAddress
    {
        public static string Get(string variable)
        {
            var url = Environment.GetEnvironmentVariable(variable);
            if (string.IsNullOrEmpty(url))
                throw new InvalidOperationException(variable + " is not set");
            // A missing or empty variable throws here, before any request is made. A trailing
            // slash is added when absent, so appending "api/..." always yields exactly one
            // separator.
            return url.EndsWith('/') ? url : url + "/";
        }
    }
}
