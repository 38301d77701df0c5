// Stand-in of Unity's networking (UnityWebRequest/WWW) over HttpClient, written from the app's calls:
// UnityWebRequest (Get, Post with a WWWForm, new with a download handler, Send/SendWebRequest) and
// the download handlers (the buffer one and DownloadHandlerScript, base of the app's ToFileDownloadHandler).
using System;
using System.IO;
using System.Net;
using System.Net.Http;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        readonly string _url;
        string _method = "GET";
        HttpContent _body;
        Transfer _transfer;
        bool _done;

        public UnityWebRequest(string url) { _url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };
        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new UnityWebRequest(uri) { _method = "POST", _body = formData.ToContent(), downloadHandler = new DownloadHandlerBuffer() };
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        public DownloadHandler downloadHandler { get; set; }
        /// <summary>Null on success and on an HTTP error status; set when the transfer itself failed.</summary>
        public string error { get; private set; }
        public bool isNetworkError => error != null;
        /// <summary>True once an answer with a status of 400 or more came in.</summary>
        public bool isHttpError => responseCode >= 400;
        public long responseCode => _transfer?.status ?? 0;
        /// <summary>True once the whole body was handed to the download handler and it was told the content is complete.</summary>
        public bool isDone => _done;
        public float downloadProgress => _done ? 1f : _transfer == null ? 0f : downloadHandler != null ? downloadHandler.Progress() : (_transfer.length > 0 ? (float)_transfer.received / _transfer.length : 0f);

        public AsyncOperation Send() => SendWebRequest();
        public AsyncOperation SendWebRequest()
        {
            if (_transfer == null)
            {
                var h = downloadHandler;
                _transfer = new Transfer(_url, _method, _body, h?.ChunkSize ?? 65536,
                    t => h?.Head(t.length),
                    (buf, n) => { if (h != null && !h.Receive(buf, n)) _transfer.Abort(); },
                    t => { try { h?.Complete(); } finally { error = t.error; _done = true; } });
            }
            return new AsyncOperation { _isDone = () => _done, _progress = () => downloadProgress };
        }

        public void Dispose()
        {
            _transfer?.Abort();
            downloadHandler?.Dispose();
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        internal byte[] _buffer;
        internal long _length = -1, _received;

        public byte[] data => GetData();

        protected virtual byte[] GetData() => null;
        protected virtual bool ReceiveData(byte[] data, int dataLength) => true;
        protected virtual void ReceiveContentLengthHeader(ulong contentLength) { }
        protected virtual void CompleteContent() { }
        /// <summary>Read by UnityWebRequest.downloadProgress; by default the share of the announced length received so far.</summary>
        protected virtual float GetProgress() => _length > 0 ? Math.Min(1f, (float)_received / _length) : 0f;
        public virtual void Dispose() { }

        internal int ChunkSize => _buffer != null && _buffer.Length > 0 ? _buffer.Length : 65536;
        internal float Progress() => GetProgress();
        internal void Head(long length) { _length = length; if (length >= 0) ReceiveContentLengthHeader((ulong)length); }
        internal bool Receive(byte[] chunk, int n)
        {
            _received += n;
            if (_buffer == null || _buffer.Length < n) return ReceiveData(chunk, n);
            Buffer.BlockCopy(chunk, 0, _buffer, 0, n);
            return ReceiveData(_buffer, n);
        }
        internal void Complete() => CompleteContent();
    }

    /// <summary>Keeps the whole body in memory (the handler of Get and Post).</summary>
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream _ms = new MemoryStream();
        protected override bool ReceiveData(byte[] data, int dataLength) { _ms.Write(data, 0, dataLength); return true; }
        protected override byte[] GetData() => _ms.ToArray();
    }

    /// <summary>Hands each received chunk, copied into the preallocated buffer, to ReceiveData; then CompleteContent.</summary>
    public class DownloadHandlerScript : DownloadHandler
    {
        public DownloadHandlerScript() { }
        public DownloadHandlerScript(byte[] preallocatedBuffer) { _buffer = preallocatedBuffer; }
    }
}
