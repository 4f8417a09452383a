/*
 * Lists the products of one section for the current table and appends each tapped product, with
 * the quantity the user enters, as a new line of the shared Sessao order. Footer buttons push the
 * add, summary and bill pages with the same repository and session, so changes made there show up
 * here through OnAppearing.
 */
using Consumer.Dao;
using Consumer.Models;

namespace Consumer.Views;

public sealed class ProdutosPage : ItemsPage<Produto>
{
    readonly Secao secao;
    readonly Label total;

    public ProdutosPage(ConsumerRepository repository, Sessao sessao, Secao secao) : base(repository, sessao, secao.Nome, x => x.Display)
    {
        this.secao = secao;
        total = Ui.Label("", 13, color: Ui.Muted);
        // A cancelled quantity prompt adds nothing; tapping the same product twice adds two
        // separate lines rather than merging them.
        SelectItem = async produto =>
        {
            var quantidade = await AskQuantity(produto.Nome);
            if (quantidade is null) return;
            Sessao.Pedido.Add(new PedidoItem { Produto = produto, Quantidade = quantidade.Value });
            UpdateTotal();
        };
        Header.Add(Ui.Label("Mesa " + sessao.Mesa, 13, true, Ui.Muted));
        Footer.Add(Ui.Label("Toque no produto para adicionar", 13, color: Ui.Muted));
        var row = new Grid
        {
            ColumnSpacing = 8,
            ColumnDefinitions =
            {
                new(GridLength.Star),
                new(GridLength.Star),
                new(GridLength.Star)
            }
        };
        var agregar = Action("Agregar", () => Navigation.PushAsync(new AgregarPage(Repository, Sessao, secao)));
        var resumo = Action("Resumo", () => Navigation.PushAsync(new ResumoPage(Repository, Sessao)));
        var conta = Action("Pedir conta", () => Navigation.PushAsync(new ContaPage(Repository, Sessao)), true);
        agregar.FontSize = resumo.FontSize = conta.FontSize = 14;
        row.Add(agregar);
        row.Add(resumo);
        row.Add(conta);
        Grid.SetColumn(resumo, 1);
        Grid.SetColumn(conta, 2);
        Footer.Add(row);
        Footer.Add(total);
        Footer.Add(Action("Voltar para seções", () => Navigation.PopAsync()));
    }

    /// <summary>
    /// Counts order lines, not units: two lines of quantity 3 read "2 itens".
    /// </summary>
    void UpdateTotal() => total.Text = $"{Sessao.Pedido.Count} itens  ·  {Valores.Moeda(Sessao.Subtotal)}";

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs before the product load so the footer reflects edits made on pages the user
        // returned from.
        UpdateTotal();
        await Run(async () => SetItems(await Repository.ProdutosAsync(secao.Codigo, Sessao.CodEmp)));
    }
}
