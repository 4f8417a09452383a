/*
 * Generic list page with a search bar in the header and a CollectionView body. Subclasses supply
 * rows through SetItems and a display function used for filtering. They can also set SelectItem,
 * which is called through Run when a row is tapped.
 */
using Consumer.Models;
using Consumer.Dao;

namespace Consumer.Views;

public class ItemsPage<T> : ConsumerPage
{
    protected readonly CollectionView List;
    /// <summary>
    /// Holds the full unfiltered list; ItemsSource always receives a filtered copy.
    /// </summary>
    private List<T> items = [];
    private readonly SearchBar search;
    private readonly Func<T, string> display;
    /// <summary>
    /// While this is null, tapping a row only clears the selection.
    /// </summary>
    protected Func<T, Task>? SelectItem;

    public ItemsPage(ConsumerRepository repository, Sessao sessao, string title, Func<T, string> display)
        : base(repository, sessao, title)
    {
        search = new SearchBar
        {
            Placeholder = "Buscar",
            BackgroundColor = Colors.White,
            TextColor = Ui.Ink,
            PlaceholderColor = Ui.Muted,
            CancelButtonColor = Ui.Blue,
            HeightRequest = 48,
            FontSize = 14
        };
        this.display = display;

        Header.Add(search);

        List = new CollectionView
        {
            SelectionMode = SelectionMode.Single,

            EmptyView = new VerticalStackLayout
            {
                Padding = new Thickness(24, 36),
                Spacing = 12,
                Children =
                {
                    new Image
                    {
                        Source = "icon_search.png",
                        HeightRequest = 32,
                        WidthRequest = 32
                    },
                    Ui.Label("Nenhum item encontrado", 16, true, Ui.Muted)
                }
            },
            ItemTemplate = new DataTemplate(() => new ItemRow())
        };
        
        List.SelectionChanged += async (_, args) =>
        {
            // Clearing the selection below raises this event again with nothing selected, and this
            // check returns early in that case.
            if (args.CurrentSelection.FirstOrDefault() is not T item)
                return;

            // Resetting the selection lets the same row be tapped again.
            List.SelectedItem = null;

            if (SelectItem is not null) 
                await Run(() => SelectItem(item));
        };
        
        search.TextChanged += (_, _) => Filter();
        Body.Content = List;
    }

    protected void SetItems(IEnumerable<T> source)
    {
        // The source is copied, so later changes to the caller's collection do not affect the
        // list.
        items = source.ToList();
        Filter();
    }

    private void Filter()
    {
        // Keeps items whose display text contains the search text, ignoring case, so "cola"
        // matches "Coca-Cola". Null search text counts as empty and matches everything. This runs
        // on each keystroke and each SetItems, so the filter survives a reload.
        List.ItemsSource = items
            .Where(x => display(x).Contains(search.Text ?? "", StringComparison.CurrentCultureIgnoreCase))
            .ToList();
    }
}
