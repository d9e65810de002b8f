using System.Windows.Media;

namespace ZalsaRia.Desktop;

/// <summary>Una fila del historial lista para bindear en la UI.</summary>
public sealed record HistoryRow(
    string Time,
    string Amount,
    Brush AmountBrush,
    string Icon,
    string Result,
    Brush ResultBrush,
    string Tooltip)
{
    /// <summary>La misma fila pero habladora: lo que el narrador tiene que leer.</summary>
    public string Spoken => $"{Time} {Amount} {Result}";
}
