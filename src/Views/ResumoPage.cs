/*
 * Shows the lines of the session's order and lets the user edit, remove or add complements to
 * each, keeping the totals footer in step through Refresh. Finalizing sends the order through the
 * repository, then clears it and returns to the tables.
 */
using Consumer.Dao;
using Consumer.Models;

namespace Consumer.Views;

public sealed class ResumoPage : ItemsPage<PedidoItem>
{
    readonly TotalsView total = new();

    public ResumoPage(ConsumerRepository repository, Sessao sessao) : base(repository, sessao, "Resumo do pedido", x => x.Display)
    {
        SelectItem = async item =>
        {
            var option = await DisplayActionSheet(item.Produto.Nome, "Cancelar", null, "Complementos e observação", "Alterar quantidade", "Remover");
            if (option == "Complementos e observação")
                await Navigation.PushAsync(new ComplementosPage(Repository, Sessao, item));
            if (option == "Alterar quantidade")
            {
                var quantidade = await AskQuantity(item.Produto.Nome, item.Quantidade);
                if (quantidade is not null)
                {
                    item.Quantidade = quantidade.Value;
                    // A new quantity discards any rounding adjustment stored on the line.
                    item.AjusteArredondamento = 0;
                }
            }
            if (option == "Remover" && await DisplayAlert("Remover item", item.Produto.Nome, "Remover", "Cancelar"))
                Sessao.Pedido.Remove(item);
            // Runs after every choice, including Cancelar, so the list and totals match
            // Sessao.Pedido.
            Refresh();
        };
        Header.Add(Ui.Label("Mesa " + sessao.Mesa, 13, true, Ui.Muted));
        Footer.Add(total);
        Footer.Add(Action("Finalizar comanda", async () =>
        {
            if (Sessao.Pedido.Count == 0)
                throw new InvalidOperationException("Adicione produtos ao pedido.");
            // The confirmation shows subtotal plus service fee; declining leaves the order
            // untouched.
            if (!await DisplayAlert("Finalizar comanda", "Mesa " + Sessao.Mesa + ": " + Valores.Moeda(Sessao.Subtotal + Sessao.Taxa), "Finalizar", "Cancelar"))
                return;
            await Repository.FinalizarAsync(Sessao);
            // Cleared only after FinalizarAsync completes, so a failed send keeps the order for
            // another attempt.
            Sessao.LimparPedido();
            await VoltarParaMesasAsync();
        }, false));
    }

    void Refresh()
    {
        SetItems(Sessao.Pedido);
        total.Update(Sessao.Subtotal, Sessao.Taxa, Sessao.Subtotal + Sessao.Taxa, Sessao.Parametros.Taxa);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Also covers returning from ComplementosPage, since the Refresh in the tap handler runs
        // as soon as that page is pushed.
        Refresh();
    }
}
