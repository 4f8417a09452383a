/*
 * Builds the shared page frame as a three-row grid: a scrollable header holding the title, an
 * optional icon and a busy indicator, a body slot that subclasses fill, and a scrollable footer.
 * Run wraps every user action: it refuses re-entry, disables the layout, the back button and the
 * toolbar, turns any exception into an alert, and restores everything afterwards. Action and Tool
 * create buttons and toolbar items whose clicks go through Run, and the Working flag also blocks
 * the hardware back button. VoltarParaMesasAsync trims the navigation stack so that popping this
 * page lands on a MesasPage.
 */
using Consumer.Models;
using Consumer.Dao;

namespace Consumer.Views;

public class ConsumerPage : ContentPage
{
    protected readonly ConsumerRepository Repository;
    protected readonly Sessao Sessao;
    protected readonly VerticalStackLayout Header;
    protected readonly VerticalStackLayout Footer;
    protected readonly ContentView Body;
    private readonly Grid layout;
    private readonly ScrollView footerScroll;
    private readonly BackButtonBehavior backButton;
    private readonly ActivityIndicator indicator;

    /// <summary>
    /// True only while Run is awaiting an action; OnBackButtonPressed and subclasses read it.
    /// </summary>
    protected bool Working { get; private set; }

    public ConsumerPage(ConsumerRepository repository, Sessao sessao, string title)
    {
        Repository = repository;
        Sessao = sessao;
        Title = title;
        // The behavior is kept in a field so Run can disable the Shell back arrow while an action
        // runs.
        Shell.SetBackButtonBehavior(this, backButton = new BackButtonBehavior());
        BackgroundColor = Ui.Background;

        Header = new VerticalStackLayout { Spacing = 10 };
        Footer = new VerticalStackLayout { Spacing = 8 };
        Body = new ContentView();
        indicator = new ActivityIndicator
        {
            Color = Ui.Primary,
            WidthRequest = 24,
            HeightRequest = 24,
            IsVisible = false
        };

        // The page titled "Consumer" gets a 30-point title; every other page gets 22.
        var label = Ui.Label(
            title,
            title == "Consumer" ? 30 : 22,
            true,
            Ui.Blue
        );

        // The label takes the remaining width, and the fixed 24 column matches the indicator's
        // requested size.
        var headerGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(24))
            }
        };

        headerGrid.Add(label);
        headerGrid.Add(indicator);

        Grid.SetColumn(indicator, 1);
        
        // For the "Consumer" title the grid is rebuilt as icon 40, label star and indicator 24, so
        // the label and indicator move one column right; the image, added without SetColumn, lands
        // in column 0.
        if (title == "Consumer")
        {
            headerGrid.ColumnDefinitions =
            [
                new ColumnDefinition(new GridLength(40)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(24))
            ];

            headerGrid.ColumnSpacing = 12;
            
            headerGrid.Add(new Image
            {
                Source = "icon_utensils.png",
                WidthRequest = 32,
                HeightRequest = 32
            });
            
            Grid.SetColumn(label, 1);
            
            Grid.SetColumn(indicator, 2);
        }
        
        Header.Add(headerGrid);
        
        Footer.BackgroundColor = Colors.White;
        Footer.Padding = new Thickness(12, 12, 12, 4);

        // Both ends are wrapped in ScrollView so tall content can scroll once SizeChanged caps
        // their heights.
        var headerScroll = new ScrollView { Content = Header };
        footerScroll = new ScrollView { Content = Footer };

        layout = new Grid
        {
            Padding = 16,
            RowSpacing = 16,
            MaximumWidthRequest = 1100,
            RowDefinitions =
            [
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            ]
        };
        layout.Add(headerScroll);
        layout.Add(Body);
        layout.Add(footerScroll);
        Grid.SetRow(Body, 1);
        Grid.SetRow(footerScroll, 2);
        Content = layout;

        // On each resize the header is capped at 42% and the footer at 40% of the page height, so
        // the body keeps the rest; at height 800 that is 336 and 320. Width is clamped to 1100 and
        // centred. Height is 0 or less before the first layout, so that case is skipped.
        SizeChanged += (_, _) =>
        {
            if (Height <= 0) return;
            headerScroll.MaximumHeightRequest = Height * 0.42;
            footerScroll.MaximumHeightRequest = Height * 0.40;
            layout.WidthRequest = Math.Min(Width, 1100);
            layout.HorizontalOptions = LayoutOptions.Center;
        };
    }

    protected async Task Run(Func<Task> action)
    {
        // A second call while one is running returns at once, so a double tap drops the action
        // instead of queuing it.
        if (Working) return;
        Working = true;
        layout.IsEnabled = false;
        backButton.IsEnabled = false;
        indicator.IsRunning = indicator.IsVisible = true;

        foreach (var item in ToolbarItems)
            item.IsEnabled = false;

        try
        {
            await action.Invoke();
        }
        catch (Exception e)
        {
            // The exception is not rethrown, so the caller's await completes normally after the
            // alert.
            await DisplayAlert("Consumer", e.Message, "OK");
        }
        finally
        {
            // The finally block restores the controls even when the action threw and the alert was
            // shown.
            Working = false;
            layout.IsEnabled = true;
            backButton.IsEnabled = true;
            indicator.IsRunning = indicator.IsVisible = false;
            foreach (var item in ToolbarItems)
                item.IsEnabled = true;
        }
    }

    /// <summary>
    /// A primary button is filled blue with no border; a secondary one is white with blue text and
    /// a 1-pixel border.
    /// </summary>
    protected Button Action(string title, Func<Task> action, bool secondary = false)
    {
        var button = new Button
        {
            Text = title,
            BackgroundColor = secondary ? Colors.White : Ui.Blue,
            TextColor = secondary ? Ui.Blue : Colors.White,
            BorderColor = Ui.Line,
            BorderWidth = secondary ? 1 : 0,
            CornerRadius = 8,
            MinimumHeightRequest = 48,
            FontFamily = "OpenSansSemibold",
            FontSize = 15,
            Padding = new Thickness(16, 12),
            CharacterSpacing = 0
        };
        // Clicks go through Run, so taps while busy are ignored and errors become alerts.
        button.Clicked += async (_, _) => await Run(action);
        return button;
    }

    protected void Tool(string title, Func<Task> action)
    {
        var item = new ToolbarItem { Text = title };
        var icon = Ui.ToolIcon(title);
       
        if (icon is not null)
            item.IconImageSource = icon;
        
        // The title is set as the accessibility description, so an icon-only item still has a
        // label.
        SemanticProperties.SetDescription(item, title);
        item.Clicked += async (_, _) => await Run(action);
        
        ToolbarItems.Add(item);
    }

    /// <summary>
    /// Returns null when the prompt is cancelled, and throws on an entry Valores.Quantidade
    /// rejects. Call it inside Run so the message appears as an alert. The "0.####" format drops
    /// trailing zeros, so 1.50 is shown as 1.5.
    /// </summary>
    protected async Task<decimal?> AskQuantity(string product, decimal initial = 1)
    {
        var value = await DisplayPromptAsync(
            "Quantidade",
            product,
            "Confirmar",
            "Cancelar",
            keyboard: Keyboard.Numeric,
            initialValue: initial.ToString("0.####", Valores.Brasil)
        );
        
        if (value == null)
        {
            return null;
        }

        return !Valores.Quantidade(value, out var quantity)
            ? throw new InvalidOperationException("Informe uma quantidade maior que zero.")
            : quantity;
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true consumes the press, so the hardware back button does nothing while
        // Working is true.
        return Working || base.OnBackButtonPressed();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // This is checked on each appearance, so footers filled in the constructor count, and
        // pages with no footer items reserve no white band.
        footerScroll.IsVisible = Footer.Children.Count > 0;
    }

    protected static Label Text(string text, bool bold = false)
    {
        return Ui.Label(text, 15, bold);
    }

    /// <summary>
    /// If no MesasPage is in the stack, a new one is inserted before this page and every page after
    /// the root except this one is removed. Otherwise, the pages above the last MesasPage are
    /// removed. This page is then popped without animation. For example, [Login, Mesas, Pedido,
    /// Conta] becomes [Login, Mesas].
    /// </summary>
    protected async Task<MesasPage> VoltarParaMesasAsync()
    {
        // A snapshot is taken because RemovePage changes the live stack inside the loops.
        var pages = Navigation.NavigationStack.ToList();
        var page = pages.OfType<MesasPage>().LastOrDefault();

        if (page is null)
        {
            page = new MesasPage(Repository, Sessao);
            Navigation.InsertPageBefore(page, this);

            foreach (var other in pages.Skip(1).Where(x => x != this))
                Navigation.RemovePage(other);
        }
        else
        {
            var index = pages.IndexOf(page);

            foreach (var other in pages.Skip(index + 1).Where(x => x != this))
                Navigation.RemovePage(other);
        }

        await Navigation.PopAsync(false);
        return page;
    }
}
