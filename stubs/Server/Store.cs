// Stand-in of the app's backend (an HTTP server that can't be had): its data store.
// The seed (seed.json, embedded) is copied once into the work folder as data.json; every change is
// written back there. Files: uploads in workFolder/files, text files from the data's "files" table,
// stand-in bundles (bundles/*.json, embedded) as /files/<name>.uphom, and a blank PNG for any other
// .png/.jpg name. URLs are stored as "{ROOT}/files/..." and {ROOT} is replaced when served.
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace StandInServer;

public sealed class Store
{
    public static readonly JsonSerializerOptions Opts = new() { WriteIndented = false, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    public static readonly byte[] Blank = BlankPng();
    public readonly string FilesDir, DataPath;
    public readonly DateTime Started = DateTime.Now;
    public readonly JsonObject D;
    public string Root = "";
    readonly Dictionary<string, string> md5s = new();

    public Store(string folder)
    {
        var full = Path.GetFullPath(folder);
        FilesDir = Path.Combine(full, "files");
        DataPath = Path.Combine(full, "data.json");
        Directory.CreateDirectory(FilesDir);
        if (!File.Exists(DataPath)) File.WriteAllBytes(DataPath, Resource("seed.json"));
        D = JsonNode.Parse(File.ReadAllText(DataPath)).AsObject();
    }

    public static byte[] Resource(string name)
    {
        using var s = typeof(Store).Assembly.GetManifestResourceStream(name);
        if (s == null) return null;
        var ms = new MemoryStream();
        s.CopyTo(ms);
        return ms.ToArray();
    }

    public void Save() => File.WriteAllText(DataPath, D.ToJsonString(new JsonSerializerOptions(Opts) { WriteIndented = true }));
    public JsonArray T(string name) => D[name] as JsonArray ?? (JsonArray)(D[name] = new JsonArray());
    public IEnumerable<JsonObject> Rows(string name) => T(name).OfType<JsonObject>().ToList();
    public JsonObject Row(string table, string key, string id) => id == "" ? null : Rows(table).FirstOrDefault(x => S(x, key) == id);
    public static string S(JsonNode n, string k) => n?[k] is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : "";
    public static bool Csv(string list, string v) => list.Split(',').Select(x => x.Trim()).Contains(v);
    public static string Now() => DateTimeOffset.Now.ToUnixTimeSeconds().ToString();

    public string NewId()
    {
        var n = (long.TryParse(S(D, "nextid"), out var x) ? x : 1000) + 1;
        D["nextid"] = n.ToString();
        return n.ToString();
    }

    // "2027-12-31" is a fixed date; "+10d" is that many days after the server started.
    public DateTime OfTime(string s) => s.StartsWith('+') && s.EndsWith('d')
        ? Started.AddDays(int.Parse(s[1..^1], CultureInfo.InvariantCulture))
        : DateTime.Parse(s, CultureInfo.InvariantCulture);

    // Whether catid or one of its parent categories is in the set.
    public bool InCat(string catid, HashSet<string> set)
    {
        for (var i = 0; i < 10 && catid != "" && catid != "0"; i++, catid = S(Row("categories", "catid", catid), "parentid"))
            if (set.Contains(catid)) return true;
        return false;
    }

    public byte[] FileBytes(string name)
    {
        var path = Path.GetFullPath(Path.Combine(FilesDir, name));
        if (path.StartsWith(FilesDir + Path.DirectorySeparatorChar) && File.Exists(path)) return File.ReadAllBytes(path);
        if ((D["files"] as JsonObject)?[name] is JsonValue text) return Encoding.UTF8.GetBytes(text.GetValue<string>());
        if (name.EndsWith(".uphom") && !name.Contains('/')) return Resource("bundles/" + name[..^6] + ".json");
        return Path.GetExtension(name).ToLowerInvariant() is ".png" or ".jpg" or ".jpeg" ? Blank : null;
    }

    public static string Hex(byte[] b) => Convert.ToHexString(MD5.HashData(b)).ToLowerInvariant();

    // MD5 of what the server serves at a "{ROOT}/files/..." URL ("" for any other or missing file).
    public string Md5Of(string url)
    {
        const string pre = "{ROOT}/files/";
        if (!url.StartsWith(pre)) return "";
        var name = url[pre.Length..];
        if (!md5s.TryGetValue(name, out var h)) md5s[name] = h = FileBytes(name) is byte[] b ? Hex(b) : "";
        return h;
    }

    // Stores an uploaded file under a new name; gives its URL and MD5.
    public (string url, string md5) Put(IFormFile f)
    {
        var ext = Path.GetExtension(f.FileName ?? "").ToLowerInvariant();
        if (!Regex.IsMatch(ext, @"^\.[a-z0-9]{1,5}$")) ext = ".bin";
        var name = "f" + NewId() + ext;
        using var ms = new MemoryStream();
        f.CopyTo(ms);
        var b = ms.ToArray();
        File.WriteAllBytes(Path.Combine(FilesDir, name), b);
        return ("{ROOT}/files/" + name, Hex(b));
    }

    // A copy of a row for an answer: missing keys get their defaults ("key" → "", "key=v" → v) and
    // URL fields without an MD5 (or with "auto") get the MD5 of the served file.
    public JsonObject Out(JsonObject row, params string[] defaults)
    {
        var o = (JsonObject)row.DeepClone();
        foreach (var d in defaults)
        {
            var i = d.IndexOf('=');
            var k = i < 0 ? d : d[..i];
            if (!o.ContainsKey(k)) o[k] = i < 0 ? "" : d[(i + 1)..];
        }
        foreach (var k in new[] { "thumb", "new_androidmodel", "fileurl", "imgurl" })
            if (o.ContainsKey(k) && (!o.ContainsKey(k + "_md5") || S(o, k + "_md5") == "auto")) o[k + "_md5"] = Md5Of(S(o, k));
        return o;
    }

    // A 4x4 white PNG (8-bit RGB), written by hand: zlib data from ZLibStream, CRC-32 below.
    static byte[] BlankPng()
    {
        var raw = new byte[4 * 13];
        for (var i = 0; i < raw.Length; i++) raw[i] = (byte)(i % 13 == 0 ? 0 : 255);
        var z = new MemoryStream();
        using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        Chunk(png, "IHDR", new byte[] { 0, 0, 0, 4, 0, 0, 0, 4, 8, 2, 0, 0, 0 });
        Chunk(png, "IDAT", z.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        s.Write(Be32((uint)data.Length));
        s.Write(body);
        var c = 0xFFFFFFFFu;
        foreach (var b in body)
        {
            c ^= b;
            for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
        }
        s.Write(Be32(~c));
    }

    static byte[] Be32(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
}
