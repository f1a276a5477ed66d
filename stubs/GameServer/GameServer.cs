// Stand-in for the game's server: accounts, shop and leaderboards over form-encoded POSTs, kept in a JSON file.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

public class GameServer
{
    class Account
    {
        public int Id, Shields;
        public string FirstName, LastName, Username, Email, Password, RegisterFrom, Token;
        public string Magnet; // null, "D" or "U"
        public long Coins, BestScore;
        public double LongestDrift;
        public List<string> ShieldTypes = new List<string>();
        public List<Bike> Bikes = new List<Bike>();
        public List<Item> Avatars = new List<Item>();
    }

    class Bike
    {
        public string Name;
        public int Active;
        public List<Item> Props = new List<Item>();
    }

    class Item // an avatar (no Value) or a bike property
    {
        public string Name, Value;
        public int Active;
    }

    static readonly string[] Secured = { "GetProperty", "UpdateScore", "GetLeaderboard", "ConsumeCoins", "CollectMagnet",
        "AddShields", "ConsumeShields", "BuyAvatar", "ApplyAvatar", "BuyBike", "ApplyBike" };
    const string Short = "Not enough coins";
    static readonly JsonSerializerOptions FileOptions = new JsonSerializerOptions { IncludeFields = true };

    readonly HttpListener listener = new HttpListener();
    readonly object sync = new object();
    readonly string basePath, dataFile;
    List<Account> accounts = new List<Account>();
    string lastSaved;

