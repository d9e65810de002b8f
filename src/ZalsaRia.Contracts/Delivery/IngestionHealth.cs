/*
 * Lists ingestion health states, and the attribute makes JSON carry each one as its name text
 * rather than a number.
 */
using System.Text.Json.Serialization;

namespace ZalsaRia.Contracts.Delivery;

[JsonConverter(typeof(JsonStringEnumConverter<IngestionHealth>))]
public enum IngestionHealth
{
    Healthy,
    Unverified,
    AuthorizationRequired,
    SubscriptionRequired,
}
