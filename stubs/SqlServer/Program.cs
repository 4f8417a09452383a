// Stands in for SQL Server: dotnet run -- --port P --data DIR [--database NAME] [--script FILE]...
using SqlServer;

int port = 1433;
string data = "data", database = "BancoGerencial";
var scripts = new List<string>();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--port": port = int.Parse(args[i + 1]); break;
        case "--data": data = args[i + 1]; break;
        case "--database": database = args[i + 1]; break;
        case "--script": scripts.Add(args[i + 1]); break;
        default: Console.Error.WriteLine($"Unknown option {args[i]}"); return 2;
    }
}
using var server = Server.Start(port, data, database, scripts);
Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{server.Port}, database {database} in {Path.GetFullPath(data)}");
await Task.Delay(Timeout.Infinite);
return 0;