    public static void Main()
    {
        string url = Env("GAME_SERVER_URL") ?? "http://127.0.0.1:8089/";
        string file = Env("GAME_SERVER_DATA") ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "bike-game-server.json");
        Start(url, file);
        Console.WriteLine("Game server stand-in listening on " + url + ", accounts in " + file);
        Thread.Sleep(Timeout.Infinite);
    }

    public static GameServer Start(string url, string dataFile)
    {
        var s = new GameServer(url.EndsWith("/") ? url : url + "/", dataFile);
        s.listener.Start();
        new Thread(s.AcceptLoop) { IsBackground = true }.Start();
        return s;
    }

    public void Stop() => listener.Close();

    GameServer(string url, string dataFile)
    {
        basePath = new Uri(url).AbsolutePath;
        this.dataFile = dataFile;
        listener.Prefixes.Add(url);
        if (!File.Exists(dataFile)) return;
        lastSaved = File.ReadAllText(dataFile);
        accounts = JsonSerializer.Deserialize<List<Account>>(lastSaved, FileOptions) ?? accounts;
    }

    void AcceptLoop()
    {
        while (true)
        {
            HttpListenerContext ctx;
            try { ctx = listener.GetContext(); }
            catch (Exception) { return; } // stopped
            ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
        }
    }

    void Serve(HttpListenerContext ctx)
    {
        try
        {
            var req = ctx.Request;
            string path = req.Url.AbsolutePath, name = path.StartsWith(basePath) ? path.Substring(basePath.Length).Trim('/') : null;
            if (req.HttpMethod == "GET" && name == "")
            {
                Send(ctx, 200, "text/plain; charset=utf-8", "Bike game server stand-in is running.\n");
                return;
            }
            var form = HttpUtility.ParseQueryString(new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd());
            JsonObject answer = null;
            int status = 404;
            if (req.HttpMethod == "POST")
                lock (sync)
                {
                    // [token] calls: the id must name an account whose latest Login token is sent
                    string id = form[name == "UpdateScore" || name == "GetLeaderboard" ? "login_id" : "user_id"];
                    var who = accounts.Find(a => a.Id.ToString() == id?.Trim() && a.Token != null && a.Token == req.Headers["token"]);
                    if (Secured.Contains(name) && who == null)
                    {
                        status = 401;
                        answer = Fail("Invalid token");
                    }
                    else if ((answer = Handle(name, form, who)) != null)
                    {
                        status = 200;
                        Save();
                    }
                }
            Send(ctx, status, "application/json", (answer ?? Fail("Not found")).ToJsonString());
        }
        catch (Exception e)
        {
            try { Send(ctx, 500, "application/json", Fail("Server error: " + e.Message).ToJsonString()); }
            catch (Exception) { } // connection gone or server stopped
        }
    }

    static void Send(HttpListenerContext ctx, int status, string type, string text)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = type;
        ctx.Response.Close(Encoding.UTF8.GetBytes(text), false);
    }

    // Writes the accounts file if they changed since the last write.
    void Save()
    {
        string text = JsonSerializer.Serialize(accounts, FileOptions);
        if (text == lastSaved) return;
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dataFile)));
        File.WriteAllText(dataFile + ".tmp", text);
        File.Move(dataFile + ".tmp", dataFile, true);
        lastSaved = text;
    }

    // Runs one request; `a` is the caller's account on [token] calls.
    JsonObject Handle(string name, NameValueCollection f, Account a)
    {
        Account u = ByEmail(f["email_id"]);
        long coins = Coins(f["coins"]);
        int shields = Math.Max(0, (int)Num(f["no_shield"]));
        string avatar = f["avatar_name"] ?? "";
        switch (name)
        {
            case "SignUp": return SignUp(f);
            case "Login":
                u = accounts.Find(x => Same(x.Username, f["username"]) && x.Password == (f["password"] ?? ""));
                if (u == null) return Fail("Invalid username or password");
                u.Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                return new JsonObject { ["result"] = true, ["data"] = new JsonObject { ["first_name"] = u.FirstName,
                    ["last_name"] = u.LastName, ["email"] = u.Email, ["header_token"] = u.Token, ["avatar_image"] = "", ["user_loginid"] = u.Id } };
            case "CheckEmail":
                if (u == null) return new JsonObject { ["message"] = "You can signup" };
                return new JsonObject { ["message"] = "Email already exists", ["register_from"] = u.RegisterFrom, ["username"] = u.Username };
            case "ForgotPassword":
                if (u == null) return new JsonObject { ["status"] = 0, ["message"] = "Email not registered" };
                string otp = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
                Console.WriteLine("Mail to " + u.Email + ": your password reset code is " + otp); // no mail is sent; the code is printed
                return new JsonObject { ["status"] = 1, ["otp_key"] = otp, ["message"] = "OTP sent" };
            case "ResetPassword":
                if (u == null) return Fail("Email not registered");
                u.Password = f["password"] ?? "";
                return new JsonObject { ["result"] = true, ["message"] = "Password reset" };
            case "GetProperty":
                return new JsonObject { ["result"] = true, ["data"] = Property(a) };
            case "UpdateScore":
                a.BestScore = Math.Max(a.BestScore, (long)Num(f["current_score"]));
                a.LongestDrift = Math.Max(a.LongestDrift, Num(f["drift_distance"]));
                a.Coins += coins;
                return new JsonObject { ["result"] = true };
            case "GetLeaderboard": return Leaderboard(a, f["type"]);
            case "ConsumeCoins":
                return Pay(a, coins) ? new JsonObject { ["result"] = true } : Fail(Short);
            case "CollectMagnet": // coins 0: collected; coins > 0: the paid upgrade
                if (!Pay(a, coins)) return Fail(Short);
                a.Magnet = coins > 0 ? "U" : a.Magnet ?? "D";
                return Done(a);
            case "AddShields":
                if (!Pay(a, coins)) return Fail(Short);
                a.Shields += shields;
                if (!a.ShieldTypes.Contains(coins > 0 ? "U" : "D")) a.ShieldTypes.Add(coins > 0 ? "U" : "D");
                return Done(a);
            case "ConsumeShields":
                a.Shields = Math.Max(0, a.Shields - shields);
                return Done(a);
            case "BuyAvatar":
                if (avatar == "" || a.Avatars.Any(v => v.Name == avatar)) return Fail("Avatar already owned");
                if (!Pay(a, coins)) return Fail(Short);
                a.Avatars.Add(new Item { Name = avatar });
                return Done(a);
            case "ApplyAvatar":
                if (!a.Avatars.Any(v => v.Name == avatar)) return Fail("Avatar not owned");
                foreach (var v in a.Avatars) v.Active = v.Name == avatar ? 1 : 0;
                return Done(a);
            case "BuyBike": return BuyBike(a, ParseObject(f["bike_property"]));
            case "ApplyBike": return ApplyBike(a, ParseObject(f["bike_property"]));
        }
        return null; // unknown call
    }

    JsonObject SignUp(NameValueCollection f)
    {
        string user = (f["username"] ?? "").Trim(), email = (f["email_id"] ?? "").Trim();
        if (user == "" || email == "") return Fail("Username and email are required");
        if (ByEmail(email) != null) return Fail("Email already exists");
        if (accounts.Any(x => Same(x.Username, user))) return Fail("Username already exists");
        var a = new Account
        {
            Id = accounts.Count == 0 ? 1 : accounts.Max(x => x.Id) + 1,
            FirstName = f["first_name"] ?? "", LastName = f["last_name"] ?? "", Username = user, Email = email,
            Password = f["password"] ?? "", RegisterFrom = f["register_from"] ?? "",
            Coins = Coins(Env("GAME_SERVER_START_COINS")),
        };
        a.Bikes.Add(new Bike { Name = "Bike1", Active = 1, Props = {
            new Item { Name = "color", Value = "red", Active = 1 }, new Item { Name = "decal", Value = "10", Active = 1 } } });
        a.Avatars.Add(new Item { Name = "default", Active = 1 });
        accounts.Add(a);
        return new JsonObject { ["result"] = true, ["user_loginid"] = a.Id, ["first_name"] = a.FirstName,
            ["last_name"] = a.LastName, ["email"] = a.Email, ["message"] = "Signup successful" };
    }

    JsonObject Leaderboard(Account me, string type)
    {
        if (type != "score" && type != "distance") return Fail("Unknown leaderboard type");
        bool dist = type == "distance";
        string key = dist ? "drift_distance" : "scores";
        Func<Account, double> value = x => dist ? x.LongestDrift : x.BestScore;
        var order = accounts.OrderByDescending(value).ThenBy(x => x.Id).ToList();
        var rows = new JsonArray();
        foreach (var x in order.Take(10)) rows.Add(new JsonObject { ["username"] = x.Username, [key] = value(x) });
        rows.Add(new JsonObject { ["username"] = me.Username, [key] = value(me), ["rank"] = order.IndexOf(me) + 1 });
        return new JsonObject { ["result"] = true, ["data"] = new JsonObject { [key] = rows } };
    }

    JsonObject BuyBike(Account a, JsonObject o)
    {
        string name = Str(o?["bike_name"]);
        if (name == "") return Fail("Invalid bike_property");
        var bike = a.Bikes.Find(b => b.Name == name);
        long buy = Coins(Str(o["buy_coin"]));
        var props = Props(o["bike_property"]);
        if (buy > 0 && bike != null) return Fail("Bike already owned");
        if (buy == 0 && bike == null) return Fail("Bike not owned");
        if (!Pay(a, buy + props.Sum(p => Coins(Str(p["buy_coins"]))))) return Fail(Short);
        if (bike == null) a.Bikes.Add(bike = new Bike { Name = name });
        foreach (var p in props)
            if (!Has(bike, p)) bike.Props.Add(new Item { Name = Str(p["prop_name"]), Value = Str(p["prop_value"]) });
        return Done(a);
    }

    JsonObject ApplyBike(Account a, JsonObject o)
    {
        var bike = a.Bikes.Find(b => b.Name == Str(o?["bike_name"]));
        var props = Props(o?["apply_property"]);
        if (bike == null) return Fail("Bike not owned");
        if (!props.All(p => Has(bike, p))) return Fail("Bike property not owned");
        foreach (var b in a.Bikes)
        {
            b.Active = b == bike ? 1 : 0;
            foreach (var q in b.Props)
                q.Active = b == bike && (q.Name == "color" || q.Name == "decal")
                    && props.Any(p => Str(p["prop_name"]) == q.Name && Str(p["prop_value"]) == q.Value) ? 1 : 0;
        }
        return Done(a);
    }

    static JsonNode Property(Account a) => JsonSerializer.SerializeToNode(new
    {
        current_coins = a.Coins,
        current_shields = a.Shields,
        shield = a.ShieldTypes.Select(t => new { shield_type = t }),
        magnet = new[] { a.Magnet }.Where(m => m != null).Select(m => new { magnet_type = m }),
        bike = a.Bikes.Select(b => new { name = b.Name, curr_active = b.Active, bike_property = b.Props.Select(p =>
            new { property_name = p.Name, property_value = p.Value, curr_active = p.Active }) }),
        avatar = a.Avatars.Select(v => new { name = v.Name, curr_active = v.Active }),
    });

    static JsonObject Done(Account a) => new JsonObject { ["result"] = true, ["player_prop"] = Property(a) };

    static JsonObject Fail(string message) => new JsonObject { ["result"] = false, ["message"] = message };

    static bool Pay(Account a, long coins)
    {
        if (a.Coins < coins) return false;
        a.Coins -= coins;
        return true;
    }

    Account ByEmail(string email) => accounts.Find(x => Same(x.Email, (email ?? "").Trim()));

    static bool Same(string x, string y) => string.Equals(x, y, StringComparison.OrdinalIgnoreCase);

    static string Env(string name) => Environment.GetEnvironmentVariable(name) is string v && v != "" ? v : null;

    static double Num(string s)
    {
        double.TryParse((s ?? "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v);
        return double.IsFinite(v) ? v : 0;
    }

    // A coin amount: rounded, never negative.
    static long Coins(string s) => (long)Math.Round(Math.Max(0, Num(s)), MidpointRounding.AwayFromZero);

    static JsonObject ParseObject(string text)
    {
        try { return JsonNode.Parse(text ?? "") as JsonObject; }
        catch (JsonException) { return null; }
    }

    // A JSON value as text (the client sends strings; numbers are taken too).
    static string Str(JsonNode n) => n?.ToString() ?? "";

    // The {prop_name, prop_value, ...} objects of a property list that have a name.
    static List<JsonObject> Props(JsonNode list) =>
        (list as JsonArray ?? new JsonArray()).OfType<JsonObject>().Where(p => Str(p["prop_name"]) != "").ToList();

    static bool Has(Bike b, JsonObject p) => b.Props.Any(q => q.Name == Str(p["prop_name"]) && q.Value == Str(p["prop_value"]));
}
