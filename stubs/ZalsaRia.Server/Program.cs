// Stand-in for the ZalsaRia server, which is not in this project: pairing, the events hub and two
// endpoints that feed it, all in memory. Not the real server; it lets the clients run against this machine.
using Microsoft.AspNetCore.SignalR;
using ZalsaRia.ClientCore;
using ZalsaRia.Contracts.Delivery;

namespace ZalsaRia.Server;

public static class StandIn
{
    public static async Task Main(string[] args) => await Build(args).RunAsync();

    /// <summary>The app, built but not started. Settings: PairingCode (123456), MaxWrongCodes (5),
    /// ResumeLimit (100), AccountName, Plan (Trial), PlanDays (30), PlanSubscribed (false),
    /// DevDeviceToken (none).</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSignalR();
        builder.Services.AddSingleton<Ledger>();
        var app = builder.Build();

        app.MapPost(DevicePairing.Path, (PairRequest request, Ledger ledger) => ledger.Pair(request.Code) switch
        {
            ({ } paired, _) => Results.Ok(paired),
            (_, true) => Results.StatusCode(StatusCodes.Status429TooManyRequests),
            _ => Results.BadRequest(),
        });

        app.MapHub<EventsHub>(EventsHubContract.Path);

        app.MapPost("/transfers", async (TransferRequest request, Ledger ledger, IHubContext<EventsHub, IEventsClient> hub) =>
        {
            var announcement = ledger.Append(request.Amount, request.Currency, request.Channel);
            // Deliver = false stands for a push that got lost on the way.
            if (request.Deliver) await hub.Clients.Group(EventsHub.Devices).TransferConfirmed(announcement);
            return Results.Ok(announcement);
        });

        app.MapPost("/transfers/{sequence:long}/resend", async (long sequence, Ledger ledger, IHubContext<EventsHub, IEventsClient> hub) =>
        {
            if (ledger.Find(sequence) is not { } announcement) return Results.NotFound();
            await hub.Clients.Group(EventsHub.Devices).TransferConfirmed(announcement);
            return Results.Ok(announcement);
        });

        app.MapPost("/status", async (StatusRequest request, Ledger ledger, IHubContext<EventsHub, IEventsClient> hub) =>
        {
            var status = new AccountStatus(ledger.AccountId, request.Health, ledger.Now);
            await hub.Clients.Group(EventsHub.Devices).AccountStatusChanged(status);
            return Results.Ok(status);
        });

        return app;
    }
}

public sealed record PairRequest(string? Code, string? DeviceName);

public sealed record TransferRequest(decimal Amount, string Currency = "ARS", string Channel = PaymentChannels.Transfer, bool Deliver = true);

public sealed record StatusRequest(IngestionHealth Health);
