/*
 * Shows the table's bill lines and totals, reloaded from the repository each time the page
 * appears. A footer button sends the bill request and then returns to the tables page.
 */
using Consumer.Models;
using Consumer.Dao;

namespace Consumer.Views;

public sealed class ContaPage : ItemsPage<ContaLinha>
{
    private readonly TotalsView total = new();

    public ContaPage(ConsumerRepository repository, Sessao sessao)
        : base(repository, sessao, "Conta da mesa", x => x.Display)
    {
        Header.Add(Ui.Label("Mesa " + sessao.Mesa, 13, true, Ui.Muted));
        Footer.Add(total);
        Footer.Add(
            Action(
                "Pedir conta",
                async () =>
                {
                    // The request is refused while the session still has order items; the throw
                    // becomes an alert through Run.
                    if (Sessao.Pedido.Count > 0)
                    {
                        throw new InvalidOperationException(
                            "Finalize os itens do pedido antes de pedir a conta."
                        );
                    }

                    // DisplayAlert returns true only for "Enviar"; cancelling leaves without
                    // sending anything.
                    if (!await DisplayAlert(
                            "Imprimir conta",
                            "Enviar conta da mesa " + Sessao.Mesa + "?",
                            "Enviar",
                            "Cancelar"))
                    {
                        return;
                    }

                    await Repository.PedirContaAsync(Sessao.CodEmp, Sessao.Mesa);
                    // Clearing the order and navigating happen only after PedirContaAsync
                    // succeeds; if it throws, the session keeps its state.
                    Sessao.LimparPedido();
                    await VoltarParaMesasAsync();
                }
            )
        );
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Running inside Run shows the indicator and turns load errors into alerts; the totals
        // update after the list is set.
        await Run(async () =>
        {
            var conta = await Repository.ContaAsync(Sessao.CodEmp, Sessao.Mesa);
            SetItems(conta.Itens);
            total.Update(conta.Subtotal, conta.Taxa, conta.Total);
        });
    }
}
