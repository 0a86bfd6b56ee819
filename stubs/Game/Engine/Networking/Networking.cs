// Stand-in for Unity's web requests: real HTTP, local files, and MP3s decoded with NLayer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using NLayer;

namespace UnityEngine.Networking;

public class UnityWebRequest : IDisposable
{
    /// <summary>
    /// Unity also has DataProcessingError; this stub never reports a failed decode in result, as
    /// decoding waits until audioClip is read.
    /// </summary>
    public enum Result { InProgress, Success, ConnectionError, ProtocolError }

    private static readonly HttpClient _http = new();
    private readonly string _url;
    private readonly string _method;
    private readonly Dictionary<string, string> _headers = new();

    public UnityWebRequest(string url, string method) => (_url, _method) = (url, method);

    public UploadHandlerRaw uploadHandler { get; set; }
    public DownloadHandler downloadHandler { get; set; }
    public Result result { get; private set; }
    public string error { get; private set; }

    /// <summary>
    /// As in the engine, the text is sent URL-encoded.
    /// </summary>
    public static UnityWebRequest Post(string uri, string postData) =>
        new(uri, "POST") { uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData))) };

    public void SetRequestHeader(string name, string value) => _headers[name] = value;

    /// <summary>
    /// The operation is done when the answer is in. A URL that is no http(s) address is read as a
    /// local file.
    /// </summary>
    public AsyncOperation SendWebRequest() => new(Task.Run(Send));

    private async Task Send()
    {
        try
        {
            byte[] body;
            if (_url.StartsWith("http://") || _url.StartsWith("https://"))
            {
                using var request = new HttpRequestMessage(new HttpMethod(_method), _url);
                if (uploadHandler != null)
                    request.Content = new ByteArrayContent(uploadHandler.data);
                foreach (var header in _headers)
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        request.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using var response = await _http.SendAsync(request);
                body = await response.Content.ReadAsByteArrayAsync();
                if (!response.IsSuccessStatusCode)
                {
                    (result, error) = (Result.ProtocolError, $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}");
                    return;
                }
            }
            else
                body = File.ReadAllBytes(_url);
            // Post gives no download handler here, so a posted request's answer is dropped,
            // whereas Unity's Post attaches a DownloadHandlerBuffer.
            downloadHandler?.Receive(body);
            result = Result.Success;
        }
        catch (Exception e)
        {
            (result, error) = (Result.ConnectionError, e.Message);
        }
    }

    /// <summary>
    /// Does nothing in this stub, unlike Unity, which frees the request's native memory and
    /// handlers.
    /// </summary>
    public void Dispose() { }
}

public class UploadHandlerRaw
{
    public UploadHandlerRaw(byte[] data) => this.data = data;
    public byte[] data { get; }
}

public class DownloadHandler
{
    public byte[] data { get; private set; }
    internal void Receive(byte[] bytes) => data = bytes;
}

public class DownloadHandlerAudioClip : DownloadHandler
{
    public DownloadHandlerAudioClip(string url, AudioType audioType) { }

    /// <summary>
    /// Decoded from the MP3 data; null for data that is no MP3.
    /// </summary>
    public AudioClip audioClip
    {
        get
        {
            try
            {
                using var mpeg = new MpegFile(new MemoryStream(data));
                var buffer = new float[8192];
                long samples = 0;
                for (int read; (read = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0;)
                    samples += read;
                return samples == 0 ? null : new AudioClip { length = (float)samples / mpeg.Channels / mpeg.SampleRate };
            }
            catch (Exception e)
            {
                Debug.LogError("Cannot decode the audio: " + e.Message);
                return null;
            }
        }
    }

    public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
}

public static class UnityWebRequestMultimedia
{
    public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
        new(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
}
