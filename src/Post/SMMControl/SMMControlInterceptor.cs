namespace Post.SMMControl
{
    // The SMMControl messaging gateway's client: a message to an instance, with an optional file by its URL.
    // The gateway's address is the SMMCONTROL_BASE_URL environment variable.
    public static class SMMControlInterceptor
    {
        public const string BaseUrlVariable = "SMMCONTROL_BASE_URL";
        static readonly HttpClient client = new();

        public static Task<HttpResponseMessage> SendMessage(string mobile, string message, string instanceId, string accessToken)
        {
            return Send(new() { ["number"] = mobile, ["type"] = "text", ["message"] = message, ["instance_id"] = instanceId, ["access_token"] = accessToken });
        }

        public static Task<HttpResponseMessage> SendMessage(string mobile, string message, string mediaUrl, string instanceId, string accessToken)
        {
            return Send(new() { ["number"] = mobile, ["type"] = "media", ["message"] = message, ["media_url"] = mediaUrl, ["instance_id"] = instanceId, ["access_token"] = accessToken });
        }

        static async Task<HttpResponseMessage> Send(Dictionary<string, string> form)
        {
            return await client.PostAsync(PostAddress.Get(BaseUrlVariable) + "api/send", new FormUrlEncodedContent(form));
        }
    }
}
