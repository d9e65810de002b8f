namespace ZalsaRia.Desktop;

/// <summary>
/// El tipo de acción de un aviso.
/// </summary>
public enum BannerAction
{
    /// <summary>
    /// As the first member, None is the default value of BannerAction, so a banner whose action is
    /// never set carries no action.
    /// </summary>
    None,
    RetryNow,
    OpenSpeechSettings,
    Unmute,
    OpenPanel,
}

/// <summary>Categoría tonal de un aviso.</summary>
public enum BannerTone { Ok, Warn, Error, Neutral }

/// <summary>Glifo geométrico del aviso (en vez de emoji).</summary>
public enum BannerGlyph { Wave, Sync, Unplugged, Alert, Lock, Mute, Voice }
