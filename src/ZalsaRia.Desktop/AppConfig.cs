using System.IO;
using System.Text.Json;
using ZalsaRia.ClientCore;

namespace ZalsaRia.Desktop;

/// <summary>
/// La configuración que viaja al lado del programa (appsettings.json): a qué servidor se
/// conecta, de dónde baja actualizaciones y voces, y cómo avisa. Sin archivo, los valores por defecto.
/// </summary>
public sealed record AppConfig
{
    public string ServerUrl { get; init; } = "http://127.0.0.1:5080";
    /// <summary>Sitio de las actualizaciones y de los paquetes de voz; vacío, ninguno.</summary>
    public string UpdateUrl { get; init; } = "";
    public bool SpeakCents { get; init; } = true;
    /// <summary>Si se usa la voz argentina (paquete, clips del servidor).</summary>
    public bool PremiumVoice { get; init; }
    public int FreshnessWindowSeconds { get; init; } = 120;
    /// <summary>Token de desarrollo: evita el emparejamiento cuando todavía no hay uno guardado.</summary>
    public string? DevDeviceToken { get; init; }
    public ConnectionNoticeOptions ConnectionNotices { get; init; } = new();

    /// <summary>
    /// A missing, locked or malformed file falls back to all defaults instead of stopping startup,
    /// and so does a file holding only JSON null. Any other exception still reaches the caller.
    /// </summary>
    public static AppConfig Load(string? path = null)
    {
        try
        {
            var text = File.ReadAllText(path ?? Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
            // Web defaults make property names camelCase and case-insensitive. Properties absent
            // from the file keep the initializer values above, so a partial file is valid.
            return JsonSerializer.Deserialize<AppConfig>(text, new JsonSerializerOptions(JsonSerializerDefaults.Web)
            {
                ReadCommentHandling = JsonCommentHandling.Skip,
            }) ?? new AppConfig();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            LocalStore.Log($"config: {ex.GetType().Name}; using the defaults");
            return new AppConfig();
        }
    }
}
