/*
 * Lists the menu sections for the current table and opens a ProdutosPage for the tapped one,
 * sharing the same repository and Sessao. Leaving by the footer button or the hardware back button
 * asks before discarding unsent order items, and clears the order once the user agrees.
 */
using Consumer.Dao;
using Consumer.Models;

namespace Consumer.Views;

public sealed class SecoesPage : ItemsPage<Secao>
{
    public SecoesPage(ConsumerRepository repository, Sessao sessao) : base(repository, sessao, "Seções", x => x.Display)
    {
        SelectItem = x => Navigation.PushAsync(new ProdutosPage(Repository, Sessao, x));
        Header.Add(Ui.Label("Mesa " + sessao.Mesa, 13, true, Ui.Muted));
        var row = new Grid
        {
            ColumnSpacing = 8,
            ColumnDefinitions =
            {
                new(GridLength.Star),
                new(GridLength.Star)
            }
        };
        var buttons = new[]
        {
            Action("Resumo", () => Navigation.PushAsync(new ResumoPage(Repository, Sessao))),
            Action("Pedir conta", () => Navigation.PushAsync(new ContaPage(Repository, Sessao)), true)
        };
        buttons[0].FontSize = buttons[1].FontSize = 14;
        row.Add(buttons[0]);
        row.Add(buttons[1]);
        Grid.SetColumn(buttons[1], 1);
        Footer.Add(row);
        Footer.Add(Action("Voltar para mesas", async () =>
        {
            if (Sessao.Pedido.Count > 0 && !await DisplayAlert("Pedido em andamento", "Descartar os itens ainda nao enviados?", "Descartar", "Cancelar"))
                return;
            Sessao.LimparPedido();
            await Navigation.PopAsync();
        }, true));
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await Run(async () => SetItems(await Repository.SecoesAsync()));
    }

    /// <summary>
    /// This override cannot await, so with items pending it starts the confirmation through Run and
    /// returns true at once to block the default pop; the page is popped by hand only if the user
    /// picks Descartar.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // Swallows back presses while Working is set.
        if (Working)
            return true;
        if (Sessao.Pedido.Count == 0)
            return base.OnBackButtonPressed();
        _ = Run(async () =>
        {
            if (await DisplayAlert("Pedido em andamento", "Descartar os itens ainda nao enviados?", "Descartar", "Cancelar"))
            {
                Sessao.LimparPedido();
                await Navigation.PopAsync();
            }
        });
        return true;
    }
}
