/*
 * Declares the two event methods, named to match TransferConfirmed and AccountStatusChanged in
 * EventsHubContract.
 */
using System.Threading.Tasks;

namespace ZalsaRia.Contracts.Delivery;

public interface IEventsClient
{
    Task TransferConfirmed(TransferAnnouncement announcement);
    Task AccountStatusChanged(AccountStatus status);
}
