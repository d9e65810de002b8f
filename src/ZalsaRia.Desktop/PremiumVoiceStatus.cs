namespace ZalsaRia.Desktop;

// Sonora Premium en la app: seleccionar, descargar y aplicar.

public enum PremiumVoiceState
{
    /// <summary>Sin descargar.</summary>
    Unavailable,
    Downloading,
    /// <summary>En disco y verificada.</summary>
    Ready,
}

/// <summary>Estado de la voz argentina: si está lista, cuál es y cuánto se descargó.</summary>
public sealed record PremiumVoiceStatus(PremiumVoiceState State, string? Voice, int Percent);
