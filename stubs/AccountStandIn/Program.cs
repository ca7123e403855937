// Starts the account service stand-in: dotnet run --project stubs/AccountStandIn -- [port] [accounts.json]
using System;
using System.IO;

var port = args.Length > 0 ? int.Parse(args[0]) : 5090;
var data = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "accounts.json");
using var service = new AccountStandIn.AccountService(port, data);
Console.WriteLine($"account service stand-in on http://127.0.0.1:{port}/ (accounts from {data}); Ctrl+C stops it");
System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
