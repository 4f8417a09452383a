/*
 * Draws one table tile for a MesaPainel in one of two layouts, chosen once at construction: a tall
 * colored card for a grid, or a white row with a colored side stripe for a list. The constructor
 * only builds and places the labels, icon and stripe. OnBindingContextChanged later fills in all
 * text and colors from the bound table, branching on the same grid flag, so rebinding changes
 * content but never layout.
 */
using Consumer.Models;

namespace Consumer.Views;

public sealed class MesaView : Border
{
    /// <summary>
    /// Set from the constructor argument; OnBindingContextChanged reads it to pick grid or list
    /// colors and text, so it always agrees with the layout built.
    /// </summary>
    readonly bool emGrade;
    readonly Label numero, status, valor, cliente;
    readonly Image icon;
    readonly BoxView stripe;

    public MesaView(bool grade)
    {
        status = Ui.Label("", 12, true);
        valor = Ui.Label("", 12, true);
        cliente = Ui.Label("", 13, color: Ui.Muted);
        icon = new() { WidthRequest = 18, HeightRequest = 18 };
        stripe = new() { WidthRequest = 4 };
        emGrade = grade;
        StrokeThickness = 1;
        StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 8 };
        Padding = grade ? 10 : 12;
        // Grid tiles show the bare number on one line at 28pt; list rows prefix "Mesa " and allow
        // two lines, truncating at the tail.
        numero = Ui.Label("", grade ? 28 : 16, true);
        numero.MaxLines = grade ? 1 : 2;
        numero.LineBreakMode = LineBreakMode.TailTruncation;
        valor.MaxLines = 2;

        if (grade)
        {
            // Fixed height matches the rows below: 36+20+38+30 = 124, plus three 4pt gaps = 136,
            // plus 10pt padding top and bottom = 156.
            HeightRequest = 156;
            cliente.FontSize = 12;
            cliente.MaxLines = 2;
            cliente.LineBreakMode = LineBreakMode.WordWrap;
            // Row 0 holds the number with the 18pt icon column beside it; status, client and value
            // each span both columns in rows 1 to 3.
            var layout = new Grid
            {
                RowSpacing = 4,
                ColumnSpacing = 4,
                ColumnDefinitions =
                {
                    new(GridLength.Star),
                    new(18)
                },
                RowDefinitions =
                {
                    new(36),
                    new(20),
                    new(38),
                    new(30)
                }
            };
            icon.VerticalOptions = LayoutOptions.Center;
            layout.Add(numero);
            layout.Add(icon);
            Grid.SetColumn(icon, 1);
            layout.Add(status);
            Grid.SetRow(status, 1);
            Grid.SetColumnSpan(status, 2);
            layout.Add(cliente);
            Grid.SetRow(cliente, 2);
            Grid.SetColumnSpan(cliente, 2);
            layout.Add(valor);
            Grid.SetRow(valor, 3);
            Grid.SetColumnSpan(valor, 2);
            Content = layout;
        }
        else
        {
            // A minimum rather than fixed height lets the row grow when the number or client wraps
            // to two lines.
            MinimumHeightRequest = 92;
            cliente.MaxLines = 2;
            valor.FontSize = 15;
            valor.HorizontalTextAlignment = TextAlignment.End;
            var lines = new Grid
            {
                ColumnSpacing = 8,
                ColumnDefinitions =
                {
                    new(GridLength.Star),
                    new(GridLength.Auto)
                }
            };
            lines.Add(status);
            lines.Add(valor);
            Grid.SetColumn(valor, 1);
            var text = new VerticalStackLayout
            {
                Spacing = 6,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    numero,
                    cliente,
                    lines
                }
            };
            var row = new Grid
            {
                ColumnSpacing = 12,
                ColumnDefinitions =
                {
                    new(4),
                    new(GridLength.Star)
                }
            };
            row.Add(stripe);
            row.Add(text);
            Grid.SetColumn(text, 1);
            Content = row;
        }

        // Dims the tile to 0.75 opacity while an items view puts it in the Selected state, and
        // restores full opacity in Normal.
        VisualStateManager.SetVisualStateGroups(this, new VisualStateGroupList
        {
            new VisualStateGroup
            {
                Name = "CommonStates",
                States =
                {
                    new VisualState
                    {
                        Name = "Normal",
                        Setters = { new Setter { Property = OpacityProperty, Value = 1d } }
                    },
                    new VisualState
                    {
                        Name = "Selected",
                        Setters = { new Setter { Property = OpacityProperty, Value = 0.75d } }
                    }
                }
            }
        });
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        if (BindingContext is not MesaPainel mesa)
            return;
        // Free tables get Ui.Blue, tables asking for the bill Ui.Amber, and every other state one
        // fixed color; grid tiles fill with it, while list rows show it on the stripe.
        var fill = mesa.Estado switch
        {
            EstadoMesa.Livre => Ui.Blue,
            EstadoMesa.Conta => Ui.Amber,
            _ => Color.FromArgb("#C7353F")
        };
        // Text is white on grid tiles except in the amber bill state, which uses Ui.Ink, and list
        // rows on white use Ui.Ink; for example, a Livre grid tile gets a blue fill with white
        // text.
        var ink = emGrade && mesa.Estado != EstadoMesa.Conta ? Colors.White : Ui.Ink;
        BackgroundColor = emGrade ? fill : Colors.White;
        Stroke = emGrade ? fill : Ui.Line;
        stripe.Color = fill;
        numero.Text = emGrade ? mesa.Numero : "Mesa " + mesa.Numero;
        numero.TextColor = ink;
        status.Text = mesa.Status;
        status.TextColor = emGrade ? ink : mesa.Estado == EstadoMesa.Conta ? Ui.Amber : fill;
        // The value stays blank whenever the table has no Comanda, whatever Total holds.
        valor.Text = mesa.Comanda is null ? "" : Valores.Moeda(mesa.Total);
        valor.TextColor = emGrade ? ink : Ui.Blue;
        cliente.Text = mesa.Cliente;
        cliente.TextColor = emGrade ? ink : Ui.Muted;
        // A whitespace-only client name hides the label so it takes no space.
        cliente.IsVisible = !string.IsNullOrWhiteSpace(mesa.Cliente);
        ToolTipProperties.SetText(cliente, mesa.Cliente);
        // The dark icon goes with the amber bill state and the white one elsewhere, matching the
        // ink choice above.
        icon.Source = mesa.Estado == EstadoMesa.Conta ? "icon_utensils.png" : "icon_utensils_white.png";
        // Screen readers get number, status, client and, only when a Comanda exists, the formatted
        // total in one sentence.
        SemanticProperties.SetDescription(this, $"Mesa {mesa.Numero}. {mesa.Status}. {mesa.Cliente}. {(mesa.Comanda is null ? "" : Valores.Moeda(mesa.Total))}");
    }
}
