/*
 * Builds a bordered card that shows any of several bound model types as a title, detail, amount,
 * notes and icon. The card switches between a wide grid and a compact grid depending on its width.
 * A selection visual state changes its background.
 */
using Consumer.Models;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;

namespace Consumer.Views;

public sealed class ItemRow : Border
{
    readonly Label title, detail, amount, notes;
    readonly Image icon;

    public ItemRow()
    {
        title = Ui.Label("", 16, true);
        detail = Ui.Label("", 13, false, Ui.Muted);
        amount = Ui.Label("", 15, true, Ui.Blue);
        notes = Ui.Label("", 12, false, Ui.Muted);
        icon = new Image { WidthRequest = 24, HeightRequest = 24, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
        BackgroundColor = Colors.White;
        Stroke = Ui.Line;
        StrokeThickness = 1;
        StrokeShape = new RoundRectangle { CornerRadius = 8 };
        Padding = 12;
        Margin = new Thickness(0, 0, 0, 8);
        title.MaxLines = 2; notes.MaxLines = 3;
        amount.HorizontalTextAlignment = TextAlignment.End;
        amount.VerticalOptions = LayoutOptions.Start;
        // Column 0 is a fixed 32 units wide for the icon, column 1 stretches for text, and column
        // 2 fits the amount. The fourth Auto row is used only by the notes in compact mode.
        var content = new Grid
        {
            ColumnSpacing = 10,
            RowSpacing = 4,
            ColumnDefinitions = { new ColumnDefinition(32), new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) },
            Children =
            {
                icon, title, amount,
                detail, notes
            }
        };
        // The icon spans every row, so it stays centred beside the text in either layout.
        Grid.SetRowSpan(icon, 4);
        Grid.SetColumn(title, 1);
        Grid.SetColumn(amount, 2);
        // Detail and notes also span the amount column, so they use the full width under the
        // title.
        Grid.SetColumn(detail, 1); Grid.SetRow(detail, 1); Grid.SetColumnSpan(detail, 2);
        Grid.SetColumn(notes, 1); Grid.SetRow(notes, 2); Grid.SetColumnSpan(notes, 2);
        // Starting from null means the first real size always applies a layout.
        Content = content; bool? compactLayout = null;
        SizeChanged += (_, _) =>
        {
            // The width is zero or negative before the first measure, so there is nothing to
            // decide yet.
            if (Width <= 0) return;
            bool compact = Width < 420;
            // Grid positions change only when the width crosses 420. For example, 400 then 380
            // rearranges once, and a later 500 switches back to wide.
            if (compactLayout == compact) return;
            compactLayout = compact;
            // In compact mode the title takes both text columns. The amount drops to row 2 beneath
            // the detail and becomes left-aligned, and the notes move down to row 3.
            Grid.SetColumnSpan(title, compact ? 2 : 1);
            Grid.SetColumn(amount, compact ? 1 : 2);
            Grid.SetRow(amount, compact ? 2 : 0);
            Grid.SetColumnSpan(amount, compact ? 2 : 1);
            Grid.SetRow(notes, compact ? 3 : 2);
            amount.HorizontalTextAlignment = compact ? TextAlignment.Start : TextAlignment.End;
        };
        VisualStateManager.SetVisualStateGroups(this, new VisualStateGroupList
        {
            new VisualStateGroup
            {
                Name = "CommonStates", States =
                {
                    new VisualState { Name = "Normal", Setters = { new Setter { Property = BackgroundColorProperty, Value = Colors.White } } },
                    new VisualState { Name = "Selected", Setters = { new Setter { Property = BackgroundColorProperty, Value = Ui.Background } } }
                }
            }
        });
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // Each supported type maps to a tuple of title, detail, amount, notes and icon file. Null
        // or unknown contexts give empty text and the package icon.
        var (t, d, a, n, src) = BindingContext switch
        {
            Mesa m => ($"Mesa {m.Numero}", string.IsNullOrWhiteSpace(m.Cliente) ? "Sem cliente identificado" : m.Cliente, Valores.Moeda(m.Total), m.PediuConta ? "Conta solicitada" : "Ocupada", "icon_utensils.png"),
            Secao s => (s.Nome, $"Seção {s.Codigo}", "", s.Agrega ? "Agregação disponível" : "", "icon_layout_grid.png"),
            Produto p => (p.Nome, $"Código {p.Codigo}  ·  {p.Unidade}", Valores.Moeda(p.Preco), "", "icon_package.png"),
            Complemento c => (c.Nome, $"Complemento {c.Codigo}", Valores.Moeda(c.Preco), "", "icon_plus.png"),
            PedidoItem i => (i.Produto.Nome, i.Quantidade.ToString("0.####", Valores.Brasil) + " X " + Valores.Moeda(i.Unitario), Valores.Moeda(i.Total), string.Join("\n", new[] { i.Observacao, i.TextoComplementos }.Where(x => !string.IsNullOrWhiteSpace(x))), "icon_receipt_text.png"),
            ContaLinha l => (l.Nome, l.Quantidade.ToString("N2", Valores.Brasil) + " X " + Valores.Moeda(l.Unitario), Valores.Moeda(l.Total), string.Join("\n", new[] { l.Observacao, l.Complementos }.Where(x => !string.IsNullOrWhiteSpace(x))), "icon_receipt_text.png"),
            _ => ("", "", "", "", "icon_package.png")
        };
        title.Text = t; detail.Text = d; amount.Text = a; notes.Text = n;
        // Empty amount or notes are hidden, so their Auto rows collapse.
        amount.IsVisible = a.Length > 0; notes.IsVisible = n.Length > 0;
        // The colour is set on every rebinding, so amber from a table with a bill request never
        // carries over to another item.
        notes.TextColor = (BindingContext as Mesa)?.PediuConta == true ? Ui.Amber : Ui.Muted;
        icon.Source = src;
        SemanticProperties.SetDescription(this, $"{t}. {d}. {a}. {n}");
    }
}
