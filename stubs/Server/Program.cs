// Stand-in of the app's backend (an HTTP server that can't be had): answers every /app/... path that
// src/ calls, in the shapes the code reads ({"body":"1","msg":..,"rows":[..]} or named keys;
// {"body":"0","msg":..} on failure), from the working data of Store. Binds 127.0.0.1 only.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http.Features;
using static StandInServer.Store;

namespace StandInServer;

public static class Program
{
    // args[0] = port (default 5080), args[1] = work folder (default ./run/server).
    public static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        var app = ServerHost.Start(port, args.Length > 1 ? args[1] : Path.Combine("run", "server"));
        Console.WriteLine("Server stand-in listening on " + ServerHost.RootOf(app));
        app.WaitForShutdown();
    }
}

public sealed class Req
{
    readonly IQueryCollection q;
    readonly IFormCollection f;
    public Req(IQueryCollection q, IFormCollection f) { this.q = q; this.f = f; }
    public string this[string k] => ((q.TryGetValue(k, out var v) && v.Count > 0 ? v[0] : null)
        ?? (f != null && f.TryGetValue(k, out var w) && w.Count > 0 ? w[0] : null) ?? "").Trim();
    public IFormFile File(string k) => f?.Files.GetFile(k);
    public IFormFileCollection Files => f?.Files;
    public HashSet<string> Ids(string k) => this[k].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToHashSet();
}

public static class ServerHost
{
    // "http://127.0.0.1:{port}" of a started server (the port actually bound when 0 was asked).
    public static string RootOf(WebApplication app) => app.Services.GetRequiredService<Store>().Root;

