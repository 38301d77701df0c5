/// <summary>
/// 当前程序版本号：登录时作为 version 参数发给后台，个人主页显示为 "版本{0}"。
/// </summary>
public static class CurrentBundleVersion
{
    public static readonly string version = "1.0.0";
}
