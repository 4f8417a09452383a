using Microsoft.Maui.Controls;
using System.Collections.Generic; using System.Linq; using Microsoft.Maui; using Microsoft.Maui.Controls;
using System.Collections.Generic; using System.Linq; using System.Threading.Tasks; using Microsoft.Maui; using Microsoft.Maui.Controls;
using Consumer.Dao; using Consumer.Models;
namespace Consumer.Views;
/// <summary>
/// Shows the add-ons available for one ordered product; the list is always fetched by that
/// product's code.
/// </summary>
public sealed class ComplementosPage:ItemsPage<Complemento>{private readonly PedidoItem item;private readonly List<Adicional> adicionais;
/// <summary>
/// Reloads on every appearance, so returning to this page refreshes the add-ons.
/// </summary>
protected override async void OnAppearing(){base.OnAppearing();await Run(async()=>{SetItems(await Repository.ComplementosAsync(item.Produto.Codigo));});}
}
