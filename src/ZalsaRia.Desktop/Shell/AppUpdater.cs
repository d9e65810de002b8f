using Velopack;

namespace ZalsaRia.Desktop;

/// <summary>
/// Las actualizaciones de la copia instalada fuera de la Store (Velopack, desde <c>updateUrl</c>):
/// una búsqueda al abrir y cada seis horas, y la que se pide a mano.
/// </summary>
public sealed class AppUpdater(string updateUrl, Action<string> log) : IDisposable
{
    public enum CheckResult { UpToDate, Failed, NotInstalled, Installing }

    private readonly UpdateManager? _manager = Create(updateUrl, log);
    private readonly SemaphoreSlim _one = new(1, 1);
    private System.Threading.Timer? _timer;

    /// <summary>La versión instalada; null en una copia sin instalar.</summary>
    public string? CurrentVersion => _manager is { IsInstalled: true } m ? m.CurrentVersion?.ToString() : null;

    public void Start()
        => _timer = new System.Threading.Timer(_ => _ = CheckNowAsync(v => log($"update: installing {v}")),
            null, TimeSpan.FromMinutes(1), TimeSpan.FromHours(6));

    /// <summary>Busca una versión nueva; si la hay, la baja, avisa con <paramref name="installing"/> y reinicia en ella.</summary>
    public async Task<CheckResult> CheckNowAsync(Action<string> installing)
    {
        if (_manager is not { IsInstalled: true } manager) return CheckResult.NotInstalled;
        await _one.WaitAsync(); // una búsqueda por vez: la pedida a mano espera a la automática
        try
        {
            if (await manager.CheckForUpdatesAsync() is not { } update) return CheckResult.UpToDate;
            var version = update.TargetFullRelease.Version.ToString();
            await manager.DownloadUpdatesAsync(update);
            log($"update: {version} downloaded, restarting");
            installing(version);
            manager.ApplyUpdatesAndRestart(update.TargetFullRelease);
            return CheckResult.Installing;
        }
        catch (Exception ex)
        {
            log($"update: {ex.GetType().Name}: {ex.Message}");
            return CheckResult.Failed;
        }
        finally
        {
            _one.Release();
        }
    }

    private static UpdateManager? Create(string url, Action<string> log)
    {
        if (string.IsNullOrWhiteSpace(url)) return null;
        try { return new UpdateManager(url); }
        catch (Exception ex)
        {
            log($"update: unavailable ({ex.GetType().Name})");
            return null;
        }
    }

    public void Dispose() => _timer?.Dispose();
}
