/*
 * Both public methods pass their prompt to one private method. That method picks the API address,
 * wraps the image in a data URL inside a chat-completions body that asks for a JSON object, and
 * posts it with a bearer key. It returns the first choice's message text. Every failure surfaces
 * as an exception rather than a null result: a missing address, an error status or empty content.
 */
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Post.Vision
{
    // The project's client of the form-reading vision API (a chat-completions endpoint that reads an image):
    // the photo of a customer's order form goes up with the prompt of its form, the JSON read off it comes back.
    // Its address is the VisionApiUrl the caller passes (the client's post configuration), else the
    // VISION_API_URL environment variable.
    public static class VisionFormReader
    {
        /// <summary>
        /// One shared client with a two-minute timeout; a call that runs longer throws.
        /// </summary>
        static readonly HttpClient http = new() { Timeout = TimeSpan.FromMinutes(2) };

        /// <summary>
        /// The prompt names the JSON keys the reply should use, so callers that parse the reply
        /// depend on these exact names.
        /// </summary>
        const string ShutterPrompt = "Read this rolling-shutter order form. Answer only JSON: {\"customerName\",\"address\",\"phone\","
            + "\"items\":[{\"width\",\"height\" (cm),\"amount\",\"unitType\",\"uploadType\",\"motorType\",\"hasArch\",\"location\",\"color\",\"indoorOutdoor\",\"notes\"}]}.";

        const string UpvcPrompt = "Read this UPVC windows and doors order form. Answer only JSON: {\"customerName\",\"address\",\"phone\","
            + "\"items\":[{\"width\",\"height\" (cm),\"amount\",\"unit\",\"color\",\"glass\",\"glassType\",\"hasSilk\",\"silkType\",\"hasArch\",\"location\",\"notes\"}]}.";

        public static Task<string> ReadShutterFormJsonAsync(byte[] image, string contentType, string apiKey, string? apiUrl, string? model) =>
            ReadFormJsonAsync(ShutterPrompt, image, contentType, apiKey, apiUrl, model);

        public static Task<string> ReadUpvcFormJsonAsync(byte[] image, string contentType, string apiKey, string? apiUrl, string? model) =>
            ReadFormJsonAsync(UpvcPrompt, image, contentType, apiKey, apiUrl, model);

        static async Task<string> ReadFormJsonAsync(string prompt, byte[] image, string contentType, string apiKey, string? apiUrl, string? model)
        {
            // A null, empty or whitespace apiUrl counts as absent and falls back to
            // VISION_API_URL; if both are blank, the call fails before any request is sent.
            var baseUrl = string.IsNullOrWhiteSpace(apiUrl) ? Environment.GetEnvironmentVariable("VISION_API_URL") : apiUrl;
            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new InvalidOperationException("Vision API URL is not configured");

            // A blank model falls back to a fixed default and a blank content type to image/jpeg;
            // the json_object format asks the API for a reply that is a JSON object.
            var body = new
            {
                model = string.IsNullOrWhiteSpace(model) ? "gpt-4o-mini" : model,
                response_format = new { type = "json_object" },
                messages = new object[]
                {
                    new { role = "system", content = prompt },
                    new { role = "user", content = new object[] { new { type = "image_url", image_url = new { url = $"data:{(string.IsNullOrWhiteSpace(contentType) ? "image/jpeg" : contentType)};base64,{Convert.ToBase64String(image)}" } } } }
                }
            };

            // TrimEnd strips every trailing slash, so a base ending in "/v1/" and one ending in
            // "/v1" both reach ".../v1/chat/completions".
            using var request = new HttpRequestMessage(HttpMethod.Post, baseUrl.TrimEnd('/') + "/chat/completions")
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);

            using var response = await http.SendAsync(request);
            // The body is read before the status check, so an error's message carries the API's
            // own text.
            var text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"Vision API answered {(int)response.StatusCode}: {text}");

            // JObject.Parse throws on a body that is not JSON. A missing path gives null through
            // ?., which then fails the blank check. The content is returned as text and is not
            // checked to be JSON.
            var content = JObject.Parse(text).SelectToken("choices[0].message.content")?.ToString();
            if (string.IsNullOrWhiteSpace(content))
                throw new InvalidOperationException("Vision API returned no content");
            return content;
        }
    }
}
