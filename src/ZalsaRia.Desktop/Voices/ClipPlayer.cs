using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage.Streams;

namespace ZalsaRia.Desktop;

/// <summary>
/// Toca audio (los mp3 de la voz argentina, el habla de OneCore) de a uno por vez, con el volumen
/// y la velocidad que tiene la voz en ese momento.
/// </summary>
public sealed class ClipPlayer(Func<int> volume, Func<double> rate) : IDisposable
{
    /// <summary>
    /// AutoPlay is off so the clip starts only on Play(), after the handlers and the volume are
    /// set.
    /// </summary>
    private readonly MediaPlayer _player = new() { AudioCategory = MediaPlayerAudioCategory.Speech, AutoPlay = false };
    /// <summary>
    /// Allows one clip at a time; later callers wait here. Canceling while waiting throws before
    /// any handler is attached.
    /// </summary>
    private readonly SemaphoreSlim _one = new(1, 1);

    public async Task PlayAsync(byte[] mp3, CancellationToken ct)
    {
        using var stream = new InMemoryRandomAccessStream();
        await stream.WriteAsync(mp3.AsBuffer()).AsTask(ct);
        // Writing leaves the position at the end; without rewinding, the player would read
        // nothing.
        stream.Seek(0);
        await PlayAsync(stream, "audio/mpeg", ct);
    }

    /// <summary>Toca el stream hasta el final; termina con error si el audio no se puede tocar.</summary>
    public async Task PlayAsync(IRandomAccessStream stream, string contentType, CancellationToken ct)
    {
        await _one.WaitAsync(ct);
        // Continuations run asynchronously, so the awaiting caller does not run inline inside a
        // media event or the cancel callback.
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        TypedEventHandler<MediaPlayer, object> ended = (_, _) => done.TrySetResult();
        // Opening the media resets the rate, so it is set once the clip is open.
        TypedEventHandler<MediaPlayer, object> opened = (player, _) => player.PlaybackSession.PlaybackRate = rate();
        TypedEventHandler<MediaPlayer, MediaPlayerFailedEventArgs> failed =
            (_, e) => done.TrySetException(new InvalidOperationException($"audio: {e.Error} {e.ErrorMessage}"));
        _player.MediaOpened += opened;
        _player.MediaEnded += ended;
        _player.MediaFailed += failed;
        try
        {
            using var source = MediaSource.CreateFromStream(stream, contentType);
            _player.Source = source;
            // Maps 0..100 to 0.0..1.0, e.g. 40 → 0.4, 150 → 1.0, -5 → 0.0.
            _player.Volume = Math.Clamp(volume(), 0, 100) / 100.0;
            // Cancel pauses playback and ends the wait as canceled; the finally block still
            // detaches handlers and releases the slot.
            using (ct.Register(() => { _player.Pause(); done.TrySetCanceled(ct); }))
            {
                _player.Play();
                await done.Task;
            }
        }
        finally
        {
            // The handlers capture this call's done, so a late event from this clip must not reach
            // the next one.
            _player.MediaOpened -= opened;
            _player.MediaEnded -= ended;
            _player.MediaFailed -= failed;
            _player.Source = null;
            _one.Release();
        }
    }

    public void Dispose()
    {
        _player.Dispose();
        _one.Dispose();
    }
}
