// Stand-in server: the program. Starts the server on http://127.0.0.1:443 (binding port 443
// needs root) and runs until Ctrl+C or SIGTERM.
using RenlaVik.Server;

var url = Environment.GetEnvironmentVariable("RENLAVIK_SERVER_URL") ?? "http://127.0.0.1:443";
await using var server = await StandInServer.StartAsync(args.Length > 0 ? args[0] : null, url, logRequests: true);
Console.WriteLine($"Stand-in server listening on {url}; the Sonde API is under /sonde. Ctrl+C stops it.");
await server.WaitForShutdownAsync();
