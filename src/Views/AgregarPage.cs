/*
 * Lets the user pick products from one section to combine into shared order entries. Picks build
 * up in a list, and Desfazer removes only the most recent one. On confirmation, Pedidos.Agregar
 * turns the picks into items that are added to the session's order, and the page closes. The
 * product list reloads from the repository each time the page appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Consumer.Dao;
using Consumer.Models;
using Microsoft.Maui.Controls;

namespace Consumer.Views
{
    public sealed class AgregarPage : ItemsPage<Produto>
    {
        private readonly Secao secao;
        private readonly List<Produto> selecionados = new List<Produto>();
        private readonly Label resumo = ConsumerPage.Text("", false);

        public AgregarPage(ConsumerRepository repository, Sessao sessao, Secao secao) : base(repository, sessao, "Agregar produtos", x => x.Display)
        {
            this.secao = secao;
            Header.Add(Ui.Label(secao.Nome, 13, true, Ui.Muted));
            resumo.MaxLines = 3;
            resumo.LineBreakMode = LineBreakMode.TailTruncation;
            SelectItem = produto =>
            {
                // The same product may be picked more than once, and each pick adds to the
                // fraction.
                selecionados.Add(produto);
                Update();
                return Task.CompletedTask;
            };
            Footer.Add(resumo);
            Tool("Desfazer", () =>
            {
                // Undo with no picks only refreshes the summary.
                if (selecionados.Count > 0) selecionados.RemoveAt(selecionados.Count - 1);
                Update();
                return Task.CompletedTask;
            });
            Footer.Add(Action("Confirmar agregação", async () =>
            {
                if (selecionados.Count == 0) throw new InvalidOperationException("Selecione ao menos um produto.");
                foreach (var item in Pedidos.Agregar(selecionados)) Sessao.Pedido.Add(item);
                await Navigation.PopAsync();
            }, false));
        }

        private void Update()
        {
            // For example, picks priced 10 and 20 give "Fração: 1/2" and their average, 15,
            // formatted by Valores.Moeda.
            var fracao = selecionados.Count == 0 ? "" : $"\nFração: 1/{selecionados.Count}  ·  {Valores.Moeda(selecionados.Sum(x => x.Preco) / selecionados.Count)}";
            resumo.Text = string.Join(", ", selecionados.Select(x => x.Nome)) + fracao;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Run(async () => SetItems(await Repository.ProdutosAsync(secao.Codigo, Sessao.CodEmp)));
        }
    }
}
