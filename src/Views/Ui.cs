namespace Consumer.Views;

/// <summary>
/// Shared colours and small builders for the views; the colours are the ones of AppShell.xaml,
/// Styles.xaml and MesaView.
/// </summary>
public static class Ui
{
    public static readonly Color Primary = Color.FromArgb("#156494");
    public static readonly Color Blue = Color.FromArgb("#156494");
    public static readonly Color Background = Color.FromArgb("#EEF4F6");
    public static readonly Color Line = Color.FromArgb("#D5E1E6");
    public static readonly Color Ink = Color.FromArgb("#163A49");
    public static readonly Color Muted = Color.FromArgb("#587783");
    public static readonly Color Amber = Color.FromArgb("#F2CB52");

    public static Label Label(string text, double size, bool bold = false, Color? color = null) => new()
    {
        Text = text,
        FontSize = size,
        FontFamily = bold ? "OpenSansSemibold" : "OpenSansRegular",
        TextColor = color ?? Ink,
        LineBreakMode = LineBreakMode.WordWrap
    };

    /// <summary>
    /// A caption above the field it names.
    /// </summary>
    public static VerticalStackLayout Field(string title, View view) => new()
    {
        Spacing = 6,
        Children = { Label(title, 13, true, Muted), view }
    };

    /// <summary>
    /// The app ships no toolbar images, so every toolbar item shows its title.
    /// </summary>
    public static ImageSource? ToolIcon(string title) => null;
}
