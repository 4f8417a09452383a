/*
 * Lets the user pick add-ons for one order item, asking a quantity for each, listing the picks in
 * the footer and editing the item's observation. The product's add-ons are loaded from the
 * repository whenever the page appears.
 */
using System.Collections.Generic; using System.Linq; using System.Threading.Tasks; using Microsoft.Maui; using Microsoft.Maui.Controls;
using Consumer.Dao; using Consumer.Models;
namespace Consumer.Views;
public sealed class ComplementosPage:ItemsPage<Complemento>{private readonly PedidoItem item;private readonly List<Adicional> adicionais;
/// <summary>
/// Works on a copy of the item's add-ons; only Confirmar writes them and the observation back.
/// </summary>
public ComplementosPage(ConsumerRepository repository,Sessao sessao,PedidoItem item):base(repository,sessao,"Complementos",x=>x.Display)
{
this.item=item;adicionais=item.Complementos.ToList();
// Rewrites the label with one line per chosen add-on; it runs after each pick and once at
// construction so the item's existing add-ons show.
var escolhidos=Ui.Label("",13,color:Ui.Muted);void Atualizar()=>escolhidos.Text=string.Join("\n",adicionais.Select(x=>x.Display));
var observacao=new Editor{Text=item.Observacao,Placeholder="Observação",AutoSize=EditorAutoSizeOption.TextChanges};
// A cancelled quantity prompt (null) adds nothing; picking the same add-on twice gives two
// separate entries.
SelectItem=async complemento=>{var quantidade=await AskQuantity(complemento.Nome);if(quantidade is null)return;adicionais.Add(new Adicional(complemento,quantidade.Value));Atualizar();};
Header.Add(Ui.Label(item.Produto.Nome,13,true,Ui.Muted));Footer.Add(escolhidos);Footer.Add(Ui.Field("Observação",observacao));
// A null observation is stored as an empty string, otherwise its trimmed text.
Footer.Add(Action("Confirmar",async()=>{item.Complementos=adicionais.ToList();item.Observacao=observacao.Text?.Trim()??"";await Navigation.PopAsync();}));
Atualizar();
}
/// <summary>
/// Reloads the list on every appearance, filtered by the product's code.
/// </summary>
protected override async void OnAppearing(){base.OnAppearing();await Run(async()=>{SetItems(await Repository.ComplementosAsync(item.Produto.Codigo));});}
}
