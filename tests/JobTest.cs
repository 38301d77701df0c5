// Base of the job tests: each test gets its own server stand-in (on a free loopback port, with fresh
// seed data), its own persistent data folder, the app's statics as they were at start, and the Player's
// host driving the app's scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using ShowroomPlayer;
using StandInServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class JobTest : IDisposable
{
    static Dictionary<FieldInfo, object> _statics;
    protected readonly string Dir = Path.Combine(Path.GetTempPath(), "showroom-test-" + Guid.NewGuid().ToString("N"));
    protected readonly WebApplication Server;
    protected readonly string Root;
    protected readonly Host Host;
    IDisposable _watch;

    protected JobTest()
    {
        RestoreStatics();
        Server = ServerHost.Start(0, Path.Combine(Dir, "server"));
        Root = ServerHost.RootOf(Server);
        UnityEngine.Debug.Out = TextWriter.Null;
        Application.persistentDataPath = Path.Combine(Dir, "persistent");
        Directory.CreateDirectory(Application.persistentDataPath);
        UserActivation.GetInstance().ServiceRootURL = Root;
        Host = new Host();
    }

    /// <summary>PlayerPrefs as an earlier signed-in run left them (the seed's account).</summary>
    protected void SignedIn(string user = "demo", string id = "1")
    {
        PlayerPrefs.SetString("UserName", user);
        PlayerPrefs.SetString("UserPwd", "123456");
        PlayerPrefs.SetString("UserId", id);
    }

    /// <summary>The viewer (Main scene) opened on the first house of the signed-in Menu: its tile's handler downloads, then opens.</summary>
    protected void OpenMain()
    {
        SignedIn();
        Host.Load("Menu");
        const string tile = "Menu/_menuMainProjectGridObj/HouseModelGrid(Clone)";
        for (int i = 0; i < 2; i++) Run($"call {tile}:HouseModelGrid.BtnDownloadModelFromServe {tile}", "wait");
    }

    /// <summary>Points a server row's download at one of the server's files (one it does not hold answers 404).</summary>
    protected void Serve(string table, string id, string file)
    {
        var store = Server.Services.GetRequiredService<Store>();
        lock (store) store.Row(table, "itemid", id)["new_androidmodel"] = "{ROOT}/files/" + file;
    }

    /// <summary>"METHOD /path?query" of each request that reaches this test's server from now on.</summary>
    protected List<string> Requests()
    {
        var seen = new List<string>();
        _watch = DiagnosticListener.AllListeners.Subscribe(new Watch<DiagnosticListener>(l =>
        {
            if (l.Name == "Microsoft.AspNetCore") l.Subscribe(new Watch<KeyValuePair<string, object>>(e =>
            {
                if (e.Key.EndsWith("HttpRequestIn.Start") && e.Value is HttpContext c && "http://" + c.Request.Host == Root)
                    lock (seen) seen.Add(c.Request.Method + " " + c.Request.Path + c.Request.QueryString);
            }));
        }));
        return seen;
    }
    sealed class Watch<T> : IObserver<T>
    {
        readonly Action<T> _on;
        public Watch(Action<T> on) { _on = on; }
        public void OnNext(T value) => _on(value);
        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }

    protected string Persistent(string path) => Path.Combine(Application.persistentDataPath, path);

    /// <summary>A table of the server stand-in's working data.</summary>
    protected JsonArray Table(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(Dir, "server", "data.json")))[name].AsArray();

    protected string Run(params string[] lines) => string.Concat(lines.Select(Host.Run));

    /// <summary>The app's static fields as they were before the first test (each test starts the app afresh).</summary>
    static void RestoreStatics()
    {
        var fields = typeof(GameMain).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(f => !f.IsLiteral && !f.IsInitOnly).ToList();
        if (_statics == null) { _statics = fields.ToDictionary(f => f, f => Copy(f.GetValue(null))); return; }
        foreach (var f in fields) f.SetValue(null, _statics.TryGetValue(f, out var v) ? Copy(v) : null);
    }
    static object Copy(object v)
    {
        // collections get a fresh copy so that one test's items do not reach the next
        if (!(v is ICollection) || v is Array || v.GetType().GetConstructor(Type.EmptyTypes) == null) return v;
        var n = Activator.CreateInstance(v.GetType());
        if (v is IDictionary d) foreach (DictionaryEntry e in d) ((IDictionary)n)[e.Key] = e.Value;
        else if (v is IList l) foreach (var x in l) ((IList)n).Add(x);
        return n;
    }

    public void Dispose()
    {
        Engine.Reset();
        _watch?.Dispose();
        Server.StopAsync().Wait();
        ((IDisposable)Server).Dispose();
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
