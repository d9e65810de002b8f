namespace ZalsaRia.ClientCore;

/// <summary>The client's own small keyed state the connection component consumes:
/// the committed sequence cursor and the ledger epoch it belongs to.</summary>
public interface IClientStateStore
{
    long? LastSequence { get; set; }
    string? LedgerEpoch { get; set; }
}
