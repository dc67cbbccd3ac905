// Stand-in for Unity's UnityWebRequest: asset bundle downloads over HTTP (System.Net.Http) while the frames run.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        Task<(Result result, string error, byte[] body)> download;
        bool finished;
        Result outcome;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; }
        public string method { get; }
        public DownloadHandler downloadHandler { get; set; }
        public string error { get; private set; }
        public Result result => isDone ? outcome : Result.InProgress;

        /// <summary>True once the download has ended; the outcome is taken in on the calling (main) thread.</summary>
        public bool isDone
        {
            get
            {
                // The outcome and error are filled in only when isDone or result is read, whereas
                // Unity sets them itself when the request ends.
                if (finished || download == null || !download.IsCompleted) return finished;
                finished = true;
                var ended = download.Result;
                (outcome, error) = (ended.result, ended.error);
                if (outcome == Result.Success && downloadHandler != null && !downloadHandler.Receive(ended.body))
                    (outcome, error) = (Result.DataProcessingError, $"Failed to decompress data for the AssetBundle '{url}'.");
                return true;
            }
        }

        /// <summary>Releases the download handler and what it holds.</summary>
        public void Dispose() => downloadHandler = null;

        /// <summary>Starts the download; the operation is done when it ends.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (download != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
            download = Download();
            return new UnityWebRequestAsyncOperation(this);
        }

        async Task<(Result, string, byte[])> Download()
        {
            try
            {
                using (var response = await client.SendAsync(new HttpRequestMessage(new HttpMethod(method), url)))
                {
                    var body = await response.Content.ReadAsByteArrayAsync();
                    var code = (long)response.StatusCode;
                    return response.IsSuccessStatusCode ? (Result.Success, null, body)
                        : (Result.ProtocolError, $"HTTP/{response.Version} {code} {response.ReasonPhrase}", body);
                }
            }
            catch (HttpRequestException e) when (e.HttpRequestError == HttpRequestError.NameResolutionError)
            {
                return (Result.ConnectionError, "Cannot resolve destination host", null);
            }
            catch (Exception)
            {
                return (Result.ConnectionError, "Cannot connect to destination host", null);
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        public UnityWebRequest webRequest { get; }
        public override bool isDone => webRequest.isDone;
    }

    public class DownloadHandler
    {
        /// <summary>Takes the body of a successful download; false if it can't be processed.</summary>
        internal virtual bool Receive(byte[] body) => true;
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string url;
        AssetBundle bundle;

        /// <summary>
        /// The crc argument is ignored, so no checksum is ever compared, whereas Unity checks a
        /// nonzero crc against the bundle and refuses it on a mismatch.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc) { this.url = url; }

        internal override bool Receive(byte[] body)
        {
            using (var text = new StreamReader(new MemoryStream(body)))
                bundle = AssetBundle.Load(text.ReadToEnd(), Path.GetFileName(new Uri(url).AbsolutePath));
            return bundle != null;
        }

        /// <summary>The bundle loaded from the downloaded body; null if it didn't parse.</summary>
        public static AssetBundle GetContent(UnityWebRequest request) => (request.downloadHandler as DownloadHandlerAssetBundle)?.bundle;
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAssetBundle(uri, 0) };
    }
}
