// Stand-in of Unity's networking (UnityWebRequest/WWW) over HttpClient, written from the app's calls:
// the one transfer that both use. The body is read in the background and handed over in order on
// the main thread (Engine.RunOnMainThread); Engine.PendingIO counts the transfers in flight.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class Transfer
    {
        // One client for every request; no proxy, so nothing but the URL's own host is reached.
        static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler { UseProxy = false });

        internal long status, length = -1, received;
        internal string reason, error;
        internal bool done;
        bool _aborted;
        readonly CancellationTokenSource _cts = new CancellationTokenSource();
        readonly Action<Transfer> _head, _end;
        readonly Action<byte[], int> _chunk;

        /// <summary>Starts at once; head, each chunk (at most chunkSize bytes) and end run on the main thread.</summary>
        internal Transfer(string url, string method, HttpContent body, int chunkSize, Action<Transfer> head, Action<byte[], int> chunk, Action<Transfer> end)
        {
            _head = head; _chunk = chunk; _end = end;
            Engine.PendingIO++;
            var ct = _cts.Token;
            Task.Run(() => Run(url, method, body, chunkSize > 0 ? chunkSize : 65536, ct));
        }

        internal void Abort() { if (!done) { _aborted = true; _cts.Cancel(); } }

        async Task Run(string url, string method, HttpContent body, int size, CancellationToken ct)
        {
            string err = null;
            try
            {
                if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    var path = url.Substring(7);
                    if (!File.Exists(path)) path = Uri.UnescapeDataString(path);
                    using var fs = File.OpenRead(path);
                    long len = fs.Length;
                    Post(() => Head(200, "OK", len));
                    await Pump(fs, size, ct);
                }
                else
                {
                    using var req = new HttpRequestMessage(new HttpMethod(method), url) { Content = body };
                    using var resp = await Client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct);
                    long code = (long)resp.StatusCode; string why = resp.ReasonPhrase ?? resp.StatusCode.ToString();
                    long len = resp.Content.Headers.ContentLength ?? -1;
                    Post(() => Head(code, why, len));
                    using var s = await resp.Content.ReadAsStreamAsync(ct);
                    await Pump(s, size, ct);
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { err = "Request aborted"; }
            catch (OperationCanceledException) { err = "Request timeout"; }
            catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.NameResolutionError) { err = "Cannot resolve destination host"; }
            catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.ConnectionError) { err = "Cannot connect to destination host"; }
            catch (IOException) { err = "Cannot connect to destination host"; }          // also a missing local file
            catch (UnauthorizedAccessException) { err = "Cannot connect to destination host"; }
            catch (Exception e) when (e is UriFormatException || e is InvalidOperationException || e is ArgumentException) { err = "Malformed URL"; }
            catch (Exception e) { err = e.Message; }
            Post(() => Finish(err));
        }

        async Task Pump(Stream s, int size, CancellationToken ct)
        {
            while (true)
            {
                var buf = new byte[size];
                int n = await s.ReadAsync(buf, 0, size, ct);
                if (n <= 0) return;
                Post(() => Chunk(buf, n));
            }
        }

        static void Post(Action a) => Engine.RunOnMainThread(a);
        void Head(long code, string why, long len)
        {
            if (_aborted) return;
            status = code; reason = why; length = len;
            _head?.Invoke(this);
        }
        void Chunk(byte[] buf, int n)
        {
            if (_aborted) return;
            received += n;
            _chunk?.Invoke(buf, n);
        }
        void Finish(string err)
        {
            if (done) return;
            done = true;
            error = _aborted ? "Request aborted" : err;
            if (Engine.PendingIO > 0) Engine.PendingIO--;   // Engine.Reset may have zeroed it meanwhile
            _end?.Invoke(this);
        }
    }
}
