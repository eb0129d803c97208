// Stand-in web API server (see Program.cs): its storage. Accounts, private templates, private
// logos and feedback live in memory and in <DataDir>/store.json; uploaded files under
// <DataDir>/files; sessions, verification codes and sign-in states only in memory. The public
// catalogues (classifications, logos, templates, frames, symbols, machines, posters, industries,
// consumables) are read from seed/<method>.json.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WebApiServer;

public class User
{
    public string user_id { get; set; }
    public string mobile { get; set; }
    public string regions { get; set; }
    public string password { get; set; }
    public string nick_name { get; set; }
    public string head_img_url { get; set; }
    public string address { get; set; }
    public string company_name { get; set; }
    public string industry { get; set; }
    /// <summary>The sign-in stand-in's id of the account bound through wxpc (none: not bound).</summary>
    public string wx_open_id { get; set; }
}

public class Store
{
    private readonly string _file;

    public Store(string dataDir, string seedDir, int templateLimit)
    {
        DataDir = dataDir;
        SeedDir = seedDir;
        TemplateLimit = templateLimit;
        FilesDir = Path.Combine(dataDir, "files");
        Directory.CreateDirectory(FilesDir);
        _file = Path.Combine(dataDir, "store.json");
        if (File.Exists(_file))
        {
            var saved = JsonNode.Parse(File.ReadAllText(_file));
            Users = saved["users"].Deserialize<List<User>>();
            Templates = saved["templates"].Deserialize<List<JsonObject>>();
            Logos = saved["logos"].Deserialize<List<JsonObject>>();
            Feedback = saved["feedback"].Deserialize<List<JsonObject>>();
        }
    }

    public object Lock { get; } = new();
    public string DataDir { get; }
    public string SeedDir { get; }
    public string FilesDir { get; }
    public int TemplateLimit { get; }
    public List<User> Users { get; } = [];
    public List<JsonObject> Templates { get; } = [];
    public List<JsonObject> Logos { get; } = [];
    public List<JsonObject> Feedback { get; } = [];
    /// <summary>session → user_id</summary>
    public Dictionary<string, string> Sessions { get; } = [];
    /// <summary>mobile → last verification code sent</summary>
    public Dictionary<string, string> Codes { get; } = [];
    /// <summary>mobiles whose code was checked (mobile.check), for password.find</summary>
    public HashSet<string> Checked { get; } = [];
    /// <summary>sign-in state → user_id bound to it</summary>
    public Dictionary<string, string> States { get; } = [];

    public User FindUser(string mobile) => Users.FirstOrDefault(u => u.mobile == mobile);

    public static string Hash(string password) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? "")));

    public string NewSession(User user)
    {
        var session = Guid.NewGuid().ToString("N");
        Sessions[session] = user.user_id;
        return session;
    }

    /// <summary>Writes the persistent part; call inside Lock.</summary>
    public void Save()
    {
        var root = new JsonObject
        {
            ["users"] = JsonSerializer.SerializeToNode(Users),
            ["templates"] = JsonSerializer.SerializeToNode(Templates),
            ["logos"] = JsonSerializer.SerializeToNode(Logos),
            ["feedback"] = JsonSerializer.SerializeToNode(Feedback),
        };
        File.WriteAllText(_file, root.ToJsonString());
    }

    /// <summary>The seed list of a catalogue method, or an empty list.</summary>
    public List<JsonNode> Seed(string method)
    {
        var path = Path.Combine(SeedDir, method + ".json");
        return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsArray().ToList() : [];
    }
}
