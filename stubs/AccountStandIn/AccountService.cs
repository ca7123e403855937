// Stand-in for the app's account service (sign-in, devices, profile, entries, sign-up and store pages),
// which can't be had here. An HttpListener on 127.0.0.1; accounts and store items come from a small
// JSON file, devices, sign-ups and entries live in memory. Answers are JSON with a "message".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace AccountStandIn
{
    public sealed class AccountService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<JsonObject> accounts;
        private readonly JsonArray store;
        private readonly Dictionary<string, List<JsonObject>> devices = new Dictionary<string, List<JsonObject>>();
        public readonly List<string> Entries = new List<string>();

        public AccountService(int port, string dataFile)
        {
            var data = JsonNode.Parse(File.ReadAllText(dataFile));
            accounts = data["accounts"].AsArray().Select(a => a.AsObject()).ToList();
            store = data["store"].AsArray();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                var form = System.Web.HttpUtility.ParseQueryString(await new StreamReader(context.Request.InputStream).ReadToEndAsync());
                var (status, type, body) = Answer(context.Request.Url.AbsolutePath.Trim('/'), context.Request.HttpMethod, form);
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = type + "; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private (int, string, string) Answer(string path, string method, System.Collections.Specialized.NameValueCollection form)
        {
            lock (devices)
            {
                switch (path)
                {
                    case "signup" when method == "GET":
                        return (200, "text/html", "<html><body><h1>新規登録</h1><form method='post' action='/signup'>"
                            + "ログインID <input name='login_id'> パスワード <input name='password' type='password'> 姓 <input name='last_name'> 名 <input name='first_name'> "
                            + "メール <input name='notice_email'> <button>登録</button></form></body></html>");
                    case "signup":
                        accounts.Add(new JsonObject { ["login_id"] = form["login_id"], ["password"] = form["password"], ["last_name"] = form["last_name"],
                            ["first_name"] = form["first_name"], ["notice_email"] = form["notice_email"], ["device_limit"] = 2 });
                        return (200, "text/html", "<html><body>登録しました。アプリからログインしてください。</body></html>");
                    case "store":
                        return (200, "text/html", "<html><body><h1>ストア</h1><ul>" + string.Concat(store.Select(i =>
                            $"<li>{i["title"]} <a href='/entry?provider={i["provider"]}&amp;item={i["item"]}'>エントリー</a></li>")) + "</ul></body></html>");
                    case "entry":
                        Entries.Add($"{form["provider"]}/{form["item"]} {form["name"]} <{form["mail"]}>");
                        Console.WriteLine("entry: " + Entries.Last());
                        return (200, "text/plain", $"{form["name"]}様、{form["item"]}へのエントリーを受け付けました。");
                }

                var account = accounts.FirstOrDefault(a => (string)a["login_id"] == form["login_id"]);
                if (account == null) return Json(404, "ログインIDが見つかりません。");
                if ((string)account["password"] != form["password"]) return Json(401, "パスワードが違います。");
                if (!devices.TryGetValue(form["login_id"], out var list)) devices[form["login_id"]] = list = new List<JsonObject>();

                switch (path)
                {
                    case "devices/register":
                        if (list.Any(d => (string)d["id"] == form["device_id"]))
                            return Json(200, "この端末は登録済みです。", list);
                        if (list.Count >= (int)account["device_limit"])
                            return Json(403, "登録できる端末の上限に達しています。ほかの端末の登録を解除してください。", list);
                        list.Add(new JsonObject { ["id"] = form["device_id"], ["name"] = form["name"] });
                        return Json(200, "この端末を登録しました。", list);
                    case "devices/revoke":
                        return list.RemoveAll(d => (string)d["id"] == form["revoke_id"]) > 0
                            ? Json(200, "端末の登録を解除しました。", list)
                            : Json(404, "その端末は登録されていません。", list);
                    case "profile":
                        var profile = new JsonObject
                        {
                            ["message"] = "",
                            ["user_profiles"] = new JsonObject { ["last_name"] = (string)account["last_name"], ["first_name"] = (string)account["first_name"] },
                            ["notice_email"] = (string)account["notice_email"],
                        };
                        return (200, "application/json", profile.ToJsonString());
                    default:
                        return Json(404, "ありません。");
                }
            }
        }

        private static (int, string, string) Json(int status, string message, List<JsonObject> devices = null)
        {
            var answer = new JsonObject { ["message"] = message };
            if (devices != null) answer["devices"] = new JsonArray(devices.Select(d => (JsonNode)d.DeepClone()).ToArray());
            return (status, "application/json", answer.ToJsonString());
        }

        public void Dispose() => listener.Close();
    }
}
