// Stand-in for the ZalsaRia server, which is not in this project: its ledger, devices and plan, in memory.
using ZalsaRia.ClientCore;
using ZalsaRia.Contracts.Delivery;

namespace ZalsaRia.Server;

public sealed class Ledger(IConfiguration config)
{
    private readonly object _lock = new();
    private readonly List<TransferAnnouncement> _events = [];
    private readonly Dictionary<string, string> _devices = [];   // token → device id
    private readonly Dictionary<string, long> _acked = [];        // device id → highest acked sequence
    private int _wrongCodes;

    /// <summary>New at each start: the sequences restart with it.</summary>
    public string Epoch { get; } = Guid.NewGuid().ToString("N");
    public Guid AccountId { get; } = Guid.NewGuid();
    public string AccountName => config.GetValue("AccountName", "Kiosco de prueba")!;
    public DateTimeOffset Now => TimeProvider.System.GetUtcNow();

    /// <summary>The device's authorization for the pairing code; null for a wrong code, and for every
    /// code once too many wrong ones have come in (LockedOut).</summary>
    public (DevicePairingResult? Paired, bool LockedOut) Pair(string? code)
    {
        lock (_lock)
        {
            if (_wrongCodes >= config.GetValue("MaxWrongCodes", 5)) return (null, true);
            if (code != config.GetValue("PairingCode", "123456"))
            {
                _wrongCodes++;
                return (null, false);
            }
            var paired = new DevicePairingResult(Guid.NewGuid().ToString("N"), Convert.ToHexStringLower(Guid.NewGuid().ToByteArray()));
            _devices[paired.Token] = paired.DeviceId;
            return (paired, false);
        }
    }

    /// <summary>The device a token belongs to; the DevDeviceToken setting, when set, is a device paired ahead.</summary>
    public string? DeviceFor(string? token)
    {
        if (token is not null && token == config["DevDeviceToken"]) return "dev";
        lock (_lock) return token is not null && _devices.TryGetValue(token, out var device) ? device : null;
    }

    public TransferAnnouncement Append(decimal amount, string currency, string channel)
    {
        lock (_lock)
        {
            var now = Now;
            var announcement = new TransferAnnouncement(Guid.NewGuid(), AccountId, _events.Count + 1, amount, currency, now, now, channel);
            _events.Add(announcement);
            return announcement;
        }
    }

    public TransferAnnouncement? Find(long sequence)
    {
        lock (_lock) return sequence >= 1 && sequence <= _events.Count ? _events[(int)sequence - 1] : null;
    }

    public void Ack(string device, long sequence)
    {
        lock (_lock) _acked[device] = Math.Max(sequence, _acked.GetValueOrDefault(device));
    }

    /// <summary>The events after the client's sequence, oldest first; past the limit only the newest are sent, marked truncated.</summary>
    public ResumeResult Resume(ResumeRequest request)
    {
        lock (_lock)
        {
            var missed = _events.Where(e => e.Sequence > (request.LastSequence ?? 0)).ToList();
            var limit = config.GetValue("ResumeLimit", 100);
            return new ResumeResult(_events.Count, missed.TakeLast(limit).ToList(), missed.Count > limit, Epoch);
        }
    }

    public TodaySummary Today()
    {
        var (day, from, to) = TodaySummary.ArgentinaDay(Now);
        lock (_lock)
        {
            var events = _events.Where(e => e.ConfirmedAt >= from && e.ConfirmedAt < to).ToList();
            return new TodaySummary(day, events.Count, events.Sum(e => e.Amount), events, false);
        }
    }

    public PlanStatus Plan() => new(
        config.GetValue("Plan", PlanKind.Trial),
        Now.AddDays(config.GetValue("PlanDays", 30)),
        0,
        config.GetValue("PlanSubscribed", false));
}
