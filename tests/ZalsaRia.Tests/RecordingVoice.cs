using ZalsaRia.Speech;

namespace ZalsaRia.Tests;

/// <summary>A voice that records what it is asked to say; it can be told to fail on one text.</summary>
internal sealed class RecordingVoice : IVoice
{
    private readonly object _lock = new();
    public string Name { get; init; } = "recording";
    public string? FailOn { get; set; }
    public bool Cancel { get; init; }
    public List<string> Said { get; } = [];

    public Task SpeakAsync(AnnouncementPhrase phrase, CancellationToken ct)
    {
        if (Cancel) throw new TaskCanceledException();
        if (phrase.Text == FailOn) throw new InvalidOperationException("voice failed");
        lock (_lock) Said.Add(phrase.Text);
        return Task.CompletedTask;
    }

    public async Task WaitForAsync(int count)
    {
        // This polls 1000 times at 10 ms, about 10 s, before giving up.
        for (var i = 0; i < 1000; i++)
        {
            lock (_lock) if (Said.Count >= count) return;
            await Task.Delay(10);
        }
        throw new TimeoutException($"the voice said {Said.Count} of {count}");
    }
}
