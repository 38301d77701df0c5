// Stand-in of the ShareSDK (MobTech) Unity plug-in (namespace cn.sharesdk.unity3d), written from the
// app's calls (PosterControl); not a copy of the plug-in. A plain stand-in of a share service: every
// share is recorded in ShareSDK.Shared and the shareHandler is answered with ResponseState.Success at once.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace cn.sharesdk.unity3d
{
    public enum PlatformType { WeChat = 22, WeChatMoments = 23 }

    public enum ResponseState { Success = 1, Fail = 2, Cancel = 3 }

    /// <summary>What is shared: the values given to the Set* methods, by the method's name without "Set".</summary>
    public class ShareContent
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        /// <summary>Content given for one platform (SetShareContentCustomize).</summary>
        public readonly Dictionary<PlatformType, ShareContent> Customized = new Dictionary<PlatformType, ShareContent>();

        public object Get(string key) => Values.TryGetValue(key, out var v) ? v : null;

        public void SetTitle(string title) => Values["Title"] = title;
        public void SetText(string text) => Values["Text"] = text;
        public void SetUrl(string url) => Values["Url"] = url;
        public void SetTitleUrl(string url) => Values["TitleUrl"] = url;
        public void SetImageUrl(string url) => Values["ImageUrl"] = url;
        public void SetImagePath(string path) => Values["ImagePath"] = path;
        public void SetSite(string site) => Values["Site"] = site;
        public void SetSiteUrl(string url) => Values["SiteUrl"] = url;
        public void SetComment(string comment) => Values["Comment"] = comment;
        public void SetShareType(int type) => Values["ShareType"] = type;
        public void SetEnableClientShare(bool enable) => Values["EnableClientShare"] = enable;
        public void SetMiniProgramPath(string path) => Values["MiniProgramPath"] = path;
        public void SetMiniProgramUserName(string userName) => Values["MiniProgramUserName"] = userName;
        public void SetMiniProgramType(int type) => Values["MiniProgramType"] = type;
        public void SetShareContentCustomize(PlatformType platform, ShareContent content) => Customized[platform] = content;
    }

    /// <summary>One recorded share: the platform it went to (for a platform list, the first one offered) and its content.</summary>
    public class ShareRecord
    {
        public int reqID;
        public PlatformType platform;
        public PlatformType[] offered;
        public ShareContent content;
    }

    public class ShareSDK : MonoBehaviour
    {
        public delegate void EventHandler(int reqID, ResponseState state, PlatformType type, Hashtable data);

        /// <summary>Every share made, oldest first.</summary>
        public static readonly List<ShareRecord> Shared = new List<ShareRecord>();
        static int _reqID;

        public EventHandler shareHandler;

        public int ShareContent(PlatformType platform, ShareContent content)
            => Record(platform, new[] { platform }, content);

        /// <summary>The user picks the first platform offered.</summary>
        public int ShowPlatformList(PlatformType[] platforms, ShareContent content, int x, int y)
            => Record(platforms != null && platforms.Length > 0 ? platforms[0] : PlatformType.WeChat, platforms, content);

        int Record(PlatformType platform, PlatformType[] offered, ShareContent content)
        {
            int id = ++_reqID;
            Shared.Add(new ShareRecord { reqID = id, platform = platform, offered = offered, content = content });
            shareHandler?.Invoke(id, ResponseState.Success, platform, new Hashtable());
            return id;
        }
    }

    /// <summary>MobSDK's component: only remembers the privacy-policy answer.</summary>
    public class MobSDK : MonoBehaviour
    {
        public static bool PolicyGranted;
        public void submitPolicyGrantResult(bool granted) => PolicyGranted = granted;
    }
}
