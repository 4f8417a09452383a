// Stands in for the MAUI platform: alerts, action sheets and prompts wait here for an answer.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace MauiHost;

/// <summary>
/// One open dialog. Alerts and action sheets are answered with a button's text; a prompt with the
/// typed text, "" for its initial value, or null for its cancel button.
/// </summary>
public sealed class Dialog(string title, string? message, IReadOnlyList<string> buttons, bool prompt)
{
    readonly TaskCompletionSource<string?> answer = new();
    public string Title { get; } = title;
    public string? Message { get; } = message;
    public IReadOnlyList<string> Buttons { get; } = buttons;
    public bool IsPrompt { get; } = prompt;
    internal Task<string?> Result => answer.Task;

    public override string ToString() =>
        $"-- {Title} --\n{(Message is null ? "" : Message + "\n")}" +
        (IsPrompt
            ? "(type the value; an empty line confirms the value in brackets, - cancels)"
            : string.Join("  ", Buttons.Select((x, i) => $"[{i + 1}] {x}")));

    public void Answer(string? value) => answer.TrySetResult(value);
}

public sealed class Dialogs
{
    Dialog? open;

    /// <summary>The dialog that waits for an answer, if any.</summary>
    public Dialog? Open => open is { Result.IsCompleted: false } ? open : null;

    Task<string?> Show(Dialog dialog)
    {
        open = dialog;
        return dialog.Result;
    }

    internal async Task<bool> Alert(Page page, AlertArguments args)
    {
        var buttons = new[] { args.Accept, args.Cancel }.OfType<string>().ToList();
        return await Show(new Dialog(args.Title, args.Message, buttons, false)) is { } chosen && chosen == args.Accept;
    }

    internal async Task<string> ActionSheet(Page page, ActionSheetArguments args)
    {
        var buttons = args.Buttons.Append(args.Destruction).Append(args.Cancel).OfType<string>().ToList();
        return (await Show(new Dialog(args.Title, null, buttons, false)))!;
    }

    internal async Task<string> Prompt(Page page, PromptArguments args)
    {
        var text = await Show(new Dialog(args.Title, args.Message + (args.InitialValue is { Length: > 0 } i ? $" [{i}]" : ""), [args.Accept, args.Cancel], true));
        return (text is "" ? args.InitialValue : text)!;
    }
}
