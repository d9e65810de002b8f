namespace ZalsaRia.ClientCore;

/// <summary>Volatile client state for tests and ad-hoc clients.</summary>
public sealed class InMemoryClientStateStore : IClientStateStore
{
    public long? LastSequence { get; set; }
    public string? LedgerEpoch { get; set; }

    /// <summary>
    /// Nothing to persist, so every new instance starts as a first run.
    /// </summary>
    public void Flush() { }
}
