// Stand-in for the Unity engine (a host these machines lack): UnityWebRequest. Requests really go
// out: http(s) through HttpClient (to WEB_REQUEST_HOST's scheme, host and port when it is set),
// a path or file:// URI from disk; MPEG audio is decoded with NLayer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Sends a GET through HttpClient or reads a file on a task; the operation returned by
    /// SendWebRequest reports isDone when that task ends, and by then result and error are set.
    /// </summary>
    public class UnityWebRequest
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient();

        public string url { get; private set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; private set; }

        internal UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, new DownloadHandler());

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation { task = Send() };

        async Task Send()
        {
            try
            {
                if (url.StartsWith("http://") || url.StartsWith("https://"))
                {
                    string host = Environment.GetEnvironmentVariable("WEB_REQUEST_HOST");
                    var uri = new UriBuilder(url);
                    if (!string.IsNullOrEmpty(host))
                    {
                        var to = new Uri(host);
                        uri.Scheme = to.Scheme;
                        uri.Host = to.Host;
                        uri.Port = to.Port;
                    }
                    using HttpResponseMessage response = await client.GetAsync(uri.Uri);
                    downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        Fail(Result.ProtocolError, $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}");
                        return;
                    }
                }
                else
                {
                    downloadHandler.data = await File.ReadAllBytesAsync(url.StartsWith("file://") ? url.Substring("file://".Length) : url);
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is IOException || e is UnauthorizedAccessException)
            {
                Fail(Result.ConnectionError, "Cannot connect to destination host: " + e.Message);
                return;
            }
            if (!downloadHandler.Process())
            {
                Fail(Result.DataProcessingError, "Data Processing Error, see Download Handler error");
                return;
            }
            result = Result.Success;
        }

        void Fail(Result result, string error)
        {
            this.error = error;
            this.result = result;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);

        internal virtual bool Process() => true;
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// audioType is ignored, and the data is always decoded as MPEG, while Unity picks the
        /// decoder by it.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, new DownloadHandlerAudioClip());
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        AudioClip clip;

        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).clip;

        /// <summary> Decodes the MPEG audio; false when it doesn't decode. </summary>
        internal override bool Process()
        {
            try
            {
                using var mpeg = new NLayer.MpegFile(new MemoryStream(data));
                var samples = new List<float>();
                float[] buffer = new float[4096];
                for (int read; (read = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0;) samples.AddRange(new ArraySegment<float>(buffer, 0, read));
                if (samples.Count == 0) return false;
                clip = new AudioClip { data = samples.ToArray(), channels = mpeg.Channels, frequency = mpeg.SampleRate };
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
