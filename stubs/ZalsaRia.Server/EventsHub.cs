// Stand-in for the ZalsaRia server, which is not in this project: the events hub the clients connect to.
using Microsoft.AspNetCore.SignalR;
using ZalsaRia.Contracts.Delivery;

namespace ZalsaRia.Server;

public sealed class EventsHub(Ledger ledger) : Hub<IEventsClient>
{
    /// <summary>The connections whose token pairing handed out: only they hear the account's events.</summary>
    public const string Devices = "devices";

    public override async Task OnConnectedAsync()
    {
        if (ledger.DeviceFor(Token()) is not null)
            await Groups.AddToGroupAsync(Context.ConnectionId, Devices);
    }

    public DeviceInfo GetDeviceInfo() => new(ledger.AccountId, ledger.AccountName, Device());

    public ResumeResult Resume(ResumeRequest request)
    {
        Device();
        return ledger.Resume(request);
    }

    public void Ack(long sequence) => ledger.Ack(Device(), sequence);

    public TodaySummary GetToday()
    {
        Device();
        return ledger.Today();
    }

    public PlanStatus GetPlan()
    {
        Device();
        return ledger.Plan();
    }

    private string Device() => ledger.DeviceFor(Token()) ?? throw new HubException("Unauthorized");

    /// <summary>WebSockets carry the token in the query; the other transports in the Authorization header.</summary>
    private string? Token()
    {
        var request = Context.GetHttpContext()?.Request;
        var header = request?.Headers.Authorization.ToString();
        return request?.Query["access_token"].FirstOrDefault()
               ?? (header?.StartsWith("Bearer ", StringComparison.Ordinal) == true ? header[7..] : null);
    }
}
