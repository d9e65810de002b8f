namespace ZalsaRia.ClientCore;

/// <summary>Why <see cref="DevicePairing.PairAsync"/> declined.</summary>
public enum PairingFailure
{
    /// <summary>
    /// None means pairing did not decline.
    /// </summary>
    None,

    /// <summary>The server rejected the code (HTTP 400).</summary>
    InvalidCode,

    /// <summary>The attempt limit is exhausted (HTTP 429).</summary>
    TooManyAttempts,

    /// <summary>The server could not be reached or gave no usable answer.</summary>
    ServerUnavailable,
}
