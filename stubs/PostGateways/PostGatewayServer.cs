// Stand-in for the AllSys and SMMControl messaging gateways (outside services, not reachable here):
// a small HTTP server on 127.0.0.1 that takes their send calls, keeps each message to be read back
// and answers 200, or 401 when the key / instance credentials are missing.
// Run alone: dotnet run --project stubs/PostGateways [url]; then point ALLSYS_BASE_URL and
// SMMCONTROL_BASE_URL at it.
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace PostGateways
{
    public record SentMessage(string Gateway, string Mobile, string Message, string? File);

    public static class PostGatewayServer
    {
        public static readonly ConcurrentQueue<SentMessage> Messages = new();

        // Starts the server and hands back its address ("http://127.0.0.1:<port>/").
        public static string Start(string url = "http://127.0.0.1:0")
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();

            app.MapPost("/api/SendMessage", async (HttpRequest request) =>
            {
                if (string.IsNullOrEmpty(request.Headers["ApiKey"])) return Results.Unauthorized();
                var body = await request.ReadFromJsonAsync<AllSysMessage>();
                if (body?.Mobile == null) return Results.BadRequest();
                Messages.Enqueue(new SentMessage("AllSys", body.Mobile, body.Message ?? "", body.FileName));
                return Results.Ok(new { status = "sent", id = Guid.NewGuid() });
            });

            app.MapPost("/api/send", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                if (string.IsNullOrEmpty(form["instance_id"]) || string.IsNullOrEmpty(form["access_token"])) return Results.Unauthorized();
                Messages.Enqueue(new SentMessage("SMMControl", form["number"].ToString(), form["message"].ToString(), form["media_url"].FirstOrDefault()));
                return Results.Ok(new { status = "success", message = "Message sent" });
            });

            app.StartAsync().GetAwaiter().GetResult();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
            return address.TrimEnd('/') + "/";
        }

        record AllSysMessage(string? Mobile, string? Message, string? FileName, string? File);

        public static void Main(string[] args)
        {
            Console.WriteLine("Post gateways listening on " + Start(args.FirstOrDefault() ?? "http://127.0.0.1:5085"));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
