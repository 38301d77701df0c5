// Stand-in of Unity's networking (UnityWebRequest/WWW) over HttpClient, written from the app's calls:
// WWW(url) (http or file://), waited on by a coroutine, and WWWForm for UnityWebRequest.Post.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Transfer _transfer;
        readonly MemoryStream _ms = new MemoryStream();
        byte[] _bytes;
        string _error;
        bool _done;
        AssetBundle _bundle;
        bool _bundleRead;

        public WWW(string url)
        {
            _transfer = new Transfer(url, "GET", null, 65536, null, (buf, n) => _ms.Write(buf, 0, n), t =>
            {
                _bytes = _ms.ToArray();
                _error = t.error ?? (t.status >= 400 ? t.status + " " + t.reason : null);
                _done = true;
            });
        }

        public override bool keepWaiting => !_done;
        public bool isDone => _done;
        /// <summary>Null on success; the transfer's failure, or "404 Not Found" and the like for an HTTP error status.</summary>
        public string error => _error;
        public byte[] bytes => _bytes ?? Array.Empty<byte>();
        /// <summary>A new texture at each read, decoded from the bytes.</summary>
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        public void LoadImageIntoTexture(Texture2D tex) => tex.LoadImage(bytes);
        /// <summary>Loaded from the bytes at the first read, the same bundle afterwards.</summary>
        public AssetBundle assetBundle { get { if (!_bundleRead) { _bundleRead = true; _bundle = AssetBundle.LoadFromMemory(bytes); } return _bundle; } }
        public void Dispose() => _transfer.Abort();
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        readonly List<(string name, byte[] data, string file, string mime)> _files = new List<(string, byte[], string, string)>();

        public void AddField(string fieldName, string value) => _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) => _files.Add((fieldName, contents, fileName, mimeType));

        /// <summary>multipart/form-data when binary data was added, else application/x-www-form-urlencoded.</summary>
        internal HttpContent ToContent()
        {
            if (_files.Count == 0) return new FormUrlEncodedContent(_fields);
            var m = new MultipartFormDataContent();
            foreach (var f in _fields) m.Add(Part(new StringContent(f.Value), f.Key, null));
            foreach (var f in _files)
            {
                var c = new ByteArrayContent(f.data ?? Array.Empty<byte>());
                c.Headers.ContentType = new MediaTypeHeaderValue(f.mime ?? "application/octet-stream");
                m.Add(Part(c, f.name, f.file ?? "file.dat"));
            }
            return m;
        }
        static HttpContent Part(HttpContent c, string name, string file)
        {
            c.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"" + name + "\"", FileName = file == null ? null : "\"" + file + "\"" };
            return c;
        }
    }
}
