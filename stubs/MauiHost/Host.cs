// Stands in for the MAUI platform: starts the app through MauiProgram.CreateMauiApp() as the
// Android platform does, opens its window and gives what is shown a handler.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;

namespace MauiHost;

public sealed class Host
{
    public UiThread Ui { get; } = new();
    public Dialogs Dialogs { get; } = new();
    public Window Window { get; private set; } = null!;
    IMauiContext context = null!;

    /// <summary>
    /// Preferences live in the file that CONSUMER_PREFERENCES names, else under the user's home.
    /// </summary>
    public static string PreferencesPath =>
        Environment.GetEnvironmentVariable("CONSUMER_PREFERENCES") is { Length: > 0 } path
            ? path
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".consumer", "preferences.json");

    public static async Task<Host> StartAsync()
    {
        var host = new Host();
        DispatcherProvider.SetCurrent(host.Ui);
        FilePreferences.Install(PreferencesPath);
        await host.Ui.Invoke(() =>
        {
            MauiApp app = Consumer.MauiProgram.CreateMauiApp();
            host.context = new MauiContext(new HostServices(app.Services, host.Dialogs));
            var application = host.context.Services.GetRequiredService<IApplication>();
            host.Window = (Window)application.CreateWindow(null);
            host.Attach(host.Window);
            // As a platform does, a page gets its handler when it joins the window, before its
            // navigation completes; an alert asked for while it appears is shown, not kept pending.
            host.Window.DescendantAdded += (_, e) => { if (e.Element is Page page) host.Attach(page); };
            foreach (var page in host.Shown()) host.Attach(page);
        });
        await host.SettleAsync();
        return host;
    }

    /// <summary>The page that the window shows now.</summary>
    public Page Page => Window.Page is Shell shell ? shell.CurrentPage : Window.Page!;

    void Attach(Element element)
    {
        if (element.Handler is not null) return;
        IElementHandler handler = element is IWindow ? new WindowStandIn() : new ViewStandIn();
        handler.SetMauiContext(context);
        element.Handler = handler;
    }

    /// <summary>What the window shows, each with a handler: the shell and the pages on its stack.</summary>
    IEnumerable<Page> Shown()
    {
        if (Window.Page is not Shell shell) return [Window.Page!];
        return new Page[] { shell }.Concat(shell.Navigation.NavigationStack.OfType<Page>()).Append(shell.CurrentPage).Distinct();
    }

    /// <summary>
    /// Waits until the app has nothing left to do: the UI thread is idle, no page shows its busy
    /// indicator, or a dialog waits for an answer.
    /// </summary>
    public async Task SettleAsync()
    {
        var deadline = DateTime.UtcNow.AddSeconds(60);
        for (int quiet = 0; quiet < 3;)
        {
            var busy = await Ui.Invoke(() => Shown().Any(Busy));
            if (Dialogs.Open is not null) return;
            quiet = !busy && Ui.Idle ? quiet + 1 : 0;
            if (DateTime.UtcNow > deadline) throw new TimeoutException("The app did not settle.");
            await Task.Delay(20);
        }
    }

    static bool Busy(Element element) =>
        element is ActivityIndicator { IsRunning: true }
        || ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().Any(Busy);

    /// <summary>Reads the current page as text.</summary>
    public Task<Screen> ScreenAsync() => Ui.Invoke(() => new Screen(Page));

    /// <summary>Uses control N of the current screen, then waits for the app to settle.</summary>
    public async Task UseAsync(int number, string? text = null)
    {
        await Ui.Invoke(() => new Screen(Page).Use(number, text));
        await SettleAsync();
    }

    /// <summary>Presses back, as the hardware button does.</summary>
    public async Task BackAsync()
    {
        await Ui.Invoke(() => Window.Page!.SendBackButtonPressed());
        await SettleAsync();
    }

    public async Task AnswerAsync(string? value)
    {
        Dialogs.Open?.Answer(value);
        await SettleAsync();
    }
}
