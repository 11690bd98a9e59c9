// Stand-in for MindMix's results web service: the settings and results records that DatabaseAccessor reads
// and writes under /api/v1_r1/, kept as files in a data folder (--data DIR, default ./data).
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public static class ResultsService
{
    static readonly object recordsLock = new object();

    public static void Main(string[] args)
    {
        Build(args).Run();
    }

    public static WebApplication Build(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
        WebApplication app = builder.Build();
        string data = builder.Configuration["data"] ?? "data";
        string settings = Directory.CreateDirectory(Path.Combine(data, "settings")).FullName;
        string results = Directory.CreateDirectory(Path.Combine(data, "results")).FullName;

        app.MapGet("/api/v1_r1/mindmixer_settings/{id}/", (string id) =>
        {
            lock (recordsLock)
            {
                string file = Record(settings, id);
                return File.Exists(file) ? Results.Json(new { setting = File.ReadAllText(file) }) : Results.NotFound();
            }
        });

        app.MapPut("/api/v1_r1/mindmixer_settings/{id}/", async (string id, HttpRequest request) =>
        {
            string setting = await FormField(request, "setting");
            lock (recordsLock)
                File.WriteAllText(Record(settings, id), setting);
            return Results.Json(new { id, setting });
        });

        app.MapPost("/api/v1_r1/mindmixer_results/", (string result) =>
        {
            lock (recordsLock)
            {
                int id = Directory.GetFiles(results).Length + 1;
                File.WriteAllText(Record(results, id.ToString()), result);
                return Results.Json(new { id = id.ToString() }, statusCode: 201);
            }
        });

        app.MapPut("/api/v1_r1/mindmixer_results/{id}/", async (string id, HttpRequest request) =>
        {
            string result = await FormField(request, "result");
            lock (recordsLock)
            {
                string file = Record(results, id);
                if (!File.Exists(file))
                    return Results.NotFound();
                File.WriteAllText(file, result);
            }
            return Results.Json(new { id });
        });

        return app;
    }

    static string Record(string folder, string id)
    {
        return Path.Combine(folder, Path.GetFileName(id) + ".json");
    }

    // The body is read as the form its Content-Type names.
    static async Task<string> FormField(HttpRequest request, string name)
    {
        return (await request.ReadFormAsync())[name].ToString();
    }
}
