/*
 * Two enums, EstadoMesa and FiltroMesa, each with three values.
 */
namespace Consumer.Models;

public enum EstadoMesa
{
    Livre,
    Ocupada,
    Conta
}

public enum FiltroMesa
{
    Todas,
    Ocupadas,
    Conta
}
