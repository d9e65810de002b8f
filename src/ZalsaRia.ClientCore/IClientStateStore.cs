namespace ZalsaRia.ClientCore;

/// <summary>
/// Restart-safe resume state. Sequences are persisted without timestamps/sender/message so the files stay
/// metadata-minimized. Implementations write atomically; a corrupt or unreadable file is treated as "fresh", never
/// as an exception.
/// </summary>
public interface IClientStateStore
{
    /// <summary>Highest <c>TransferAnnouncement.Sequence</c> already announced, or null on first run.</summary>
    long? LastSequence { get; set; }

    /// <summary>
    /// The ledger generation the remembered <see cref="LastSequence"/> belongs to. Sequences restart with the ledger,
    /// so a cursor is only a cursor for the generation that issued it. Null on first run, and on state written by
    /// builds that predate this field; a null generation is not compared against the server's.
    /// </summary>
    string? LedgerEpoch { get; set; }

    /// <summary>
    /// Writes LastSequence and LedgerEpoch out together, so a restart resumes from a cursor that
    /// matches its own ledger generation.
    /// </summary>
    void Flush();
}
