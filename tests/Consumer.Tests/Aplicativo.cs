using MauiHost;

namespace Consumer.Tests;

/// <summary>
/// The app on stubs/MauiHost, driven as a person would: by what its screen reads.
/// </summary>
public sealed class Aplicativo
{
    public required Host Host { get; init; }

    public static async Task<Aplicativo> AbrirAsync() => new() { Host = await Host.StartAsync() };

    /// <summary>The current page as text; no exception may have escaped the app's handlers.</summary>
    public async Task<string> TelaAsync()
    {
        Assert.Empty(Host.Ui.Errors);
        return (await Host.ScreenAsync()).ToString();
    }

    /// <summary>Taps the first control whose text holds the given text.</summary>
    public async Task ToqueAsync(string texto) => await Host.UseAsync((await Host.ScreenAsync()).Find(texto));

    /// <summary>Types into, or picks in, the first control whose text holds the given text.</summary>
    public async Task DigiteAsync(string campo, string texto) => await Host.UseAsync((await Host.ScreenAsync()).Find(campo), texto);

    public Dialog Dialogo => Host.Dialogs.Open ?? throw new InvalidOperationException("No dialog is open.");

    public Task RespondaAsync(string? resposta) => Host.AnswerAsync(resposta);

    /// <summary>Answers the open alert with its only button, after checking its message.</summary>
    public async Task AvisoAsync(string mensagem)
    {
        Assert.Equal(mensagem, Dialogo.Message);
        await RespondaAsync(Dialogo.Buttons[^1]);
    }

    /// <summary>Logs in as Dados.sql's user, into the first company.</summary>
    public async Task EntrarAsync()
    {
        await DigiteAsync("Usuário:", "ana");
        await DigiteAsync("Senha:", "senha1");
        await ToqueAsync("<Entrar>");
    }

    /// <summary>Taps a table on the board.</summary>
    public async Task ToqueMesaAsync(string mesa) =>
        await Host.UseAsync((await Host.ScreenAsync()).Controls.FindIndex(x => x.Text.StartsWith(mesa + "  ·  ")) + 1);

    /// <summary>Logs in and opens a table; a free one gets the customer's name.</summary>
    public async Task AbrirMesaAsync(string mesa, string cliente = "Gil")
    {
        await EntrarAsync();
        await ToqueMesaAsync(mesa);
        if (Host.Dialogs.Open is not null) await RespondaAsync(cliente);
    }

    /// <summary>From a section's products, adds one with the given quantity.</summary>
    public async Task AdicionarAsync(string produto, string quantidade)
    {
        await ToqueAsync(produto);
        await RespondaAsync(quantidade);
    }
}
