/*
 * Lists plan states, which serialize to JSON as their names rather than integers.
 */
using System.Text.Json.Serialization;

namespace ZalsaRia.Contracts.Delivery;

[JsonConverter(typeof(JsonStringEnumConverter<PlanKind>))]
public enum PlanKind
{
    Trial,
    Paid,
    Grace,
    Free,
    Expired,
}
