// Stand-in for the label editor's web API server, which can't be had here. It serves what the
// client (025 Norlenex.WebApi, 021 Norlenex.Templates, 010 editor) calls:
//   {ServerUrl}router?method=<name>&session=...&random=...   (GET query or JSON POST body)
//   {ServerUrl}router/fileuploadnew | router/fileuploadnochange (multipart, field "file")
//   {ServerUrl}statics/<path>                                (uploaded files, then seed/statics)
//   {ServerUrl}wxpc/...                                      (plain sign-in stand-in)
// and replies {code, desc, total, data} with code 0 for success. Bound to 127.0.0.1; the port
// comes from the "Port" setting (appsettings.json or --Port=N; 0 takes a free port).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace WebApiServer;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var app = StandIn.Build(args);
        await app.StartAsync();
        Console.WriteLine("ServerUrl=" + StandIn.ServerUrl(app));
        await app.WaitForShutdownAsync();
    }
}

public static class StandIn
{
    /// <summary>Builds the server; settings: Port, DataDir (default: data beside the program), TemplateLimit.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls($"http://127.0.0.1:{builder.Configuration.GetValue("Port", 5080)}");
        var dataDir = builder.Configuration["DataDir"];
        if (string.IsNullOrWhiteSpace(dataDir))
            dataDir = Path.Combine(AppContext.BaseDirectory, "data");
        var store = new Store(dataDir, Path.Combine(AppContext.BaseDirectory, "seed"), builder.Configuration.GetValue("TemplateLimit", 100));
        var app = builder.Build();
        var api = new Api(store, app.Logger);
        app.MapMethods("/router", ["GET", "POST"], (Func<HttpContext, Task<IResult>>)api.Router);
        app.MapPost("/router/fileuploadnew", (HttpRequest r) => api.Upload(r, false));
        app.MapPost("/router/fileuploadnochange", (HttpRequest r) => api.Upload(r, true));
        app.MapGet("/statics/{**path}", (string path) => api.Static(path));
        app.MapMethods("/wxpc/{name}", ["GET", "POST"], (Func<HttpContext, string, Task<IResult>>)api.WeChat);
        app.MapGet("/{page:regex(^agreements?\\.html$)}", (string page) => api.Static("pages/" + page));
        return app;
    }

    /// <summary>The ServerUrl the client's settings take, e.g. http://127.0.0.1:5080/ (after start).</summary>
    public static string ServerUrl(WebApplication app) => app.Urls.First().TrimEnd('/') + "/";
}
