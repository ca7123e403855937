// Stand-in for the analytics collect endpoint (the hosted measurement service is not run here).
// Listens on 127.0.0.1:<port>/collect, answers every form POST with 200 OK and prints each hit's
// decoded parameters on one line.
using System;
using System.IO;
using System.Linq;
using System.Net;

var port = args.Length > 0 ? args[0] : "5089";
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/collect/");
listener.Start();
Console.WriteLine($"collect stand-in listening on http://127.0.0.1:{port}/collect");
while (true)
{
    var context = listener.GetContext();
    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
    var pairs = body.Split('&', StringSplitOptions.RemoveEmptyEntries)
        .Select(p => p.Split('=', 2).Select(x => WebUtility.UrlDecode(x)).ToArray())
        .Select(p => p[0] + "=" + (p.Length > 1 ? p[1] : ""));
    Console.WriteLine(string.Join(" ", pairs));
    context.Response.StatusCode = 200;
    context.Response.Close();
}
