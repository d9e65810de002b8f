using System.IO;
using System.Net.Http;
namespace ZalsaRia.Desktop;

/// <summary>
/// Baja un paquete de voz (<c>{site}{name}.zip</c>) a la carpeta de voces. Un paquete que ya está
/// en disco se pide solo si cambió, y se reemplaza recién después de <c>beforeReplace</c>,
/// que suelta el que está abierto.
/// </summary>
public sealed class VoicePackDownloader(HttpClient http, Uri site, string dir, Action<string>? log, Action beforeReplace)
{
    /// <summary>La ruta del paquete en disco, o null si no hay ninguno.</summary>
    public async Task<string?> EnsureAsync(string name, CancellationToken ct, Action<long, long>? progress = null)
    {
        var path = Path.Combine(dir, name + ".zip");
        var existing = File.Exists(path);
        using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(site, name + ".zip"));
        // The file's write time is set from the server's Last-Modified after each download, so
        // this check compares server times.
        if (existing) request.Headers.IfModifiedSince = File.GetLastWriteTimeUtc(path);

        // Headers only, so the body streams to disk in chunks with progress reports and is never
        // buffered whole.
        using var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
        if (response.StatusCode == System.Net.HttpStatusCode.NotModified) return path;
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            log?.Invoke($"voice pack {name}: not on the server");
            // A 404 keeps a pack already on disk instead of removing it.
            return existing ? path : null;
        }
        response.EnsureSuccessStatusCode();

        Directory.CreateDirectory(dir);
        // Writing to a .part file means a failed or cancelled download never replaces the pack; a
        // leftover .part is truncated by File.Create on the next run.
        var part = path + ".part";
        // Without Content-Length the total is 0, and progress receives 0 as the total.
        var total = response.Content.Headers.ContentLength ?? 0;
        await using (var source = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false))
        await using (var target = File.Create(part))
        {
            var buffer = new byte[81920];
            long done = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
            {
                await target.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
                done += read;
                progress?.Invoke(done, total);
            }
        }
        // Set after both streams are closed, so no later write changes the time again.
        if (response.Content.Headers.LastModified is { } modified) File.SetLastWriteTimeUtc(part, modified.UtcDateTime);

        // Only an existing pack can be open, and the open zip would block the move.
        if (existing) beforeReplace();
        File.Move(part, path, overwrite: true);
        log?.Invoke($"voice pack {name}: {(existing ? "updated" : "downloaded")}");
        return path;
    }
}
