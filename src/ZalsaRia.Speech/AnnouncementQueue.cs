using System.Threading.Channels;

namespace ZalsaRia.Speech;

/// <summary>
/// Announcements, spoken one at a time, in order.
/// </summary>
/// <remarks>
/// Speech always goes through here — never to <see cref="IVoice"/> directly —
/// so a burst of sales cannot overlap.
/// <para>
/// The speak call is wrapped so a failure in the voice task surfaces as
/// <see cref="Failed"/> rather than being swallowed with the task.
/// </para>
/// <para>
/// <see cref="IVoice"/> is resolved per phrase, not once, so the voice can
/// be switched while the queue runs.
/// </para>
/// </remarks>
public sealed class AnnouncementQueue : IAsyncDisposable
{
    /// <summary>
    /// With 64 phrases pending, EnqueueAsync waits for room instead of dropping. SingleReader
    /// matches the single pump.
    /// </summary>
    private readonly Channel<AnnouncementPhrase> _channel = Channel.CreateBounded<AnnouncementPhrase>(
        new BoundedChannelOptions(capacity: 64)
        {
            SingleReader = true,
            FullMode = BoundedChannelFullMode.Wait
        });

    private readonly Func<IVoice> _voice;
    private readonly CancellationTokenSource _cts = new();
    private readonly Task _pump;

    public AnnouncementQueue(Func<IVoice> voice)
    {
        _voice = voice;
        _pump = Task.Run(PumpAsync);
    }

    public event Action<AnnouncementPhrase>? Speaking;
    public event Action<AnnouncementPhrase>? Spoken;
    public event Action<AnnouncementPhrase, Exception>? Failed;

    /// <summary>When true, the queue drains without producing sound.</summary>
    public bool Muted { get; set; }

    public ValueTask EnqueueAsync(AnnouncementPhrase phrase, CancellationToken ct = default)
        => _channel.Writer.WriteAsync(phrase, ct);

    private async Task PumpAsync()
    {
        try
        {
            await foreach (var phrase in _channel.Reader.ReadAllAsync(_cts.Token).ConfigureAwait(false))
            {
                // Muted phrases are consumed and discarded, not kept for later, and raise no
                // events.
                if (Muted) continue;
                try
                {
                    // Handlers run on the pump task, and an exception from Speaking or Spoken is
                    // reported through Failed.
                    Speaking?.Invoke(phrase);
                    await _voice().SpeakAsync(phrase, _cts.Token).ConfigureAwait(false);
                    Spoken?.Invoke(phrase);
                }
                catch (OperationCanceledException) when (_cts.IsCancellationRequested)
                {
                    // Only cancellation from disposal ends the pump. Any other cancellation goes
                    // to Failed and the loop continues.
                    return;
                }
                catch (Exception ex)
                {
                    Failed?.Invoke(phrase, ex);
                }
            }
        }
        catch (OperationCanceledException) { }
    }

    public async ValueTask DisposeAsync()
    {
        // Completing first makes later and waiting EnqueueAsync calls fail. Cancelling then stops
        // the current speech, so queued phrases may go unspoken.
        _channel.Writer.TryComplete();
        await _cts.CancelAsync().ConfigureAwait(false);
        try { await _pump.ConfigureAwait(false); }
        catch (OperationCanceledException) { }
        // The source is disposed only after the pump ends, since the pump uses its token.
        _cts.Dispose();
    }
}
