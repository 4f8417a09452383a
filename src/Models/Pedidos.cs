/*
 * Splits one order unit evenly across the selected products. A rounding adjustment goes on the
 * last item so the totals match the average price rounded to cents.
 */
namespace Consumer.Models;

public static class Pedidos
{
    public static List<PedidoItem> Agregar(
        IReadOnlyList<Produto> produtos)
    {
        if (produtos.Count == 0)
        {
            throw new InvalidOperationException("Selecione ao menos um produto.");
        }

        decimal fracao = 1m / produtos.Count;

        var itens = produtos.Select((produto, i) => new PedidoItem
        {
            Produto = produto,

            Quantidade = i == produtos.Count - 1
                ? 1m - fracao * i
                : fracao
        }).ToList();

        decimal esperado = Math.Round(
            produtos.Sum(x => x.Preco) / produtos.Count,
            2,
            MidpointRounding.AwayFromZero);

        itens[^1].AjusteArredondamento =
            esperado - itens.Sum(x => x.Total);

        return itens;
    }
}
