/*
 * Holds the order-taking data: add-ons, tables, bill lines, parameters and the order being built
 * in a session. An order item prices one unit as product price plus its add-on totals, rounds the
 * line to cents, then applies a stored adjustment. The session sums item totals into a subtotal
 * and derives the service fee from the percentage parameter.
 */
using System.Collections.ObjectModel;

namespace Consumer.Models;
public record Complemento(int Codigo, string Nome, decimal Preco)
{
    public string Display => Nome + "\n" + Valores.Moeda(Preco);
}
public record Mesa(int Codigo, string Numero, string Cliente, decimal Total, bool PediuConta)
{
    public string Display => $"Mesa {Numero}  ·  {(PediuConta ? "Conta solicitada" : "Ocupada")}\n{Cliente}  {Valores.Moeda(Total)}";
}
public record ContaLinha(string Nome, decimal Quantidade, decimal Unitario, decimal Total, string Observacao, string Complementos)
{
    public string Display => $"{Nome}\n{Quantidade.ToString("N2", Valores.Brasil)} X {Valores.Moeda(Unitario)}  =  {Valores.Moeda(Total)}\n{Observacao} {Complementos}".Trim();
}
public record Conta(decimal Subtotal, decimal Taxa, decimal Total, List<ContaLinha> Itens);
public record Parametros(int Mesas, decimal Taxa, bool PedeCliente);
public record Adicional(Complemento Produto, decimal Quantidade)
{
    public decimal Total => Produto.Preco * Quantidade;
    public string Display => $"{Quantidade} X {Produto.Nome}  {Valores.Moeda(Total)}";
}
public class PedidoItem
{
    public required Produto Produto { get; init; }
    public decimal Quantidade { get; set; } = 1;
    public string Observacao { get; set; } = "";
    public List<Adicional> Complementos { get; set; } = new();
    public decimal AjusteArredondamento { get; set; }
    /// <summary>
    /// Add-ons are priced per unit, so they are multiplied by the item quantity as well.
    /// </summary>
    public decimal Unitario => Produto.Preco + Complementos.Sum(x => x.Total);
    /// <summary>
    /// The adjustment is added after rounding and is itself never rounded; e.g. 3.335 × 1 gives
    /// 3.34, plus an adjustment of -0.01 gives 3.33.
    /// </summary>
    public decimal Total => decimal.Round(Unitario * Quantidade, 2, MidpointRounding.AwayFromZero) + AjusteArredondamento;
    public string TextoComplementos => string.Join(" | ", Complementos.Select(x => $"({x.Quantidade} X){x.Produto.Nome}"));
    public string Display => $"{Produto.Nome}\n{Quantidade.ToString("0.####", Valores.Brasil)} X {Valores.Moeda(Unitario)}  =  {Valores.Moeda(Total)}\n{Observacao} {TextoComplementos}".Trim();
}
public class Sessao
{
    public Empresa? Empresa { get; set; }
    public Usuario? Usuario { get; set; }
    /// <summary>
    /// Throws until Empresa is set, so any code using it must run after a company is selected.
    /// </summary>
    public int CodEmp => Empresa?.Codigo ?? throw new InvalidOperationException("Selecione uma empresa.");
    public decimal Subtotal => Pedido.Sum(x => x.Total);
    /// <summary>
    /// All-zero defaults keep the fee at zero until real parameters are assigned.
    /// </summary>
    public Parametros Parametros { get; set; } = new(0, 0, false);
    /// <summary>
    /// Taxa is a percentage; e.g. a 45.55 subtotal at 10 gives 4.555, which rounds to 4.56.
    /// </summary>
    public decimal Taxa => decimal.Round(Subtotal * Parametros.Taxa / 100m, 2, MidpointRounding.AwayFromZero);
    public string Mesa { get; set; } = "";
    public string Cliente { get; set; } = "";
    public ObservableCollection<PedidoItem> Pedido { get; } = new();
    /// <summary>
    /// Only the order items, table and client are reset; Empresa, Usuario and Parametros stay as
    /// they were.
    /// </summary>
    public void LimparPedido() {
        Pedido.Clear();
        Mesa = "";
        Cliente = "";
    }
}
