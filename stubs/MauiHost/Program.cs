// Stands in for the MAUI platform: the terminal in place of a phone's screen.
using MauiHost;

var host = await Host.StartAsync();
while (true)
{
    var dialog = host.Dialogs.Open;
    Console.WriteLine();
    Console.WriteLine(dialog?.ToString() ?? (await host.ScreenAsync()) + "\n(N taps, N text types or picks, back, quit)");
    Console.Write("> ");
    var line = Console.ReadLine()?.Trim();
    if (line is null or "quit") break;
    try
    {
        // Unnumbered text answers a button dialog as typed; MAUI's cannot.
        if (dialog is { IsPrompt: true })
            await host.AnswerAsync(line == "-" ? null : line);
        else if (dialog is not null)
            await host.AnswerAsync(int.TryParse(line, out var button) && button >= 1 && button <= dialog.Buttons.Count ? dialog.Buttons[button - 1] : line);
        else if (line == "back")
            await host.BackAsync();
        else if (line.Split(' ', 2) is [var number, ..] parts && int.TryParse(number, out var n))
            await host.UseAsync(n, parts.Length > 1 ? parts[1] : null);
    }
    catch (Exception e)
    {
        Console.WriteLine(e.Message);
    }
}
