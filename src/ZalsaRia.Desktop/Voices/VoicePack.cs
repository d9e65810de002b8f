using System.IO;
using System.IO.Compression;
using System.Text.Json;
using ZalsaRia.Speech;

namespace ZalsaRia.Desktop;

/// <summary>
/// Un paquete de voz descargado: un zip con index.json (<see cref="VoicePackIndex"/>) y un clip
/// mp3 por frase, buscado por <see cref="VoicePackPlan.ClipFile"/>.
/// </summary>
public sealed class VoicePack : IDisposable
{
    private readonly ZipArchive _zip;
    /// <summary>
    /// ZipArchive is not thread-safe, so every entry read and the dispose share this lock, and no
    /// read runs during disposal.
    /// </summary>
    private readonly object _lock = new();

    private VoicePack(ZipArchive zip, VoicePackIndex index)
    {
        _zip = zip;
        Index = index;
    }

    public VoicePackIndex Index { get; }
    public int Count => Index.Clips.Count;

    /// <summary>Abre el paquete; uno sin index.json legible no se abre.</summary>
    public static VoicePack Open(string path)
    {
        // If index.json is missing or unreadable, the zip is disposed here, because the caller
        // never gets an instance to dispose.
        var zip = ZipFile.OpenRead(path);
        try
        {
            using var index = (zip.GetEntry("index.json") ?? throw new InvalidDataException("voice pack without index.json")).Open();
            return new VoicePack(zip, JsonSerializer.Deserialize<VoicePackIndex>(index, JsonSerializerOptions.Web)
                                      ?? throw new InvalidDataException("empty index.json"));
        }
        catch
        {
            zip.Dispose();
            throw;
        }
    }

    /// <summary>El clip de la frase, o null si el paquete no lo trae.</summary>
    public byte[]? Clip(AnnouncementPhrase phrase)
    {
        // The index maps the device clip name to a file inside the zip. A name listed in the index
        // but absent from the zip also gives null.
        if (!Index.Clips.TryGetValue(VoicePackPlan.ClipFile(phrase), out var file)) return null;
        lock (_lock)
        {
            if (_zip.GetEntry(file) is not { } entry) return null;
            using var stream = entry.Open();
            using var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            return bytes.ToArray();
        }
    }

    public void Dispose()
    {
        lock (_lock) _zip.Dispose();
    }
}

/// <summary>
/// La voz del paquete: toca el clip grabado de la frase. Sin paquete o sin clip, falla,
/// y responde la voz siguiente de la cadena.
/// </summary>
public sealed class VoicePackVoice(Func<VoicePack?> pack, Func<byte[], CancellationToken, Task> play) : IVoice
{
    /// <summary>
    /// The pack is read on every call, so the name follows a pack that is swapped in later.
    /// </summary>
    public string Name => pack() is { } p ? VoiceNames.Display(p.Index.Voice) : "paquete de voz";

    public async Task SpeakAsync(AnnouncementPhrase phrase, CancellationToken ct)
    {
        // Both cases throw, rather than returning silently, so that another voice can answer.
        var clip = (pack() ?? throw new KeyNotFoundException("no voice pack yet")).Clip(phrase)
                   ?? throw new KeyNotFoundException("the voice pack has no clip for this phrase");
        await play(clip, ct).ConfigureAwait(false);
    }
}
