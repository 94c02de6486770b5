// Stand-in for the REST backend: answers the client's REST calls from a JSON data file and serves the sample files.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
string dataPath = args.Length > 1 ? Path.GetFullPath(args[1]) : Path.Combine(AppContext.BaseDirectory, "data.json");
string filesDir = Path.Combine(Path.GetDirectoryName(dataPath), "files");
JsonNode data = JsonNode.Parse(File.ReadAllText(dataPath));
var tokens = new ConcurrentDictionary<string, string>();

Console.SetOut(TextWriter.Synchronized(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true }));
var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Start();
Console.WriteLine("BACKEND listening on http://127.0.0.1:" + port + "/");
_ = Task.Run(async () =>
{
    while (true)
    {
        HttpListenerContext ctx = await listener.GetContextAsync();
        _ = Task.Run(() => Handle(ctx));
    }
});
Thread.Sleep(Timeout.Infinite);

void Handle(HttpListenerContext ctx)
{
    int status = 500;
    try
    {
        status = Route(ctx);
    }
    catch (Exception e)
    {
        try
        {
            status = Send(ctx, 500, "ERROR", e.Message, null);
        }
        catch (Exception)
        {
            // The response was already under way or the client went away.
        }
    }
    Console.WriteLine("BACKEND " + ctx.Request.HttpMethod + " " + ctx.Request.RawUrl + " " + status);
}

int Route(HttpListenerContext ctx)
{
    // Split the raw path, so a double slash such as "//me/access/world/x" routes like "/me/access/world/x".
    string path = ctx.Request.RawUrl.Split('?')[0];
    string[] s = path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
    string route = ctx.Request.HttpMethod + " " + (s.Length > 0 ? s[0] : "") + "/" + s.Length;
    switch (route)
    {
        case "GET info/1":
            var info = new JsonObject
            {
                ["ver"] = (string)data["version"],
                ["host"] = (string)data["host"] ?? Environment.MachineName,
                ["tz"] = (string)data["tz"] ?? "UTC",
                ["now"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
            };
            return Send(ctx, 200, "OK", "Backend stand-in is up", info);
        case "POST user/3":
            if (s[2] == "auth")
            {
                return Auth(ctx, s[1]);
            }
            break;
        case "GET files/2":
            return SendFile(ctx, s[1]);
        case "GET user/2":
        case "GET worlds/1":
        case "GET collections/1":
        case "GET me/4":
            if (route == "GET me/4" && (s[1] != "access" || s[2] != "world"))
            {
                break;
            }
            string auth = ctx.Request.Headers["Authorization"] ?? "";
            string token = auth.StartsWith("Bearer ") ? auth.Substring(7).Trim() : "";
            if (!tokens.TryGetValue(token, out string email))
            {
                return Send(ctx, 401, "UNAUTHORIZED", "Missing or invalid bearer token", null);
            }
            if (s[0] == "worlds" || s[0] == "collections")
            {
                return Send(ctx, 200, "OK", "OK", data[s[0]].DeepClone());
            }
            if (s[0] == "me")
            {
                string access = (string)data["access"]?[email]?[s[3]] ?? "0";
                return Send(ctx, 200, "OK", "OK", new JsonObject { ["access"] = access });
            }
            JsonNode user = FindUser(s[1]);
            if (user == null)
            {
                return Send(ctx, 404, "NOT_FOUND", "No such user", null);
            }
            return Send(ctx, 200, "OK", "OK", user["profile"].DeepClone());
    }
    return Send(ctx, 404, "NOT_FOUND", "No route for " + ctx.Request.HttpMethod + " " + path, null);
}

int Auth(HttpListenerContext ctx, string email)
{
    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
    string password = null;
    foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
    {
        string[] kv = pair.Split('=', 2);
        if (WebUtility.UrlDecode(kv[0]) == "password")
        {
            password = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
        }
    }
    JsonNode user = FindUser(email);
    if (user == null || password == null || (string)user["password"] != password)
    {
        return Send(ctx, 401, "AUTH_FAILED", "Invalid email or password", null);
    }
    string token = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();
    tokens[token] = (string)user["profile"]["email"];
    return Send(ctx, 200, "OK", "Authenticated", new JsonObject { ["auth"] = token });
}

JsonNode FindUser(string email)
{
    foreach (JsonNode user in data["users"].AsArray())
    {
        if (string.Equals((string)user["profile"]["email"], email, StringComparison.OrdinalIgnoreCase))
        {
            return user;
        }
    }
    return null;
}

int SendFile(HttpListenerContext ctx, string name)
{
    string file = Path.Combine(filesDir, name);
    if (name != Path.GetFileName(name) || name.StartsWith('.') || !File.Exists(file))
    {
        return Send(ctx, 404, "NOT_FOUND", "No such file: " + name, null);
    }
    string type = Path.GetExtension(name).ToLowerInvariant() switch
    {
        ".png" => "image/png",
        ".wav" => "audio/wav",
        ".gltf" => "model/gltf+json",
        ".xml" => "application/xml",
        _ => "application/octet-stream",
    };
    return Write(ctx, 200, type, File.ReadAllBytes(file));
}

int Send(HttpListenerContext ctx, int status, string code, string message, JsonNode payload)
{
    var body = new JsonObject { ["code"] = code, ["message"] = message, ["data"] = payload };
    return Write(ctx, status, "application/json", Encoding.UTF8.GetBytes(body.ToJsonString()));
}

int Write(HttpListenerContext ctx, int status, string type, byte[] bytes)
{
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = type;
    ctx.Response.ContentLength64 = bytes.Length;
    ctx.Response.OutputStream.Write(bytes);
    ctx.Response.Close();
    return status;
}
