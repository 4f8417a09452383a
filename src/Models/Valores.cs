/*
 * Formats money and parses positive quantities using the pt-BR culture, and defines immutable
 * records whose Display strings and ToString give the text the views show.
 */
using System.Globalization;
namespace Consumer.Models;
public static class Valores
{
    public static readonly CultureInfo Brasil = CultureInfo.GetCultureInfo("pt-BR");
    public static string Moeda(decimal valor) => valor.ToString("C2", Brasil);
    /// <summary>
    /// A comma is turned into a dot before invariant parsing, so "1,5" becomes 1.5; signs and
    /// thousands separators are rejected, and zero or null yields false.
    /// </summary>
    public static bool Quantidade(string? texto, out decimal valor) =>
        decimal.TryParse(texto?.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out valor) && valor > 0;
}
public record Empresa(int Codigo, string Nome) { public override string ToString() => Nome; }
public record Usuario(int Codigo, string Nome, string Vendedor);
public record Secao(int Codigo, string Nome, bool Agrega) { public string Display => $"{Codigo}  {Nome}"; }
public record Produto(int Codigo, string Nome, decimal Preco, string Unidade, decimal Custo)
{ public string Display => $"{Nome}\n{Codigo}  ·  {Valores.Moeda(Preco)}"; }
