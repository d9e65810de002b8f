namespace ZalsaRia.ClientCore;

/// <summary>
/// Duplicate and Rejected entries are left out of today's list views and catch-up matching.
/// </summary>
public enum EventOutcome
{
    Announced,
    ShownSilentlyStale,
    Duplicate,
    Rejected,
    Muted,
    VoiceOff,
    /// <summary>A <b>catch-up</b> event added to today's list from the server rather than heard live.</summary>
    Earlier,
}
