/*
 * Sends one pairing request, posting the code and device name as JSON to the fixed path under the
 * server URL, and maps the reply to either a pairing result or a reason. Network errors, any
 * failing status other than 429 and 400, and a reply without a token all come back as
 * ServerUnavailable.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace ZalsaRia.ClientCore;

/// <summary>A paired device's authorization, as returned by the server.</summary>
public sealed record DevicePairingResult(string DeviceId, string Token);

/// <summary>Pairs a device with the server.</summary>
public static class DevicePairing
{
    public const string Path = "/devices/pair";

    /// <summary>One pairing attempt; on failure the result is null and the reason is returned.</summary>
    public static async Task<(DevicePairingResult? Result, PairingFailure Failure)> PairAsync(
        HttpClient http, Uri serverUrl, string code, string deviceName, CancellationToken ct = default)
    {
        HttpResponseMessage response;
        try
        {
            response = await http.PostAsJsonAsync(new Uri(serverUrl, Path), new { Code = code, DeviceName = deviceName }, ct);
        }
        catch (HttpRequestException)
        {
            return (null, PairingFailure.ServerUnavailable);
        }
        using (response)
        {
            // 429 and 400 are checked before the general success test so they keep their own
            // reasons instead of falling into ServerUnavailable.
            if (response.StatusCode == HttpStatusCode.TooManyRequests)
                return (null, PairingFailure.TooManyAttempts);
            if (response.StatusCode == HttpStatusCode.BadRequest)
                return (null, PairingFailure.InvalidCode);
            if (!response.IsSuccessStatusCode)
                return (null, PairingFailure.ServerUnavailable);
            var result = await response.Content.ReadFromJsonAsync<DevicePairingResult>(JsonSerializerOptions.Web, ct);

            // A null body, or a token that is missing or empty, counts as no usable answer.
            return result is { Token.Length: > 0 } ? (result, PairingFailure.None) : (null, PairingFailure.ServerUnavailable);
        }
    }
}
