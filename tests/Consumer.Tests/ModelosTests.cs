/*
 * Unit tests for the order models that run without a server. They cover item and service-fee
 * rounding, splitting a fraction across products, and building, filtering and syncing the table
 * board. They also cover parsing typed quantities. The two helpers fill every field a case does
 * not vary, so each test only states the values it checks.
 */
using System.Collections.ObjectModel;
using Consumer.Models;

namespace Consumer.Tests;

public class ModelosTests
{
    /// <summary>
    /// The code doubles as the name suffix, so products built with different codes stay distinct.
    /// </summary>
    static Produto Produto(decimal preco, int codigo = 1) => new(codigo, "P" + codigo, preco, "UN", 0);

    /// <summary>
    /// Every comanda gets code 1 and total 10, so cases differ only by number, customer and whether
    /// the bill was asked for.
    /// </summary>
    static Mesa Comanda(string numero, string cliente = "", bool pediuConta = false) => new(1, numero, cliente, 10, pediuConta);

    [Fact]
    public void PedidoItem_soma_complementos_ao_unitario_e_arredonda_o_total()
    {
        var item = new PedidoItem
        {
            Produto = Produto(3m),
            Quantidade = 3,
            Complementos = [new Adicional(new Complemento(1, "Borda", 0.335m), 1)]
        };

        // The complement's price, times its quantity 1, is added to the product's 3.
        Assert.Equal(3.335m, item.Unitario);
        // 3 × 3.335 = 10.005, which rounds to 10.01, so halves round away from zero; rounding to
        // even would give 10.00.
        Assert.Equal(10.01m, item.Total);
        Assert.Equal("(1 X)Borda", item.TextoComplementos);
        item.AjusteArredondamento = -0.01m;
        // The adjustment is added after rounding: 10.01 − 0.01 = 10.00.
        Assert.Equal(10.00m, item.Total);
    }

    [Fact]
    public void Sessao_Taxa_arredonda_o_percentual_sobre_o_subtotal()
    {
        var sessao = new Sessao { Parametros = new Parametros(10, 10, false) };
        sessao.Pedido.Add(new PedidoItem { Produto = Produto(87.35m) });

        // 10% of 87.35 is 8.735, rounded away from zero to 8.74.
        Assert.Equal(8.74m, sessao.Taxa);
    }

    [Fact]
    public void Agregar_divide_a_quantidade_e_acerta_o_total_no_preco_medio()
    {
        // Three products priced 10, 10 and 10.01 become one unit made of three thirds.
        var itens = Pedidos.Agregar([Produto(10m, 1), Produto(10m, 2), Produto(10.01m, 3)]);

        Assert.Equal(1m, itens.Sum(x => x.Quantidade));
        // The parts together cost the average price: 30.01 / 3 = 10.0033…, which rounds to 10.00.
        Assert.Equal(Math.Round(30.01m / 3, 2, MidpointRounding.AwayFromZero), itens.Sum(x => x.Total));
        Assert.Equal(0m, itens[0].AjusteArredondamento);
        // An empty selection throws instead of dividing by zero.
        Assert.Throws<InvalidOperationException>(() => Pedidos.Agregar([]));
    }

    [Fact]
    public void Criar_monta_as_mesas_configuradas_e_as_comandas_de_fora()
    {
        var painel = PainelMesas.Criar(3, [Comanda("07", "Ana"), Comanda("2", "Bia")]);

        // Tables 1 to 3 come from the configured count, and "07" is added as "7" after them, since
        // it lies outside that count.
        Assert.Equal(["1", "2", "3", "7"], painel.Select(x => x.Numero));
        // Comanda "2" falls inside the count, so table 2 is marked occupied rather than added
        // twice.
        Assert.Equal([EstadoMesa.Livre, EstadoMesa.Ocupada, EstadoMesa.Livre, EstadoMesa.Ocupada], painel.Select(x => x.Estado));
        Assert.Equal("Ana", painel[3].Cliente);
        // "7" and "07" end up as the same table, so the duplicate is refused.
        Assert.Throws<InvalidOperationException>(() => PainelMesas.Criar(3, [Comanda("7"), Comanda("07")]));
    }

    [Fact]
    public void Filtrar_por_estado_e_por_busca()
    {
        var painel = PainelMesas.Criar(12, [Comanda("2", "Bruno"), Comanda("5", "Carla", pediuConta: true)]);

        // Both null and an empty search mean no search.
        Assert.Equal(12, PainelMesas.Filtrar(painel, FiltroMesa.Todas, null).Count);
        Assert.Equal(["2", "5"], PainelMesas.Filtrar(painel, FiltroMesa.Ocupadas, "").Select(x => x.Numero));
        Assert.Equal(["5"], PainelMesas.Filtrar(painel, FiltroMesa.Conta, null).Select(x => x.Numero));
        // The search is trimmed, then matched against the number: of tables 1 to 12, only those
        // containing "1" remain.
        Assert.Equal(["1", "10", "11", "12"], PainelMesas.Filtrar(painel, FiltroMesa.Todas, " 1 ").Select(x => x.Numero));
        // The customer's name is matched regardless of case.
        Assert.Equal(["5"], PainelMesas.Filtrar(painel, FiltroMesa.Todas, "carla").Select(x => x.Numero));
    }

    [Fact]
    public void Sincronizar_deixa_o_destino_igual_a_origem()
    {
        var destino = new ObservableCollection<MesaPainel>(PainelMesas.Criar(4, [Comanda("3")]));
        // The source drops table 2 and is reversed. The destination must therefore gain table 5,
        // lose table 2, change tables 1 and 3, and be reordered.
        var origem = PainelMesas.Criar(5, [Comanda("1", "Ana")]).Where(x => x.Numero != "2").Reverse().ToList();

        PainelMesas.Sincronizar(destino, origem);

        Assert.Equal(origem, destino);
    }

    [Theory]
    [InlineData("1,5", true, 1.5)]
    [InlineData("2.25", true, 2.25)]
    [InlineData("0", false, 0)]
    [InlineData("-1", false, 0)]
    [InlineData("1.000,5", false, 0)]
    public void Quantidade_aceita_virgula_e_ponto_e_recusa_zero_e_sinais(string texto, bool valida, decimal esperado)
    {
        // Both decimal separators are accepted, but a number with a thousands separator, zero or a
        // sign is refused.
        Assert.Equal(valida, Valores.Quantidade(texto, out var valor));
        if (valida) Assert.Equal(esperado, valor);
    }
}
