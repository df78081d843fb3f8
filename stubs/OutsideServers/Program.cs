// Runs the outside servers' stand-in on its own: dotnet run --project stubs/OutsideServers -- [httpPort] [smtpPort]
using Stubs;

var servers = await OutsideServers.StartAsync(args.Length > 0 ? int.Parse(args[0]) : 5080, args.Length > 1 ? int.Parse(args[1]) : 2525);
Console.WriteLine($"stand-ins: HTTP (SMS gateway through http_proxy, push) {servers.HttpUrl}, SMTP 127.0.0.1:{servers.SmtpPort}; Ctrl+C stops");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
await stop.Task;
await servers.DisposeAsync();
