using System.Text.Json;
using Consumer.Views;

namespace Consumer.Tests;

/// <summary>Each job of the app, through its pages as MauiProgram joins them.</summary>
public sealed class TrabalhosTests : IDisposable
{
    /// <summary>
    /// Not readonly, because the settings test replaces it with an unconfigured environment.
    /// </summary>
    Ambiente ambiente = new();

    public void Dispose() => ambiente.Dispose();

    [Fact]
    public async Task Inicio_abre_no_login_com_configuracoes()
    {
        var app = await Aplicativo.AbrirAsync();

        Assert.IsType<LoginPage>(app.Host.Page);
        Assert.StartsWith("== Consumer ==\n[1] Configurações", await app.TelaAsync());

        // A second window gets a shell of its own; the first keeps its page.
        var segunda = await app.Host.Ui.Invoke(() => (Window)((IApplication)Application.Current!).CreateWindow(null));
        // The new window must get its own page rather than take over the first window's.
        Assert.NotSame(app.Host.Window.Page, segunda.Page);
        Assert.Same(app.Host.Window, app.Host.Window.Page!.Window);
    }

    [Fact]
    public async Task Configuracoes_testa_salva_e_mostra_de_novo()
    {
        // The configured environment is disposed first. The new one starts its own server and
        // writes no preferences, so the app opens as if it had never been set up.
        ambiente.Dispose();
        ambiente = new Ambiente(configurado: false);
        var app = await Aplicativo.AbrirAsync();
        await app.ToqueAsync("Configurações");
        await app.DigiteAsync("Servidor ou IP:", ambiente.EnderecoServidor);
        await app.DigiteAsync("BancoGerencial:", "Outro");
        await app.ToqueAsync("<Testar conexão>");
        Assert.Contains("Cannot open database \"Outro\"", app.Dialogo.Message);
        await app.RespondaAsync("OK");

        await app.DigiteAsync("BancoGerencial:", "BancoGerencial");
        await app.ToqueAsync("<Testar conexão>");
        await app.AvisoAsync("Conexão realizada com sucesso.");
        await app.ToqueAsync("<Salvar configurações>");

        // Once the settings are saved, the login page can list both companies, with the first
        // selected.
        Assert.Contains("Empresa: Central  (Central | Filial)", await app.TelaAsync());
        var salvas = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(ambiente.Preferencias))!;
        // The saved file holds exactly what was typed, under the same keys that Ambiente writes.
        Assert.Equal((ambiente.EnderecoServidor, "BancoGerencial"), (salvas["ip_servidor"], salvas["banco_dados"]));
        await app.ToqueAsync("Configurações");
        // Reopening the settings shows the saved address again, not an empty field.
        Assert.Contains($"Servidor ou IP: {ambiente.EnderecoServidor}\n", await app.TelaAsync());
    }

    [Fact]
    public async Task Login_entra_nas_mesas()
    {
        var app = await Aplicativo.AbrirAsync();
        await app.DigiteAsync("Empresa:", "Filial");
        await app.EntrarAsync();

        Assert.IsType<MesasPage>(app.Host.Page);
        Assert.Contains("Filial  ·  ana", await app.TelaAsync());
    }

    [Fact]
    public async Task Login_recusa_campos_vazios_e_senha_errada()
    {
        var app = await Aplicativo.AbrirAsync();
        await app.ToqueAsync("<Entrar>");
        await app.AvisoAsync("Informe usuario e senha.");
        await app.DigiteAsync("Usuário:", "ana");
        await app.DigiteAsync("Senha:", "errada");
        await app.ToqueAsync("<Entrar>");
        await app.AvisoAsync("Usuario ou senha invalido.");

        Assert.IsType<LoginPage>(app.Host.Page);
    }

    [Fact]
    public async Task Mesas_mostra_conta_filtra_busca_e_atualiza()
    {
        var app = await Aplicativo.AbrirAsync();
        await app.EntrarAsync();
        var tela = await app.TelaAsync();
        // Company 1 allows 6 tables; the seed leaves 2 occupied, and 1 of them has asked for the
        // bill.
        Assert.Contains("(x) Todas (6)\n[4] ( ) Ocupadas (2)\n[5] ( ) Conta (1)", tela);
        Assert.Contains("1  ·  Livre\n", tela);
        Assert.Contains("2  ·  Ocupada  ·  Bruno  ·  R$ 55,00", tela);
        Assert.Contains("5  ·  Pediu conta  ·  Carla  ·  R$ 14,30", tela);

        await app.ToqueAsync("Ocupadas");
        // Only occupied tables show an amount, so counting the "  ·  R$" separators counts the
        // tables listed.
        Assert.Equal(2, (await app.TelaAsync()).Split("  ·  R$").Length - 1);
        // The "(" makes sure the filter control is the one tapped.
        await app.ToqueAsync("Conta (");
        Assert.DoesNotContain("Bruno", await app.TelaAsync());
        await app.ToqueAsync("Todas");
        await app.DigiteAsync("Mesa ou cliente:", "bruno");
        // Searching for a customer leaves only tables with a comanda, so no free one shows.
        Assert.DoesNotContain("Livre", await app.TelaAsync());
        await app.DigiteAsync("Mesa ou cliente:", "");

        await app.ToqueAsync("Lista");
        Assert.Contains("Mesa 2  ·  Bruno  ·  Ocupada  ·  R$ 55,00", await app.TelaAsync());
        // Table 1 gets an open comanda behind the app's back. It only shows after Atualizar is
        // tapped.
        ambiente.Sql("INSERT INTO ComandaC (NumeroComanda, Situacao, CodEmp, Tipo, Total, NomeComanda) VALUES ('1', 'O', 1, 'C', 9, 'Hugo')");
        await app.ToqueAsync("Atualizar");
        Assert.Contains("Mesa 1  ·  Hugo", await app.TelaAsync());

        ambiente.Sql("INSERT INTO ComandaC (NumeroComanda, Situacao, CodEmp, Tipo, Total, NomeComanda) VALUES ('3', 'O', 1, 'C', 9, 'Iris')");
        // No tap here: the board must refresh by itself. The test waits up to 15 seconds, checking
        // every 250 ms.
        for (var ate = DateTime.UtcNow.AddSeconds(15); !(await app.TelaAsync()).Contains("Iris") && DateTime.UtcNow < ate;)
            await Task.Delay(250);
        Assert.Contains("Mesa 3  ·  Iris", await app.TelaAsync());

        await app.ToqueAsync("Sair");
        Assert.IsType<LoginPage>(app.Host.Page);
        await app.EntrarAsync();
        // The list view picked earlier is kept after logging out and back in.
        Assert.Contains("(x) Lista", await app.TelaAsync());
    }

    [Fact]
    public async Task Abrir_mesa_livre_pede_o_cliente_e_a_ocupada_nao()
    {
        var app = await Aplicativo.AbrirAsync();
        await app.EntrarAsync();
        await app.ToqueMesaAsync("3");
        Assert.Equal("Nome do cliente", app.Dialogo.Title);
        // The name is typed with spaces around it to exercise how the name is entered.
        await app.RespondaAsync(" Gil ");
        Assert.Contains("== Seções ==", await app.TelaAsync());
        Assert.Contains("Mesa 3\n", await app.TelaAsync());

        await app.ToqueAsync("Voltar para mesas");
        await app.ToqueMesaAsync("2");
        // An occupied table already has a customer, so no dialog asks for one.
        Assert.Null(app.Host.Dialogs.Open);
        Assert.Contains("Mesa 2\n", await app.TelaAsync());
    }

    [Fact]
    public async Task Abrir_mesa_recusa_mesa_alem_das_configuradas()
    {
        // Table 8, above the six configured, shows on the board only because it has an open
        // comanda when the board loads.
        ambiente.Sql("INSERT INTO ComandaC (NumeroComanda, Situacao, CodEmp, Tipo, Total, NomeComanda) VALUES ('8', 'O', 1, 'C', 9, 'Hugo')");
        var app = await Aplicativo.AbrirAsync();
        await app.EntrarAsync();
        // The comanda is closed before the tap. Table 8 now has no comanda and lies outside the
        // configured count, so the app must refuse it.
        ambiente.Sql("UPDATE ComandaC SET Situacao = 'F' WHERE NumeroComanda = '8'");
        await app.ToqueMesaAsync("8");
        await app.AvisoAsync("Mesa fora da quantidade configurada.");

        Assert.IsType<MesasPage>(app.Host.Page);
    }

    [Fact]
    public async Task Secoes_lista_busca_e_pergunta_antes_de_descartar()
    {
        var app = await Aplicativo.AbrirAsync();
        await app.AbrirMesaAsync("2");
        var tela = await app.TelaAsync();
        Assert.Contains("Bebidas  ·  Seção 2\n", tela);
        Assert.Contains("Pizzas  ·  Seção 1  ·  Agregação disponível\n", tela);
        // The seed's Cozinha section is not meant for the app and must not be listed.
        Assert.DoesNotContain("Cozinha", tela);
        await app.DigiteAsync("Buscar:", "piz");
        Assert.DoesNotContain("Bebidas", await app.TelaAsync());

        await app.ToqueAsync("<Pedir conta>");
        Assert.Contains("== Conta da mesa ==", await app.TelaAsync());
        // Both pages open on top of the sections page, so going back returns to it.
        await app.Host.BackAsync();
        await app.ToqueAsync("<Resumo>");
        Assert.Contains("== Resumo do pedido ==", await app.TelaAsync());
        await app.Host.BackAsync();

        await app.ToqueAsync("Pizzas");
        await app.AdicionarAsync("Calabresa", "1");
        await app.ToqueAsync("Voltar para seções");
        await app.ToqueAsync("Voltar para mesas");
        // With an item in the order, leaving the table asks first. Cancelar keeps the order, and
        // Descartar drops it and returns to the board.
        Assert.Equal("Pedido em andamento", app.Dialogo.Title);
        await app.RespondaAsync("Cancelar");
        Assert.Contains("== Seções ==", await app.TelaAsync());
        await app.ToqueAsync("Voltar para mesas");
        await app.RespondaAsync("Descartar");
        Assert.IsType<MesasPage>(app.Host.Page);
    }

    [Fact]
    public async Task Produtos_adiciona_com_a_quantidade_e_soma_no_rodape()
    {
        var app = await Aplicativo.AbrirAsync();
        await app.DigiteAsync("Empresa:", "Filial");
        await app.AbrirMesaAsync("1");
        await app.ToqueAsync("Pizzas");
        var tela = await app.TelaAsync();
        // The branch's price list is used: 55, and no Mussarela.
        Assert.Contains("Calabresa  ·  R$ 55,00", tela);
        Assert.DoesNotContain("Mussarela", tela);

        await app.AdicionarAsync("Calabresa", "1,5");
        // 1.5 × 55 = 82.50.
        Assert.Contains("1 itens  ·  R$ 82,50", await app.TelaAsync());
        await app.AdicionarAsync("Calabresa", "0.5");
        // 0.5 × 55 = 27.50 more, for 110.00. The count is of lines, so a second line is added
        // rather than merged into the first.
        Assert.Contains("2 itens  ·  R$ 110,00", await app.TelaAsync());
    }

    [Fact]
    public async Task Agregar_junta_fracoes_pelo_preco_medio()
    {
        var app = await Aplicativo.AbrirAsync();
        await app.AbrirMesaAsync("1");
        await app.ToqueAsync("Pizzas");
        await app.ToqueAsync("<Agregar>");
        await app.ToqueAsync("Calabresa");
        await app.ToqueAsync("Mussarela");
        await app.ToqueAsync("Mussarela");
        // Three parts give (50 + 45 + 45) / 3 = 46.67.
        Assert.Contains("Fração: 1/3  ·  R$ 46,67", await app.TelaAsync());
        await app.ToqueAsync("Desfazer");
        // Undo removes the last part, leaving (50 + 45) / 2 = 47.50.
        Assert.Contains("Calabresa, Mussarela\nFração: 1/2  ·  R$ 47,50", await app.TelaAsync());

        await app.ToqueAsync("<Confirmar agregação>");
        // The fraction becomes two lines, one per product, whose totals add up to the average
        // price.
        Assert.Contains("2 itens  ·  R$ 47,50", await app.TelaAsync());
    }

    [Fact]
    public async Task Agregar_recusa_sem_produto()
    {
        var app = await Aplicativo.AbrirAsync();
        await app.AbrirMesaAsync("1");
        await app.ToqueAsync("Pizzas");
        await app.ToqueAsync("<Agregar>");
        await app.ToqueAsync("<Confirmar agregação>");
        await app.AvisoAsync("Selecione ao menos um produto.");

        // The refusal leaves the user on the aggregation page.
        Assert.Contains("== Agregar produtos ==", await app.TelaAsync());
    }

    [Fact]
    public async Task Complementos_e_observacao_mudam_o_item()
    {
        var app = await Aplicativo.AbrirAsync();
        await app.AbrirMesaAsync("1");
        await app.ToqueAsync("Pizzas");
        await app.AdicionarAsync("Calabresa", "2");
        await app.ToqueAsync("<Resumo>");
        await app.ToqueAsync("Calabresa");
        await app.RespondaAsync("Complementos e observação");
        var tela = await app.TelaAsync();
        Assert.Contains("Borda recheada  ·  R$ 10,00", tela);
        // Only the complements of the chosen product are offered; the drink's is not.
        Assert.DoesNotContain("Gelo", tela);

        await app.AdicionarAsync("Borda recheada", "1");
        await app.DigiteAsync("Observação:", "sem cebola ");
        await app.ToqueAsync("<Confirmar>");
        // (50 + 10) × 2 = 120. The observation's trailing space is trimmed, and the complement
        // text follows it.
        Assert.Contains("Calabresa  ·  R$ 120,00  ·  2 X R$ 60,00  ·  sem cebola  (1 X)Borda recheada", await app.TelaAsync());
    }

    [Fact]
    public async Task Resumo_altera_remove_e_finaliza_a_comanda()
    {
        var app = await Aplicativo.AbrirAsync();
        await app.AbrirMesaAsync("3");
        await app.ToqueAsync("Pizzas");
        await app.AdicionarAsync("Calabresa", "2");
        await app.AdicionarAsync("Mussarela", "1");
        await app.ToqueAsync("<Resumo>");
        // 2 × 50 + 45 = 145. The 10% fee is 14.50, and the total is 159.50.
        Assert.Contains("Serviço (10%)\nTotal\nR$ 145,00\nR$ 14,50\nR$ 159,50", await app.TelaAsync());

        await app.ToqueAsync("Calabresa");
        await app.RespondaAsync("Alterar quantidade");
        await app.RespondaAsync("1");
        await app.ToqueAsync("Mussarela");
        await app.RespondaAsync("Remover");
        // The first answer picks the action; the second confirms the removal.
        await app.RespondaAsync("Remover");
        Assert.Contains("Calabresa  ·  R$ 50,00  ·  1 X R$ 50,00", await app.TelaAsync());
        Assert.DoesNotContain("Mussarela", await app.TelaAsync());

        await app.ToqueAsync("<Finalizar comanda>");
        // The confirmation shows the order's total with the fee: 50 + 5 = 55.
        Assert.Equal("Mesa 3: R$ 55,00", app.Dialogo.Message);
        await app.RespondaAsync("Finalizar");
        Assert.IsType<MesasPage>(app.Host.Page);
        // After finishing, the board shows table 3 occupied by the customer given on opening.
        Assert.Contains("3  ·  Ocupada  ·  Gil  ·  R$ 55,00", await app.TelaAsync());
        Assert.Equal(["50|5|55|Gil"], ambiente.Sql("SELECT SubTotal, Taxa, Total, NomeComanda FROM ComandaC WHERE NumeroComanda = '3' AND Situacao = 'O'"));
        Assert.Equal(["Calabresa|1|50"], ambiente.Sql("SELECT d.NomeProduto, d.Quantidade, d.PrecoTotal FROM ComandaD d JOIN ComandaC c ON c.Codigo = d.CodComandaC WHERE c.NumeroComanda = '3' AND c.Situacao = 'O'"));
        // Exactly one print job exists, for the new comanda.
        Assert.Equal(["COMANDA|3"], ambiente.Sql("SELECT Tipo, NumeroComanda FROM ServidorImpressao"));
    }

    [Fact]
    public async Task Resumo_recusa_pedido_vazio()
    {
        var app = await Aplicativo.AbrirAsync();
        await app.AbrirMesaAsync("3");
        await app.ToqueAsync("<Resumo>");
        await app.ToqueAsync("<Finalizar comanda>");
        await app.AvisoAsync("Adicione produtos ao pedido.");

        // The empty order is refused before any write, so nothing is queued for printing.
        Assert.Empty(ambiente.Sql("SELECT * FROM ServidorImpressao"));
    }

    [Fact]
    public async Task Conta_mostra_a_comanda_e_pede_a_conta()
    {
        var app = await Aplicativo.AbrirAsync();
        await app.AbrirMesaAsync("2");
        await app.ToqueAsync("<Pedir conta>");
        var tela = await app.TelaAsync();
        // On the bill, quantities come from the database and show two decimals, unlike the order
        // summary.
        Assert.Contains("Calabresa  ·  R$ 50,00  ·  1,00 X R$ 50,00", tela);
        // These are the subtotal, the fee and the total of the seeded comanda for table 2.
        Assert.Contains("R$ 50,00\nR$ 5,00\nR$ 55,00", tela);

        await app.ToqueAsync("<Pedir conta>");
        // The first tap opened the bill page; this second tap, on that page's button, asks to send
        // it.
        Assert.Equal("Enviar conta da mesa 2?", app.Dialogo.Message);
        await app.RespondaAsync("Enviar");
        // Sending marks the table on the board and queues a CONTA print job.
        Assert.Contains("2  ·  Pediu conta  ·  Bruno", await app.TelaAsync());
        Assert.Equal(["CONTA|2"], ambiente.Sql("SELECT Tipo, NumeroComanda FROM ServidorImpressao"));
    }

    [Fact]
    public async Task Conta_recusa_com_itens_nao_enviados()
    {
        var app = await Aplicativo.AbrirAsync();
        await app.AbrirMesaAsync("2");
        await app.ToqueAsync("Pizzas");
        await app.AdicionarAsync("Calabresa", "1");
        await app.ToqueAsync("<Pedir conta>");
        await app.ToqueAsync("<Pedir conta>");
        // An item still only in the app's order blocks the request, so the comanda's flag stays
        // 'N'.
        await app.AvisoAsync("Finalize os itens do pedido antes de pedir a conta.");

        Assert.Equal(["N"], ambiente.Sql("SELECT PediuConta FROM ComandaC WHERE Codigo = 1"));
    }

    [Fact]
    public async Task Conta_avisa_mesa_sem_comanda_aberta()
    {
        var app = await Aplicativo.AbrirAsync();
        await app.AbrirMesaAsync("3");
        await app.ToqueAsync("<Pedir conta>");
        await app.AvisoAsync("Mesa nao encontrada ou com comandas abertas duplicadas.");
        // The bill page stays open after the alert, and going back returns to the sections page.
        Assert.IsType<ContaPage>(app.Host.Page);

        await app.Host.BackAsync();
        Assert.IsType<SecoesPage>(app.Host.Page);
    }
}
