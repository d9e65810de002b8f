using System.Security.Cryptography;
using System.Text;

namespace ZalsaRia.Speech;

/// <summary>
/// Premium voice for the connection notices: the clips are fetched once,
/// kept on disk under a name derived from the phrase, and played through
/// the supplied player.
/// </summary>
public sealed class ConnectionClipStore : IVoice
{
    private readonly string _dir;
    private readonly Func<AnnouncementPhrase, CancellationToken, Task<byte[]>> _fetch;
    private readonly Func<byte[], CancellationToken, Task> _play;
    private readonly Action<string>? _log;

    public ConnectionClipStore(string dir,
        Func<AnnouncementPhrase, CancellationToken, Task<byte[]>> fetch,
        Func<byte[], CancellationToken, Task> play, Action<string>? log = null)
    {
        _dir = dir;
        _fetch = fetch;
        _play = play;
        _log = log;
    }

    public string Name => "Fina (conexión)";

    /// <summary>The on-disk clip — public so tests can see what would play.</summary>
    public string FileFor(AnnouncementPhrase phrase)
    {
        // The phrase text is part of the hash, so rewording a phrase points at a new file and the
        // old clip is never played for it. Only the first 16 hex characters are kept.
        var hash = Convert.ToHexStringLower(SHA256.HashData(
            Encoding.UTF8.GetBytes(phrase.CacheKey + "|" + phrase.Text)))[..16];
        return Path.Combine(_dir, "conexion-" + hash + ".mp3");
    }

    public bool Has(AnnouncementPhrase phrase) => File.Exists(FileFor(phrase));

    /// <summary>Fetch whichever clips are missing; failures are logged and skipped.</summary>
    public async Task PrefetchAsync(AnnouncementLanguage language, CancellationToken ct = default)
    {
        foreach (var kind in Enum.GetValues<ConnectionNoticeKind>())
        {
            var phrase = ConnectionPhrase.Create(kind, language);
            var path = FileFor(phrase);
            // A clip already on disk is never fetched again, even if it is outdated.
            if (File.Exists(path)) continue;
            // A cancellation requested through ct stops the whole loop. Any other failure is
            // logged, and the next kind is still tried.
            try
            {
                var mp3 = await _fetch(phrase, ct).ConfigureAwait(false);
                // Nothing is written, so the next prefetch asks for this clip again.
                if (mp3.Length == 0) continue;       // nothing to keep
                Directory.CreateDirectory(_dir);
                // The temporary file sits beside the target, so the move stays within one
                // directory.
                var tmp = path + ".tmp";
                await File.WriteAllBytesAsync(tmp, mp3, ct).ConfigureAwait(false);
                File.Move(tmp, path, overwrite: true);  // whole file or nothing — a torn clip plays garbage
                _log?.Invoke($"connection clip {kind} ({AnnouncementLanguages.Code(language)}) saved");
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
            {
                _log?.Invoke($"connection clip {kind}: not available ({ex.GetType().Name})");
            }
        }
    }

    /// <summary>Play the downloaded clip; throws if it isn't there (the Fallback answers).</summary>
    public async Task SpeakAsync(AnnouncementPhrase phrase, CancellationToken ct)
    {
        // Both throws are KeyNotFoundException so that FallbackVoice hands the phrase to the local
        // voice instead.
        if (!ConnectionPhrase.IsConnectionKey(phrase.CacheKey))
            throw new KeyNotFoundException("not a connection phrase");
        var path = FileFor(phrase);
        if (!File.Exists(path)) throw new KeyNotFoundException("connection clip not downloaded yet");
        await _play(await File.ReadAllBytesAsync(path, ct).ConfigureAwait(false), ct)
            .ConfigureAwait(false);
    }
}
