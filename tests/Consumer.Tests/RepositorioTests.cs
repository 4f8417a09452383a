using Consumer.Dao;
using Consumer.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Consumer.Tests;

/// <summary>ConsumerRepository as MauiProgram wires it, on the SQL Server stand-in.</summary>
public sealed class RepositorioTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so the preferences file already exists
    /// when CreateMauiApp below reads it.
    /// </summary>
    readonly Ambiente ambiente = new();
    readonly ConsumerRepository repositorio;

    public RepositorioTests() =>
        repositorio = MauiProgram.CreateMauiApp().Services.GetRequiredService<ConsumerRepository>();

    public void Dispose() => ambiente.Dispose();

    static Produto Calabresa => new(10, "Calabresa", 50m, "UN", 20m);

    Sessao Sessao(string mesa, params PedidoItem[] itens)
    {
        // Parametros(6, 10, false) allows tables 1 to 6 with a 10% fee. The user's third value,
        // "7", is what later appears as CodVendedor.
        var sessao = new Sessao
        {
            Empresa = new Empresa(1, "Central"),
            Usuario = new Usuario(1, "ana", "7"),
            Parametros = new Parametros(6, 10, false),
            Mesa = mesa,
            Cliente = "Gil"
        };
        foreach (var item in itens) sessao.Pedido.Add(item);
        return sessao;
    }

    [Fact]
    public async Task Empresas_e_login()
    {
        Assert.Equal([new Empresa(1, "Central"), new Empresa(2, "Filial")], await repositorio.EmpresasAsync());
        Assert.Equal(new Usuario(1, "ana", "7"), await repositorio.LoginAsync("ana", "senha1"));
        // A wrong password gives null rather than an exception.
        Assert.Null(await repositorio.LoginAsync("ana", "senha2"));
    }

    [Fact]
    public async Task Parametros_da_empresa()
    {
        Assert.Equal(new Parametros(6, 10, true), await repositorio.ParametrosAsync(1));
        Assert.Equal(new Parametros(4, 12.5m, true), await repositorio.ParametrosAsync(2));
        // A company with no parameter rows throws, and the message names the missing parameter.
        var erro = await Assert.ThrowsAsync<InvalidOperationException>(() => repositorio.ParametrosAsync(3));
        Assert.Contains("QUANTIDADE_MESA_APRESENTAR_COMANDA_CONSUMER", erro.Message);

        // PedeCliente follows the NomeConsumidorComanda column: 'N' makes it false.
        ambiente.Sql("UPDATE Parametros_tb SET NomeConsumidorComanda = 'N'");
        Assert.False((await repositorio.ParametrosAsync(1)).PedeCliente);
    }

    [Fact]
    public async Task Mesas_sao_as_comandas_abertas_da_empresa()
    {
        Assert.Equal(
            [new Mesa(1, "2", "Bruno", 55m, false), new Mesa(2, "5", "Carla", 14.3m, true)],
            await repositorio.MesasAsync(1));
    }

    [Fact]
    public async Task Cardapio_mostra_so_o_que_vai_ao_app_com_os_precos_da_empresa()
    {
        // Only sections meant for the app are returned, ordered by name, not by code.
        Assert.Equal([new Secao(2, "Bebidas", false), new Secao(1, "Pizzas", true)], await repositorio.SecoesAsync());
        Assert.Equal(["Calabresa 50", "Mussarela 45"], (await repositorio.ProdutosAsync(1, 1)).Select(x => $"{x.Nome} {x.Preco:0.##}"));
        // The second argument is the company: the branch prices Calabresa at 55 and does not sell
        // Mussarela.
        Assert.Equal(["Calabresa 55"], (await repositorio.ProdutosAsync(1, 2)).Select(x => $"{x.Nome} {x.Preco:0.##}"));
        // Complements are looked up per product code: 10 is the pizza and 20 the drink.
        Assert.Equal(["Borda recheada"], (await repositorio.ComplementosAsync(10)).Select(x => x.Nome));
        Assert.Equal(["Gelo e limao"], (await repositorio.ComplementosAsync(20)).Select(x => x.Nome));
    }

    [Fact]
    public async Task Finalizar_abre_comanda_na_mesa_livre()
    {
        var borda = new Adicional(new Complemento(1, "Borda recheada", 10m), 1);
        await repositorio.FinalizarAsync(Sessao("1",
            new PedidoItem { Produto = Calabresa, Quantidade = 2 },
            new PedidoItem { Produto = new Produto(20, "Refrigerante", 6.5m, "UN", 3m), Quantidade = 1.5m, Observacao = "gelo", Complementos = [borda] }));

        // Here 2 × 50 = 100, and (6.5 + 10 for the complement) × 1.5 = 24.75, so the subtotal is
        // 124.75. The fee is 12.475, rounded to 12.48, and the total is 137.23. A free table gets
        // a new comanda, code 6, at sequence 1.
        Assert.Equal(["6|124.75|12.48|137.23|Gil|7|1"],
            ambiente.Sql("SELECT Codigo, SubTotal, Taxa, Total, NomeComanda, CodVendedor, Sequencia FROM ComandaC WHERE NumeroComanda = '1' AND Situacao = 'O'"));
        // Items are numbered from 1. A missing observation or complement is stored as an empty
        // string.
        Assert.Equal(["1|2|50|100|1||", "2|1.5|16.5|24.75|1|gelo|(1 X)Borda recheada"],
            ambiente.Sql("SELECT Iten, Quantidade, PrecoVenda, PrecoTotal, Sequencia, ObservacaoItem, Complemento FROM ComandaD WHERE CodComandaC = 6 ORDER BY Iten"));
        // One print job of type COMANDA is queued for the new comanda.
        Assert.Equal(["6|COMANDA|1|1"], ambiente.Sql("SELECT CodComandaC, Tipo, Sequencia, NumeroComanda FROM ServidorImpressao"));
    }

    [Fact]
    public async Task Finalizar_acrescenta_na_comanda_aberta()
    {
        await repositorio.FinalizarAsync(Sessao("2", new PedidoItem { Produto = new Produto(11, "Mussarela", 45m, "UN", 18m) }));

        // The open comanda of table 2 held 50. Adding 45 gives 95, a fee of 9.5 and 104.5, and the
        // sequence goes up to 2 for this round.
        Assert.Equal(["95|9.5|104.5|2"], ambiente.Sql("SELECT SubTotal, Taxa, Total, Sequencia FROM ComandaC WHERE Codigo = 1"));
        // The new line gets item number 3 and carries the round's sequence 2.
        Assert.Equal(["3|2|Mussarela"], ambiente.Sql("SELECT Iten, Sequencia, NomeProduto FROM ComandaD WHERE CodComandaC = 1 AND CodProduto = 11"));
        Assert.Equal(["COMANDA|2"], ambiente.Sql("SELECT Tipo, Sequencia FROM ServidorImpressao WHERE CodComandaC = 1"));
    }

    [Fact]
    public async Task Finalizar_recusa_pedido_vazio_e_mesa_fora_do_limite()
    {
        await Assert.ThrowsAsync<InvalidOperationException>(() => repositorio.FinalizarAsync(Sessao("1")));
        // Table 7 is above the six tables allowed, so it is refused before anything is written.
        var erro = await Assert.ThrowsAsync<InvalidOperationException>(() => repositorio.FinalizarAsync(Sessao("7", new PedidoItem { Produto = Calabresa })));
        Assert.Equal("Mesa fora do limite configurado.", erro.Message);
        // Neither refusal leaves a print job behind.
        Assert.Empty(ambiente.Sql("SELECT * FROM ServidorImpressao"));
    }

    [Fact]
    public async Task Conta_agrupa_as_linhas_da_comanda()
    {
        var conta = await repositorio.ContaAsync(1, "2");

        Assert.Equal((50m, 5m, 55m), (conta.Subtotal, conta.Taxa, conta.Total));
        // Lines with no observation or complement come back as empty strings, not null.
        Assert.Equal([new ContaLinha("Calabresa", 1m, 50m, 50m, "", "")], conta.Itens);
    }

    [Fact]
    public async Task Pedir_conta_marca_a_comanda_e_manda_imprimir()
    {
        await repositorio.PedirContaAsync(1, "2");

        Assert.Equal(["S"], ambiente.Sql("SELECT PediuConta FROM ComandaC WHERE Codigo = 1"));
        Assert.Equal(["1|CONTA|2"], ambiente.Sql("SELECT CodComandaC, Tipo, NumeroComanda FROM ServidorImpressao"));
        // Table 1 has no open comanda, so asking for its bill throws.
        await Assert.ThrowsAsync<InvalidOperationException>(() => repositorio.PedirContaAsync(1, "1"));
    }
}
