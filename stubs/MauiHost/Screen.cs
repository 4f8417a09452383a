// Stands in for the MAUI platform: the text screen. It reads the current page in visual-tree
// order and numbers what can be used.
using Microsoft.Maui.Controls;

namespace MauiHost;

public sealed class Screen
{
    public List<string> Lines { get; } = [];

    /// <summary>What can be used, numbered from 1, with the text shown beside its number.</summary>
    public List<(object Control, string Text)> Controls { get; } = [];

    public Screen(Page page)
    {
        Lines.Add($"== {page.Title} ==");
        foreach (var item in page.ToolbarItems) Add(item, item.Text);
        Read(page);
    }

    public override string ToString() => string.Join("\n", Lines);

    void Add(object control, string text)
    {
        Controls.Add((control, text));
        Lines.Add($"[{Controls.Count}] {text}");
    }

    void Read(Element element)
    {
        if (element is VisualElement { IsVisible: false }) return;
        switch (element)
        {
            case Label label:
                if (!string.IsNullOrWhiteSpace(label.Text)) Lines.Add(label.Text);
                return;
            case InputView input:
                Add(input, $"{input.Placeholder}: {(input is Entry { IsPassword: true } ? new string('*', input.Text?.Length ?? 0) : input.Text)}");
                return;
            case Picker picker:
                Add(picker, $"{picker.Title}: {picker.SelectedItem ?? "-"}  ({string.Join(" | ", picker.Items)})");
                return;
            case RadioButton radio:
                Add(radio, $"({(radio.IsChecked ? "x" : " ")}) {radio.Content}");
                return;
            case Button button:
                Add(button, $"<{button.Text}>");
                return;
            case ItemsView list:
                // A grouped source is read one group per item, with no headers or inner items,
                // unlike a platform CollectionView.
                var items = list.ItemsSource?.Cast<object>().ToList() ?? [];
                foreach (var item in items) Add((list, item), string.Join("  ·  ", Texts(Templated(list, item))));
                if (items.Count == 0 && list.EmptyView is Element empty) Read(empty);
                return;
        }
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>()) Read(child);
    }

    /// <summary>The view that the list's ItemTemplate makes for one item.</summary>
    static View Templated(ItemsView list, object item)
    {
        var view = (View)list.ItemTemplate.CreateContent();
        view.BindingContext = item;
        return view;
    }

    static IEnumerable<string> Texts(Element element)
    {
        if (element is VisualElement { IsVisible: false }) yield break;
        if (element is Label { Text: { Length: > 0 } text }) yield return text.Replace("\n", "  ");
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            foreach (var line in Texts(child)) yield return line;
    }

    /// <summary>Uses control N as a person would: a tap, or with a text, typing or picking.</summary>
    public void Use(int number, string? text = null)
    {
        switch (Controls[number - 1].Control)
        {
            case ToolbarItem item when item.IsEnabled:
                ((IMenuItemController)item).Activate();
                break;
            case Button button when button.IsEnabled:
                ((IButtonController)button).SendClicked();
                break;
            case RadioButton radio when radio.IsEnabled:
                radio.IsChecked = true;
                break;
            case InputView input when input.IsEnabled:
                // Setting Text raises TextChanged but never Completed, which a keyboard's return
                // key would raise.
                input.Text = text;
                break;
            case Picker picker when picker.IsEnabled:
                picker.SelectedIndex = int.TryParse(text, out var index) ? index - 1 : picker.Items.IndexOf(text ?? "");
                break;
            case (SelectableItemsView list, object item) when list.IsEnabled:
                list.SelectedItem = item;
                break;
        }
    }

    /// <summary>The number of the first control whose text holds the given text.</summary>
    public int Find(string text) =>
        Controls.FindIndex(x => x.Text.Contains(text, StringComparison.CurrentCultureIgnoreCase)) is var i and >= 0
            ? i + 1
            : throw new InvalidOperationException($"Nothing on the screen reads \"{text}\":\n{this}");
}
