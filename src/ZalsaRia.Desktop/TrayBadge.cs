namespace ZalsaRia.Desktop;

/// <summary>
/// Estados del icono de la bandeja.
/// </summary>
public enum TrayBadge
{
    /// <summary>Correcto.</summary>
    Ok,
    /// <summary>Conectando.</summary>
    Busy,
    /// <summary>Error o sin conexión.</summary>
    Error,
    /// <summary>Requiere atención.</summary>
    Attention,
    /// <summary>Silenciada.</summary>
    Muted,
}
