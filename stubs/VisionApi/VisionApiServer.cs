// Stand-in for the form-reading vision API that Post.Vision.VisionFormReader calls: POST /chat/completions
// on 127.0.0.1 answers in the chat-completions shape. It can't read photos, so a test's "photo" carries its
// reading: the image's bytes are the JSON the real API would read off the form. A request without a key,
// or without an image, is refused with 401 / 400.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace VisionApi
{
    public static class VisionApiServer
    {
        // Starts the stand-in on url (port 0: a free port) and returns it; its address is in app.Urls.
        public static async Task<WebApplication> Start(string url)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            app.MapPost("/chat/completions", async (HttpRequest request) =>
            {
                // Any non-empty Bearer key is accepted here; the real API answers 401 to a key it
                // does not know.
                if (!request.Headers.Authorization.ToString().StartsWith("Bearer ") || request.Headers.Authorization.ToString().Length <= 7)
                    return Results.Json(new { error = new { message = "missing api key" } }, statusCode: 401);

                var body = await JsonNode.ParseAsync(request.Body);
                var dataUrl = body?["messages"]?.AsArray().Select(m => m?["content"]).OfType<JsonArray>()
                    .SelectMany(c => c).Select(c => c?["image_url"]?["url"]?.GetValue<string>()).FirstOrDefault(u => u != null);
                if (dataUrl == null || !dataUrl.Contains(";base64,"))
                    return Results.Json(new { error = new { message = "no image" } }, statusCode: 400);

                var reading = Encoding.UTF8.GetString(Convert.FromBase64String(dataUrl[(dataUrl.IndexOf(";base64,") + 8)..]));
                try { JsonNode.Parse(reading); } catch (JsonException) { reading = "{\"items\":[]}"; }
                return Results.Json(new { model = body?["model"]?.GetValue<string>(), choices = new[] { new { index = 0, message = new { role = "assistant", content = reading } } } });
            });
            await app.StartAsync();
            return app;
        }

        // VISION_API_URL gives the address to listen on, e.g. http://127.0.0.1:5080
        public static async Task Main() =>
            await (await Start(Environment.GetEnvironmentVariable("VISION_API_URL") ?? throw new InvalidOperationException("set VISION_API_URL"))).WaitForShutdownAsync();
    }
}
