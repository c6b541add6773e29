// Stand-in for the Rockola player API server that PlayerSettings names (it can't be had here):
// serves under /public/ just what the scripts call, from a data folder (--data, else the data folder beside
// this file). Start: dotnet run --project stubs/RockolaServer -- --urls http://127.0.0.1:5080
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text.Json;

RockolaServer.Build(args, out _).Run();

public record PlayerData(int id, string name, string address, string city, int ads_recurrence, string[] songs, string[] ads, string[] messages);

public record Order(int id, int song_id, string file);

public class RockolaServer
{
    readonly string data;
    readonly Dictionary<int, List<Order>> orders = new();
    readonly Dictionary<int, string> updatedLibraries = new();
    int nextOrderId = 1;

    /// <summary> Paths of the requests received, in order. </summary>
    public readonly ConcurrentQueue<string> Received = new();

    RockolaServer(string data) => this.data = data;

    public static WebApplication Build(string[] args, out RockolaServer server)
    {
        var builder = WebApplication.CreateBuilder(args);
        var rockola = server = new RockolaServer(builder.Configuration["data"] ?? Path.Combine(SourceFolder(), "data"));
        var app = builder.Build();
        app.Use((context, next) =>
        {
            rockola.Received.Enqueue(context.Request.Path);
            return next(context);
        });
        var api = app.MapGroup("/public/api");
        api.MapGet("playerInfo/{code:int}", (int code) => rockola.WithPlayer(code, p => Results.Json(p)));
        api.MapGet("reportUpdated/{id:int}", (int id) => rockola.WithPlayer(id, p =>
        {
            rockola.updatedLibraries[id] = Library(p);
            return Results.Json(p);
        }));
        api.MapGet("libraries/{id:int}", (int id) => rockola.WithPlayer(id, p => Results.Json(new { p.songs, p.ads, p.messages })));
        api.MapGet("report/{id:int}/{songId:int}/{orderId:int}", (int id, int songId, int orderId) => rockola.WithPlayer(id, p =>
        {
            List<Order> pending = rockola.Orders(id);
            pending.RemoveAll(o => o.id == orderId);
            string requiresUpdate = rockola.updatedLibraries.GetValueOrDefault(id) == Library(p) ? "0" : "1";
            return Results.Json(new { requiresUpdate, orders = pending.ToArray() });
        }));
        // The stand-in's own door for a customer's request (the real server takes those elsewhere).
        api.MapGet("order/{id:int}/{file}", (int id, string file) => rockola.WithPlayer(id, p =>
        {
            int place = Array.IndexOf(p.songs, file);
            if (place < 0) return Results.NotFound();
            var order = new Order(rockola.nextOrderId++, place + 1, file);
            rockola.Orders(id).Add(order);
            return Results.Json(order);
        }));
        app.MapGet("/public/uploads/{kind:regex(^(songs|ads|messages)$)}/{file}", (string kind, string file) =>
        {
            string path = Path.Combine(rockola.data, "uploads", kind, Path.GetFileName(file));
            return File.Exists(path) ? Results.File(path, "audio/mpeg") : Results.NotFound();
        });
        return app;
    }

    static string SourceFolder([CallerFilePath] string file = null) => Path.GetDirectoryName(file);

    static string Library(PlayerData p) => JsonSerializer.Serialize(new { p.songs, p.ads, p.messages });

    List<Order> Orders(int id) => orders.TryGetValue(id, out var list) ? list : orders[id] = new List<Order>();

    /// <summary> Runs the route for the player with that id, read anew from players.json; 404 when none has it. </summary>
    IResult WithPlayer(int id, Func<PlayerData, IResult> route)
    {
        var players = JsonSerializer.Deserialize<PlayerData[]>(File.ReadAllText(Path.Combine(data, "players.json")));
        PlayerData player = players.FirstOrDefault(p => p.id == id);
        if (player == null) return Results.NotFound();
        lock (this) return route(player);
    }
}
