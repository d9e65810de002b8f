namespace ZalsaRia.ClientCore;

/// <summary>Whether one link of the client's connection is up.</summary>
public enum LinkHealth
{
    /// <summary>The link is up.</summary>
    Up,

    /// <summary>The link is not up — disconnected or reconnecting.</summary>
    Down,

    /// <summary>The link does not apply in the current state.</summary>
    NotApplicable,
}
