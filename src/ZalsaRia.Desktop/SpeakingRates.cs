namespace ZalsaRia.Desktop;

/// <summary>
/// Escala de velocidad del TTS del desktop (0.85 / 1.0 / 1.2).
/// </summary>
public static class SpeakingRates
{
    /// <summary>
    /// ToSapi splits at 0.95 and 1.05, so any new rate between them maps to SAPI 0.
    /// </summary>
    public const double Slow = 0.85;
    public const double Normal = 1.0;
    public const double Fast = 1.2;

    /// <summary>
    /// Convierte la velocidad al rate de SAPI (-2, 0 o +2).
    /// </summary>
    public static int ToSapi(double rate) => rate switch
    {
        < 0.95 => -2,   // 0.85
        > 1.05 => +2,   // 1.20
        _ => 0,         // 1.00
    };
}
