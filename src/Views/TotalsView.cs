/*
 * Shows subtotal, service fee and total as three rows of caption and right-aligned amount; callers
 * pass already computed values to Update, which only formats them.
 */
using Consumer.Models;

namespace Consumer.Views;

public sealed class TotalsView : Grid
{
    readonly Label subtotal, taxa, total, taxTitle;
    public TotalsView()
    {
        subtotal = Ui.Label("", 14, true);
        taxa = Ui.Label("", 14);
        total = Ui.Label("", 22, true, Ui.Blue);
        taxTitle = Ui.Label("Serviço", 13, color: Ui.Muted);
        RowSpacing = 6;
        Padding = new Thickness(0, 4, 0, 8);
        // The Auto second column sizes to the widest amount, leaving the Star column for the
        // captions.
        ColumnDefinitions = new ColumnDefinitionCollection
        {
            new(GridLength.Star),
            new(GridLength.Auto)
        };
        RowDefinitions = new RowDefinitionCollection
        {
            new(GridLength.Auto),
            new(GridLength.Auto),
            new(GridLength.Auto)
        };
        Add(Ui.Label("Subtotal", 13, color: Ui.Muted));
        Add(taxTitle);
        Grid.SetRow(taxTitle, 1);
        var labelTotal = Ui.Label("Total", 16, true);
        Add(labelTotal);
        Grid.SetRow(labelTotal, 2);
        Add(subtotal);
        Grid.SetColumn(subtotal, 1);
        Add(taxa);
        Grid.SetColumn(taxa, 1);
        Grid.SetRow(taxa, 1);
        Add(total);
        Grid.SetColumn(total, 1);
        Grid.SetRow(total, 2);
        subtotal.HorizontalTextAlignment = taxa.HorizontalTextAlignment = total.HorizontalTextAlignment = TextAlignment.End;
    }

    /// <summary>
    /// sum is shown as given, not recomputed from sub and service.
    /// </summary>
    public void Update(decimal sub, decimal service, decimal sum, decimal? percent = null)
    {
        subtotal.Text = Valores.Moeda(sub);
        taxa.Text = Valores.Moeda(service);
        total.Text = Valores.Moeda(sum);
        // With a percent the caption shows it with at most two decimals per Valores.Brasil: 10
        // gives "Serviço (10%)", and null keeps plain "Serviço".
        taxTitle.Text = percent is null ? "Serviço" : "Serviço (" + percent.Value.ToString("0.##", Valores.Brasil) + "%)";
    }
}