    // Copies the seed into workFolder (first time only), maps every route, binds
    // http://127.0.0.1:{port} (0 = a free port; see RootOf) and starts.
    public static WebApplication Start(int port, string workFolder)
    {
        var st = new Store(workFolder);
        var b = WebApplication.CreateSlimBuilder();
        b.Logging.ClearProviders();
        b.WebHost.UseUrls($"http://127.0.0.1:{port}");
        b.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null);
        b.Services.AddSingleton(st);
        b.Services.Configure<FormOptions>(o => o.MultipartBodyLengthLimit = long.MaxValue);
        var app = b.Build();
        app.Use((ctx, next) =>
        {
            // the code writes "/app/house//list_house_material.php"
            var p = ctx.Request.Path.Value ?? "";
            while (p.Contains("//")) p = p.Replace("//", "/");
            ctx.Request.Path = p;
            return next();
        });
        app.UseRouting();
        foreach (var (path, fn) in Routes(st))
            app.MapMethods("/app/" + path, new[] { "GET", "POST" }, ctx => Answer(ctx, st, fn));
        app.MapGet("/files/{**name}", async ctx =>
        {
            var name = (string)ctx.Request.RouteValues["name"] ?? "";
            byte[] bytes;
            lock (st) bytes = st.FileBytes(name);
            if (bytes == null) { ctx.Response.StatusCode = 404; return; }
            var ext = Path.GetExtension(name).ToLowerInvariant();
            ctx.Response.ContentType = ReferenceEquals(bytes, Store.Blank) ? "image/png" : ext switch
            {
                ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", ".xml" => "text/xml; charset=utf-8",
                _ => "application/octet-stream"
            };
            await ctx.Response.Body.WriteAsync(bytes);
        });
        app.MapGet("/vr/{id}", async ctx =>
        {
            string html;
            lock (st)
            {
                var p = st.Row("panoramas", "itemid", (string)ctx.Request.RouteValues["id"]);
                if (p == null) { ctx.Response.StatusCode = 404; return; }
                var imgs = new[] { "imgurl", "front", "right", "back", "left", "top", "bottom" }.Select(k => S(p, k)).Where(u => u != "");
                html = $"<html><body><h1>{System.Net.WebUtility.HtmlEncode(S(p, "title"))}</h1>"
                    + string.Concat(imgs.Select(u => $"<img src=\"{u}\">")) + "</body></html>";
                html = html.Replace("{ROOT}", st.Root);
            }
            ctx.Response.ContentType = "text/html; charset=utf-8";
            await ctx.Response.WriteAsync(html);
        });
        app.StartAsync().GetAwaiter().GetResult();
        var addr = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        st.Root = "http://127.0.0.1:" + new Uri(addr).Port;
        return app;
    }

    static async Task Answer(HttpContext ctx, Store st, Func<Req, JsonObject> fn)
    {
        var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
        var r = new Req(ctx.Request.Query, form);
        string text;
        lock (st)
        {
            JsonObject res;
            try { res = fn(r); }
            catch (Exception e) { res = Fail("服务器错误：" + e.Message); }
            text = res.ToJsonString(Opts).Replace("{ROOT}", st.Root);
        }
        ctx.Response.ContentType = "application/json; charset=utf-8";
        await ctx.Response.WriteAsync(text);
    }

    static JsonObject Ok(string msg = "成功") => new() { ["body"] = "1", ["msg"] = msg };
    static JsonObject Fail(string msg) => new() { ["body"] = "0", ["msg"] = msg };
    static JsonObject Ok(string msg, params (string k, string v)[] kv)
    {
        var o = Ok(msg);
        foreach (var (k, v) in kv) o[k] = v;
        return o;
    }
    static JsonArray Arr(IEnumerable<JsonObject> rows) => new(rows.Select(x => (JsonNode)x).ToArray());
    static JsonObject List(IEnumerable<JsonObject> rows, Req r)
    {
        var o = Ok();
        int.TryParse(r["page"], out var page);
        int.TryParse(r["rows"], out var per);
        if (per > 0) rows = rows.Skip(Math.Max(page - 1, 0) * per).Take(per);
        o["rows"] = Arr(rows);
        return o;
    }
    static JsonObject Pick(JsonObject row, params string[] keys) => new(keys.Select(k => KeyValuePair.Create(k, (JsonNode)S(row, k))));

    static Dictionary<string, Func<Req, JsonObject>> Routes(Store s)
    {
        JsonObject User(Req r, string key = "userid") => s.Row("accounts", "userid", r[key]);
        JsonObject Fav(string uid, string kind, string id) =>
            s.Rows("favorites").FirstOrDefault(f => S(f, "userid") == uid && S(f, "kind") == kind && S(f, "infoid") == id);
        JsonObject Own(string table, Req r) => s.Rows(table).FirstOrDefault(x => S(x, "itemid") == r["itemid"] && S(x, "userid") == r["userid"]);
        bool Drop(string table, JsonObject row) { if (row == null) return false; s.T(table).Remove(row); s.Save(); return true; }
        // Stores the uploaded files of the request into the row's URL keys (and their _md5).
        bool Files(JsonObject row, Req r, params (string field, string key)[] map)
        {
            var any = false;
            foreach (var (field, key) in map)
                if (r.File(field) is IFormFile f && f.Length > 0) { var (u, m) = s.Put(f); row[key] = u; row[key + "_md5"] = m; any = true; }
            return any;
        }
        string[] houseKeys = { "itemid", "title", "userid", "house_type=0", "styleid", "brandid", "floorid", "classid", "seriesid",
            "thumb", "thumb1", "thumb2", "thumb3", "thumb4", "new_androidmodel", "fileurl", "gold_coins=0", "addtime=0", "hits=0", "catid", "areaname" };
        JsonObject House(JsonObject h, string uid)
        {
            var o = s.Out(h, houseKeys);
            o["favoriteid"] = S(Fav(uid, "exhibit", S(h, "itemid")), "id");
            o["favorite"] = Fav(uid, "material", S(h, "itemid")) != null ? "1" : "0";
            return o;
        }
        string SerName(string table, string ids) => S(s.Row(table, "id", ids.Split(',')[0].Trim()), table == "series" ? "sername" : "title");
        JsonObject Material(JsonObject m, string uid)
        {
            var o = s.Out(m, "itemid", "catid", "seriesid", "title", "thumb", "new_androidmodel", "content");
            o["favorite"] = Fav(uid, "material", S(m, "itemid")) != null ? "1" : "0";
            o["sername"] = SerName("series", S(m, "seriesid"));
            return o;
        }
        JsonObject SetFav(Req r, string kind, bool on)
        {
            if (User(r) == null) return Fail("请先登录");
            var id = r["infoid"];
            if (s.Row("houses", "itemid", id) == null && (kind == "exhibit" || s.Row("materials", "itemid", id) == null)) return Fail("收藏的内容不存在");
            var f = Fav(r["userid"], kind, id);
            if (on && f == null)
            {
                s.T("favorites").Add(new JsonObject { ["id"] = s.NewId(), ["userid"] = r["userid"], ["kind"] = kind, ["infoid"] = id, ["title"] = r["title"] });
                s.Save();
            }
            if (!on) Drop("favorites", f);
            return Ok(on ? "收藏成功" : "取消收藏成功");
        }
        // add/edit of rows carrying an uploaded XML ("fileurl") and picture ("imgurl"): effects, outdoor layouts
        JsonObject AddUpload(string table, Req r, params (string k, string v)[] extra)
        {
            if (User(r) == null) return Fail("请先登录");
            if (r.File("uploadedFile") == null) return Fail("没有上传文件");
            var row = new JsonObject { ["itemid"] = s.NewId(), ["userid"] = r["userid"], ["title"] = r["title"] == "" ? "未命名" : r["title"], ["addtime"] = Now() };
            foreach (var (k, v) in extra) row[k] = v;
            Files(row, r, ("uploadedFile", "fileurl"), ("uploadedImg", "imgurl"));
            s.T(table).Add(row);
            s.Save();
            return Ok("保存成功", ("itemid", S(row, "itemid")));
        }
        JsonObject EditUpload(string table, Req r)
        {
            var row = Own(table, r);
            if (row == null) return Fail("记录不存在");
            if (r["title"] != "") row["title"] = r["title"];
            Files(row, r, ("uploadedFile", "fileurl"), ("uploadedImg", "imgurl"));
            s.Save();
            return Ok("修改成功", ("itemid", S(row, "itemid")));
        }
        JsonObject AddPanorama(Req r)
        {
            if (User(r) == null) return Fail("请先登录");
            var main = r.File("uploaded") ?? r.Files?.FirstOrDefault();
            if (main == null) return Fail("没有上传全景图");
            var id = s.NewId();
            var row = new JsonObject { ["itemid"] = id, ["userid"] = r["userid"], ["kind"] = "pano", ["title"] = r["title"] == "" ? "全景图" : r["title"] };
            foreach (var k in new[] { "planId", "panoramic_type", "material_id", "my_material_id", "material_class", "my_material_class" }) row[k] = r[k];
            row["houseid"] = r["houseid"] != "" ? r["houseid"] : S(s.Row("effects", "itemid", r["planId"]), "houseid");
            var (url, md5) = s.Put(main);
            row["imgurl"] = url;
            row["imgurl_md5"] = md5;
            Files(row, r, ("uploadedFront", "front"), ("uploadedRight", "right"), ("uploadedBack", "back"),
                ("uploadedLeft", "left"), ("uploadedTop", "top"), ("uploadedBottom", "bottom"));
            row["panoramicCode"] = "{ROOT}/files/code" + id + ".png";
            row["websiteurl"] = "{ROOT}/vr/" + id;
            s.T("panoramas").Add(row);
            s.Save();
            return Ok("生成成功", ("itemid", id), ("mainImgUrl", S(row, "imgurl")), ("websiteurl", S(row, "websiteurl")), ("panoramicCode", S(row, "panoramicCode")));
        }
        JsonObject EditPanorama(Req r, string kind)
        {
            var p = Own("panoramas", r);
            if (p == null || S(p, "kind") != kind) return Fail("全景图不存在");
            if (r["title"] == "") return Fail("名称不能为空");
            p["title"] = r["title"];
            s.Save();
            return Ok("修改成功");
        }
        JsonObject DelPanorama(Req r, string kind)
        {
            var p = Own("panoramas", r);
            return p != null && S(p, "kind") == kind && Drop("panoramas", p) ? Ok("删除成功") : Fail("全景图不存在");
        }
        JsonObject Del(string table, Req r) => Drop(table, Own(table, r)) ? Ok("删除成功") : Fail("记录不存在");

        return new()
        {
            // ---- member ----
            ["member/login.php"] = r =>
            {
                var a = r["username"] == "" ? null : s.Rows("accounts").FirstOrDefault(x => S(x, "username") == r["username"] || S(x, "mobile") == r["username"]);
                if (a == null) return Fail("账号不存在");
                if (S(a, "password") != r["password"]) return Fail("密码错误");
                var of = s.OfTime(S(a, "oftime"));
                if (of < DateTime.Now) return Fail("账号已过期（有效期至" + of.ToString("yyyy-MM-dd") + "）");
                var o = Ok("登录成功");
                foreach (var k in new[] { "userid", "username", "nickname", "mobile", "content", "logo", "loadLogo", "show_stage", "poster_bottom", "brandid", "brand_name" })
                    o[k] = S(a, k);
                o["oftime"] = new DateTimeOffset(of).ToUnixTimeSeconds().ToString();
                return o;
            },
            ["member/logout.php"] = r => User(r) != null ? Ok("退出成功") : Fail("账号不存在"),
            ["member/changePassword.php"] = r =>
            {
                var a = User(r);
                if (a == null) return Fail("账号不存在");
                if (S(a, "password") != r["oldpassword"]) return Fail("原密码错误");
                if (r["password"].Length < 6) return Fail("新密码不能少于6位");
                a["password"] = r["password"];
                s.Save();
                return Ok("修改成功");
            },
            // ---- brand, help, areas ----
            ["help/brand_help.php"] = r => s.Row("brands", "brand", r["brand"]) is JsonObject b ? Ok("成功", ("help", S(b, "help"))) : Fail("品牌不存在"),
            ["brand/brand_info.php"] = r =>
            {
                var a = User(r, "companyid");
                if (a == null) return Fail("公司不存在");
                var o = Ok();
                foreach (var k in new[] { "about", "email", "qq", "phone", "wechat", "address", "brandid", "brand_name", "nickname" }) o[k] = S(a, k);
                return o;
            },
            ["area/area.php"] = r =>
            {
                var parent = r["areaid"] == "" ? "0" : r["areaid"];
                var rows = s.Rows("areas").Where(x => S(x, "parentid") == parent).Select(x => Pick(x, "areaid", "areaname")).ToList();
                return rows.Count == 0 ? Fail("没有下级地区") : List(rows, r);
            },
            // ---- houses: projects (house_type 0; type=1 the user's own, type=0 the system's), outdoor 1, placeable 4, skybox 5 ----
            ["house/list_house.php"] = r =>
            {
                string ht = r["house_type"] == "" ? "0" : r["house_type"], uid = r["userid"];
                var rows = s.Rows("houses").Where(h => (S(h, "house_type") == "" ? "0" : S(h, "house_type")) == ht);
                if (ht == "0") rows = r["type"] == "1" ? rows.Where(h => uid != "" && S(h, "userid") == uid) : rows.Where(h => S(h, "userid") == "");
                foreach (var (p, k) in new[] { ("styleid", "styleid"), ("floorid", "floorid"), ("classid", "classid"), ("brandid", "brandid") })
                    if (r[p] != "" && r[p] != "0") { var v = r[p]; rows = rows.Where(h => Csv(S(h, k), v) || (k == "classid" && S(h, k) == "" && S(s.Row("classes", "id", v), "classname") == "未分类")); }   // unclassified: in the default class
                long N(JsonObject h, string k) => long.TryParse(S(h, k), out var n) ? n : 0;
                rows = r["orderid"] switch
                {
                    "1" => rows.OrderByDescending(h => N(h, "addtime")),
                    "2" => rows.OrderByDescending(h => N(h, "hits")),
                    "3" => rows.OrderBy(h => N(h, "addtime")),
                    _ => rows
                };
                return List(rows.Select(h => House(h, uid)), r);
            },
            ["house/list_house_info.php"] = r => List(s.Rows("houses").Where(h => r.Ids("itemid").Contains(S(h, "itemid"))).Select(h => House(h, r["userid"])), r),
            ["house/list_house_style.php"] = r => List(s.Rows("styles").Select(x => Pick(x, "id", "catname")), r),
            ["house/list_house_floor.php"] = r => List(s.Rows("floors").Select(x => Pick(x, "id", "name")), r),
            ["house/add_exhibit_favorite.php"] = r => SetFav(r, "exhibit", true),
            ["house/del_exhibit_favorite.php"] = r => SetFav(r, "exhibit", false),
            ["material/add_material_favorite.php"] = r => SetFav(r, "material", true),
            ["material/del_material_favorite.php"] = r => SetFav(r, "material", false),
            ["house/list_house_instance.php"] = r => List(s.Rows("samples").Where(x => S(x, "userid") == "" || S(x, "userid") == r["userid"])
                .Select(x => s.Out(x, "itemid", "title", "thumb", "thumb1", "thumb2", "thumb3", "thumb4")), r),
            // ---- effects, my materials, outdoor layouts ----
            ["house/list_house_effect.php"] = r => List(s.Rows("effects").Where(x => S(x, "userid") == r["userid"] && (r["houseid"] == "" || S(x, "houseid") == r["houseid"]))
                .Select(x => s.Out(x, "itemid", "title", "imgurl", "fileurl", "houseid")), r),
            ["house/add_house_effect.php"] = r => AddUpload("effects", r, ("houseid", r["houseid"])),
            ["house/edit_house_effect.php"] = r => EditUpload("effects", r),
            ["house/del_house_effect.php"] = r => Del("effects", r),
            ["house/list_outdoor_diy.php"] = r => List(s.Rows("outdoordiy").Where(x => S(x, "userid") == r["userid"]).Select(x => s.Out(x, "itemid", "title", "imgurl", "fileurl")), r),
            ["house/add_outdoor_diy.php"] = r => AddUpload("outdoordiy", r),
            ["house/edit_outdoor_diy.php"] = r => EditUpload("outdoordiy", r),
            ["house/del_outdoor_diy.php"] = r => Del("outdoordiy", r),
            ["house/list_house_material.php"] = r => List(s.Rows("mymaterials").Where(x => S(x, "userid") == r["userid"])
                .Select(x => s.Out(x, "itemid", "title", "thumb", "fileurl", "userid", "seriesid")), r),
            ["house/add_house_material.php"] = r =>
            {
                if (User(r) == null) return Fail("请先登录");
                if (r.File("uploadedFile") == null) return Fail("没有上传图片");
                var row = new JsonObject { ["itemid"] = s.NewId(), ["userid"] = r["userid"], ["title"] = r["title"] == "" ? "我的素材" : r["title"], ["seriesid"] = r["seriesid"] };
                Files(row, r, ("uploadedFile", "fileurl"), ("uploadedImg", "thumb"));
                if (!row.ContainsKey("thumb")) { row["thumb"] = row["fileurl"].DeepClone(); row["thumb_md5"] = row["fileurl_md5"].DeepClone(); }
                s.T("mymaterials").Add(row);
                s.Save();
                return Ok("上传成功", ("itemid", S(row, "itemid")));
            },
            ["house/del_house_material.php"] = r => Del("mymaterials", r),
            ["house/list_my_material_info.php"] = r => List(s.Rows("mymaterials").Where(x => r.Ids("itemid").Contains(S(x, "itemid")))
                .Select(x => { var o = Pick(s.Out(x, "thumb"), "itemid", "thumb", "thumb_md5", "title"); o["sername"] = SerName("myseries", S(x, "seriesid")); return o; }), r),
            ["series/list_my_material_series.php"] = r => List(s.Rows("myseries").Where(x => S(x, "userid") == r["userid"]).Select(x => Pick(x, "id", "title")), r),
            // ---- projects (fangan), project classes, sample-home schemes, panoramas ----
            ["fangan/add_fangan.php"] = r =>
            {
                var u = User(r);
                if (u == null) return Fail("请先登录");
                if (r.File("uploaded") == null) return Fail("没有上传方案文件");
                var row = new JsonObject
                {
                    ["itemid"] = s.NewId(), ["userid"] = r["userid"], ["house_type"] = "0", ["title"] = r["title"] == "" ? "方案" : r["title"],
                    ["brandid"] = S(u, "brandid"), ["new_androidmodel"] = S(s.D, "house_bundle"), ["addtime"] = Now()
                };
                Files(row, r, ("uploaded", "fileurl"), ("uploadedImg", "thumb"));
                s.T("houses").Insert(0, row);
                s.Save();
                return Ok("上传成功", ("itemid", S(row, "itemid")));
            },
            ["fangan/edit_fangan.php"] = r =>
            {
                if (User(r) == null) return Fail("请先登录");
                var h = s.Rows("houses").FirstOrDefault(x => S(x, "itemid") == r["itemid"] && S(x, "userid") == r["userid"]);
                if (h == null) return Fail("方案不存在");
                if (r["classid"] != "")
                {
                    if (!s.Rows("classes").Any(c => S(c, "id") == r["classid"] && S(c, "userid") == r["userid"])) return Fail("分类不存在");
                    h["classid"] = r["classid"];
                }
                if (r["title"] != "") h["title"] = r["title"];
                Files(h, r, ("uploaded", "fileurl"), ("uploadedImg", "thumb"));
                s.Save();
                return Ok("修改成功", ("itemid", S(h, "itemid")));
            },
            ["fangan/share_fangan_sample.php"] = r =>
            {
                var u = User(r);
                var h = u == null ? null : s.Rows("houses").FirstOrDefault(x => S(x, "itemid") == r["itemid"] && S(x, "userid") == r["userid"]);
                if (h == null) return Fail("方案不存在");
                if (s.Rows("schemes").Any(x => S(x, "fromid") == r["itemid"])) return Fail("该方案已经分享过了");
                s.T("schemes").Insert(0, new JsonObject
                {
                    ["itemid"] = s.NewId(), ["companyid"] = r["userid"], ["fromid"] = r["itemid"], ["title"] = S(h, "title"), ["thumb"] = S(h, "thumb"),
                    ["fileurl"] = S(h, "fileurl"), ["catid"] = S(h, "classid"), ["areaid"] = S(u, "areaid"), ["areaname"] = S(u, "areaname")
                });
                s.Save();
                return Ok("分享成功，已加入样板间方案");
            },
            ["fangan/list_fangan_class.php"] = r => List(s.Rows("classes").Where(c => S(c, "userid") == r["userid"])
                .OrderBy(c => int.TryParse(S(c, "listorder"), out var n) ? n : 0).Select(c => Pick(c, "id", "classname", "listorder")), r),
            ["fangan/add_fangan_class.php"] = r =>
            {
                if (User(r) == null) return Fail("请先登录");
                if (r["classname"] == "") return Fail("分类名称不能为空");
                var mine = s.Rows("classes").Where(c => S(c, "userid") == r["userid"]).ToList();
                if (mine.Any(c => S(c, "classname") == r["classname"])) return Fail("分类名称已存在");
                var order = mine.Select(c => int.TryParse(S(c, "listorder"), out var n) ? n : 0).DefaultIfEmpty(-1).Max() + 1;
                var id = s.NewId();
                s.T("classes").Add(new JsonObject { ["id"] = id, ["userid"] = r["userid"], ["classname"] = r["classname"], ["listorder"] = order.ToString() });
                s.Save();
                return Ok("添加成功", ("id", id));
            },
            ["fangan/edit_fangan_class.php"] = r =>
            {
                var c = s.Rows("classes").FirstOrDefault(x => S(x, "id") == r["id"] && S(x, "userid") == r["userid"]);
                if (c == null) return Fail("分类不存在");
                if (r["classname"] == "") return Fail("分类名称不能为空");
                c["classname"] = r["classname"];
                s.Save();
                return Ok("修改成功");
            },
            ["fangan/edit_fan_class_order.php"] = r =>
            {
                JsonArray list;
                try { list = JsonNode.Parse(r["orderlist"]) as JsonArray; } catch { list = null; }
                if (list == null) return Fail("排序数据格式错误");
                foreach (var item in list.OfType<JsonObject>())
                    if (s.Rows("classes").FirstOrDefault(c => S(c, "id") == S(item, "id") && S(c, "userid") == r["userid"]) is JsonObject c)
                        c["listorder"] = S(item, "listorder");
                s.Save();
                return Ok("排序成功");
            },
            ["fangan/del_fangan_class.php"] = r =>
            {
                var c = s.Rows("classes").FirstOrDefault(x => S(x, "id") == r["id"] && S(x, "userid") == r["userid"]);
                if (c == null) return Fail("分类不存在");
                if (S(c, "classname") == "未分类") return Fail("默认分类不能删除");
                foreach (var h in s.Rows("houses").Where(h => S(h, "classid") == r["id"])) h["classid"] = "";
                Drop("classes", c);
                return Ok("删除成功");
            },
            ["fangan/list_fangan_sample.php"] = r =>
            {
                string cid = r["companyid"], area = r["areaid"], kw = r["kw"];
                var rows = s.Rows("schemes").Where(x => S(x, "companyid") == "" || S(x, "companyid") == cid);
                if (area != "" && area != "0") rows = rows.Where(x => S(x, "areaid") == area || S(s.Row("areas", "areaid", S(x, "areaid")), "parentid") == area);
                if (kw != "") rows = rows.Where(x => S(x, "title").Contains(kw, StringComparison.OrdinalIgnoreCase));
                return List(rows.Select(x => s.Out(x, "itemid", "title", "thumb", "fileurl", "catid", "areaname")), r);
            },
            ["fangan/add_fangan_new_panoramic.php"] = AddPanorama,
            ["fangan/list_fangan_panoramic.php"] = r =>
            {
                string hid = r["houseid"];
                var mine = s.Rows("panoramas").Where(p => S(p, "userid") == r["userid"] && (hid == "" || S(p, "houseid") == "" || S(p, "houseid") == hid)).ToList();
                string[] keys = { "itemid", "title", "imgurl", "material_class", "my_material_class", "websiteurl" };
                var o = List(mine.Where(p => S(p, "kind") != "360").Select(p => Pick(p, keys.Append("panoramicCode").ToArray())), r);
                o["rows_360"] = Arr(mine.Where(p => S(p, "kind") == "360").Select(p => Pick(p, keys.Append("panoramic360Code").ToArray())));
                return o;
            },
            ["fangan/edit_fangan_panoramic.php"] = r => EditPanorama(r, "pano"),
            ["fangan/edit_fangan_360.php"] = r => EditPanorama(r, "360"),
            ["fangan/del_fangan_panoramic.php"] = r => DelPanorama(r, "pano"),
            ["fangan/del_fangan_360.php"] = r => DelPanorama(r, "360"),
            // ---- material categories, series, materials (products; catid 23 = overlay materials) ----
            ["mall/list_material_category.php"] = r => List(s.Rows("categories").Where(c => r.Ids("catid").Contains(S(c, "parentid"))).Select(c => Pick(c, "catid", "catname")), r),
            ["series/list_material_series.php"] = r => List(s.Rows("series").Where(x => s.InCat(S(x, "catid"), r.Ids("catid"))).Select(x => Pick(x, "id", "sername", "catid")), r),
            ["mall/list_materials.php"] = r => List(s.Rows("materials").Where(m => s.InCat(S(m, "catid"), r.Ids("catid"))).Select(m => Material(m, r["companyid"])), r),
            ["mall/list_material_info.php"] = r => List(s.Rows("materials").Where(m => r.Ids("itemid").Contains(S(m, "itemid"))).Select(m => Material(m, r["userid"])), r),
            ["product/product_content.php"] = r => s.Row("materials", "itemid", r["itemid"]) is JsonObject m
                ? Ok("成功", ("itemid", S(m, "itemid")), ("title", S(m, "title")), ("thumb", S(m, "thumb")), ("content", S(m, "content")))
                : Fail("产品不存在"),
            // ---- seller orders: rows = {order_num: [lines]} ----
            ["order/list_order.php"] = r =>
            {
                var o = Ok();
                var rows = new JsonObject();
                foreach (var g in s.Rows("orders").Where(x => S(x, "companyid") == r["userid"]).GroupBy(x => S(x, "order_num")))
                    rows[g.Key] = Arr(g.Select(x => Pick(x, "itemid", "order_num", "addtime", "buyer_name", "buyer_mobile", "number", "amount", "mallid")));
                o["rows"] = rows;
                return o;
            },
            ["order/del_order.php"] = r =>
            {
                var line = s.Rows("orders").FirstOrDefault(x => S(x, "itemid") == r["itemid"] && S(x, "companyid") == r["companyid"]);
                if (line == null) return Fail("订单不存在");
                foreach (var x in s.Rows("orders").Where(x => S(x, "order_num") == S(line, "order_num") && S(x, "companyid") == r["companyid"])) s.T("orders").Remove(x);
                s.Save();
                return Ok("删除成功");
            },
        };
    }
}
