// Stand-in for the NatrixCloud server: starts CloudServer on the given prefix (default http://localhost:5080/).
using NatrixCloudServer;

var prefix = args.Length > 0 ? args[0] : "http://localhost:5080/";
using var server = new CloudServer(prefix);
server.Start();
Console.WriteLine($"NatrixCloud stand-in listening on {prefix} (users: admin/admin, user/user). Press Ctrl+C to stop.");
await Task.Delay(Timeout.Infinite);
