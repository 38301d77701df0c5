using System;
using System.IO;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// 后台服务地址（单例）。ServiceRootURL 是后台根地址，不带结尾的 "/"，
/// 读取自随主程序发布的设置文件 UserActivation.json（程序集旁边）。
/// The backend root that every request is built on; tests may set it to their own server.
/// </summary>
public class UserActivation
{
    //单例模式
    private static UserActivation instance;

    private string _serviceRootURL;

    public static UserActivation GetInstance()
    {
        if (instance == null)
        {
            instance = new UserActivation();
        }
        return instance;
    }

    private UserActivation()
    {
        _serviceRootURL = ReadSetting();
    }

    /// <summary>后台根地址，例如 http://127.0.0.1:5080（去掉结尾的 "/"）。</summary>
    public string ServiceRootURL
    {
        get { return _serviceRootURL; }
        set { _serviceRootURL = (value ?? "").TrimEnd('/'); }
    }

    private static string ReadSetting()
    {
        string path = Path.Combine(AppContext.BaseDirectory, "UserActivation.json");
        if (!File.Exists(path))
        {
            Debug.LogError("UserActivation.json not found: " + path);
            return "";
        }
        using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
        {
            return doc.RootElement.GetProperty("ServiceRootURL").GetString().TrimEnd('/');
        }
    }
}
