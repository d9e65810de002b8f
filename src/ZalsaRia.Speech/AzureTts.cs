using System.Net;
using System.Security;
using System.Text;

namespace ZalsaRia.Speech;

/// <summary>
/// Azure Cognitive Services text-to-speech over REST.
/// </summary>
/// <remarks>
/// The SDK drags in native binaries per platform; one SSML POST does not.
/// </remarks>
public sealed class AzureTts : IDisposable
{
    private readonly HttpClient _http;
    private readonly string _region;
    private readonly string _key;

    /// <summary>Mono 16 kHz MP3.</summary>
    public const string OutputFormat = "audio-16khz-32kbitrate-mono-mp3";

    public AzureTts(HttpClient http, string region, string key)
    {
        _http = http;
        _region = region;
        _key = key;
    }

    /// <summary>
    /// Voice and text are escaped, but lang goes into the attribute as given, so it must be a plain
    /// language tag.
    /// </summary>
    public static string Ssml(string voice, string lang, string text) =>
        $"<speak version='1.0' xml:lang='{lang}'>" +
        $"<voice name='{SecurityElement.Escape(voice)}'>{SecurityElement.Escape(text)}</voice></speak>";

    /// <remarks>
    /// Retries 429 and 5xx responses up to five times with exponential backoff.
    /// </remarks>
    public async Task<byte[]> SynthesizeAsync(string voice, string lang, string text, CancellationToken ct)
    {
        var url = new Uri($"https://{_region}.tts.speech.microsoft.com/cognitiveservices/v1");

        // At most six attempts are made. Attempts 1–5 may retry after 2, 4, 8, 16 and 32 seconds,
        // 62 s in all, and a sixth failure throws.
        for (var attempt = 1; ; attempt++)
        {
            // A request message cannot be sent twice, so each attempt builds its own.
            using var req = new HttpRequestMessage(HttpMethod.Post, url)
            {
                // StringContent appends charset=utf-8 to the media type; the header is sent without it.
                Content = new StringContent(Ssml(voice, lang, text), Encoding.UTF8, "application/ssml+xml")
            };
            req.Content.Headers.ContentType!.CharSet = null;
            req.Headers.Add("Ocp-Apim-Subscription-Key", _key);
            req.Headers.Add("X-Microsoft-OutputFormat", OutputFormat);
            req.Headers.UserAgent.ParseAdd("zalsaria-voice-pack");

            using var resp = await _http.SendAsync(req, ct).ConfigureAwait(false);
            if (resp.IsSuccessStatusCode)
            {
                var bytes = await resp.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
                // A 200 with no body would pass every later check untested.
                if (bytes.Length == 0) throw new InvalidDataException($"empty audio for \"{text}\"");
                return bytes;
            }

            // Other error statuses throw at once, with the status code on the exception.
            if ((resp.StatusCode == HttpStatusCode.TooManyRequests || (int)resp.StatusCode >= 500) && attempt < 6)
            {
                await Task.Delay(TimeSpan.FromSeconds(Math.Pow(2, attempt)), ct).ConfigureAwait(false);
                continue;
            }

            throw new HttpRequestException(
                $"Azure TTS {(int)resp.StatusCode} {resp.ReasonPhrase} for \"{text}\"",
                null,
                resp.StatusCode);
        }
    }

    /// <summary>
    /// This disposes the HttpClient passed in, so the instance owns it.
    /// </summary>
    public void Dispose() => _http.Dispose();
}
