using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using ZalsaRia.Speech;

namespace ZalsaRia.Desktop;

/// <summary>
/// La voz argentina generada en el servidor, para las frases que el paquete no trae
/// (por ejemplo, montos con centavos). Si el clip no llega antes de <c>notBefore</c>, se rinde
/// para que hable la voz siguiente: un aviso tarde es peor que uno con otra voz.
/// </summary>
public sealed class ServerClipVoice(
    HttpClient http,
    Func<Uri> server,
    Func<string?> token,
    Func<byte[], CancellationToken, Task> play,
    TimeSpan notBefore,
    Action<string>? log = null) : IVoice
{
    public const string Path = "voice/clip";

    public string Name => "voz argentina (servidor)";

    /// <summary>
    /// Any failure in the fetch is thrown before play is called, so a late or failed clip never
    /// plays.
    /// </summary>
    public async Task SpeakAsync(AnnouncementPhrase phrase, CancellationToken ct)
        => await play(await FetchAsync(phrase, ct).ConfigureAwait(false), ct).ConfigureAwait(false);

    /// <summary>El mp3 de la frase: GET voice/clip?key=…&amp;text=… con el token del dispositivo.</summary>
    public async Task<byte[]> FetchAsync(AnnouncementPhrase phrase, CancellationToken ct)
    {
        // Linked to ct so the caller can still cancel. The deadline covers sending and reading the
        // body, not just the headers.
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
        limit.CancelAfter(notBefore);
        var uri = new Uri(server(), $"{Path}?key={Uri.EscapeDataString(phrase.CacheKey)}&text={Uri.EscapeDataString(phrase.Text)}");
        using var request = new HttpRequestMessage(HttpMethod.Get, uri);
        // With no token the request goes out with no Authorization header.
        if (token() is { } t) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", t);
        try
        {
            using var response = await http.SendAsync(request, limit.Token).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var mp3 = await response.Content.ReadAsByteArrayAsync(limit.Token).ConfigureAwait(false);
            // An empty body counts as a failure too, so the next voice speaks instead of a silent
            // clip being played.
            return mp3.Length > 0 ? mp3 : throw new InvalidDataException("empty clip");
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            // No es una cancelación de quien pidió la frase: la cadena tiene que seguir.
            log?.Invoke($"server clip: none within {notBefore.TotalSeconds:0.#} s");
            // Only the deadline becomes a TimeoutException; the caller's own cancellation passes
            // through unchanged as OperationCanceledException.
            throw new TimeoutException("the server clip did not arrive in time");
        }
    }
}
