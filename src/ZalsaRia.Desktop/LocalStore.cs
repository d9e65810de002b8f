using System.IO;
using System.Text.Json;
using ZalsaRia.ClientCore;

namespace ZalsaRia.Desktop;

/// <summary>
/// Lo que la app guarda en la PC, bajo los datos locales del usuario: los ajustes, el cursor
/// de avisos que consume el cliente, el token del dispositivo y el registro técnico.
/// Cada archivo se escribe entero o nada; uno ilegible es un comienzo de cero.
/// </summary>
public sealed class LocalStore : IClientStateStore
{
    /// <summary>
    /// Indented so the files can be read by hand. Web defaults write camelCase names and read them
    /// case-insensitively.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private static readonly object LogLock = new();
    private readonly string _dir;
    private Cursor _cursor;

    /// <summary>
    /// A null dir means the per-user folder. Log and LogPath always use Dir, whatever is passed
    /// here. Both files are read once, and a missing or unreadable file starts from defaults.
    /// </summary>
    public LocalStore(string? dir = null)
    {
        _dir = dir ?? Dir;
        State = Read<LocalSettings>("settings.json") ?? new LocalSettings();
        _cursor = Read<Cursor>("cursor.json") ?? new Cursor(null, null);
    }

    public static string Dir { get; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalsaRia");
    public static string LogPath => Path.Combine(Dir, "zalsaria.log");
    public static string VoicesDir => Path.Combine(Dir, "voices");

    public LocalSettings State { get; }

    public long? LastSequence
    {
        get => _cursor.LastSequence;
        // Every change is written to disk at once, rewriting the whole cursor file, so the
        // position survives a crash right after it is set.
        set { _cursor = _cursor with { LastSequence = value }; Flush(); }
    }

    public string? LedgerEpoch
    {
        get => _cursor.LedgerEpoch;
        set { _cursor = _cursor with { LedgerEpoch = value }; Flush(); }
    }

    public void Flush() => Write("cursor.json", JsonSerializer.Serialize(_cursor, Json));

    public void Save() => Write("settings.json", JsonSerializer.Serialize(State, Json));

    public string? ReadToken()
    {
        // Whitespace around the token is trimmed. An empty or blank file counts as no token, the
        // same as a missing one.
        try { return File.ReadAllText(Path.Combine(_dir, "device.token")).Trim() is { Length: > 0 } token ? token : null; }
        catch (IOException) { return null; }
        catch (UnauthorizedAccessException) { return null; }
    }

    public void WriteToken(string token) => Write("device.token", token);

    public void DeleteToken() => File.Delete(Path.Combine(_dir, "device.token"));

    /// <summary>Una línea con fecha en el registro técnico; si no se puede escribir, se pierde.</summary>
    public static void Log(string text)
    {
        try
        {
            // The lock keeps lines written by different threads of this process from interleaving.
            // The folder is created on each call because logging can come before any other write.
            lock (LogLock)
            {
                Directory.CreateDirectory(Dir);
                File.AppendAllText(LogPath, $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff} {text}{Environment.NewLine}");
            }
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    private T? Read<T>(string name) where T : class
    {
        // A missing file, a locked file and bad JSON all read as null, so the caller substitutes
        // defaults.
        try { return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(_dir, name)), Json); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException) { return null; }
    }

    private void Write(string name, string text)
    {
        Directory.CreateDirectory(_dir);
        var path = Path.Combine(_dir, name);
        // The text goes to a .tmp file beside the target, which is then moved over it. A crash
        // mid-write then leaves the previous file whole instead of a truncated one. Unlike Read,
        // failures here throw.
        File.WriteAllText(path + ".tmp", text);
        File.Move(path + ".tmp", path, overwrite: true);
    }

    private sealed record Cursor(long? LastSequence, string? LedgerEpoch);
}

/// <summary>Los ajustes que la ventana y la bandeja leen y cambian.</summary>
public sealed class LocalSettings
{
    /// <summary>Código del idioma ("es", "zh", "ko"); sin valor, español.</summary>
    public string? Language { get; set; }
    public string? VoiceName { get; set; }
    public int Volume { get; set; } = 100;
    public double SpeakingRate { get; set; } = SpeakingRates.Normal;
    public bool Muted { get; set; }
    /// <summary>
    /// This only decides whether premium is selected. The window offers premium only when the
    /// language has it and the voice is ready or downloading.
    /// </summary>
    public bool UsePremiumVoice { get; set; } = true;
    public bool FirstRunCompleted { get; set; }
    public bool CloseHintShown { get; set; }
    public bool ClosingEnabled { get; set; }
    /// <summary>"HH:mm"; sin valor, la hora por defecto.</summary>
    public string? ClosingTime { get; set; }
    /// <summary>"yyyy-MM-dd" del último cierre avisado.</summary>
    public string? LastClosingDay { get; set; }
    public ConnectionNoticePreferences? ConnectionNotices { get; set; }
    public NoticePreferences? Notices { get; set; }
    /// <summary>El interruptor único de avisos en pantalla de versiones anteriores.</summary>
    public bool PaymentToastEnabled { get; set; }
}
