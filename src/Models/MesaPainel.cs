/*
 * Pairs a table number with its optional open tab and derives the display state: no tab is free,
 * PediuConta means the bill was requested, anything else is occupied. Total and Cliente fall back
 * to zero and empty.
 */
namespace Consumer.Models;

public record MesaPainel(
    string Numero,
    Mesa? Comanda)
{
    public EstadoMesa Estado =>
        Comanda switch
        {
            null => EstadoMesa.Livre,
            { PediuConta: true } => EstadoMesa.Conta,
            _ => EstadoMesa.Ocupada
        };

    public string Status =>
        Estado switch
        {
            EstadoMesa.Livre => "Livre",
            EstadoMesa.Conta => "Pediu conta",
            _ => "Ocupada"
        };

    public decimal Total =>
        Comanda?.Total ?? 0;

    public string Cliente =>
        Comanda?.Cliente ?? "";
}
