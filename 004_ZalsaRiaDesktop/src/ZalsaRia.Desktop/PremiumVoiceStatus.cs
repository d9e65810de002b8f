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
