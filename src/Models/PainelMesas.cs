/*
 * Builds, filters and updates in place the list of tables shown on the panel. Criar merges a fixed
 * range of numbered tables with the open tabs, matched through the key from Chave. Filtrar narrows
 * that list by state and search text. Sincronizar applies a result to a bound ObservableCollection
 * by inserting, moving, replacing and trimming items rather than rebuilding it.
 */
using System.Collections.ObjectModel;
using System.Globalization;

namespace Consumer.Models;

public static class PainelMesas
{
    /// <summary>
    /// Normalizes table numbers so "07" and "7" give the same key: integers are reprinted
    /// invariantly, and anything else is only trimmed.
    /// </summary>
    public static string Chave(string numero)
        => int.TryParse(numero, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n)
            ? n.ToString(CultureInfo.InvariantCulture)
            : numero.Trim();

    public static List<MesaPainel> Criar(int quantidade, IEnumerable<Mesa> abertas)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(quantidade);

        var comandasPorMesa = new Dictionary<string, Mesa>(StringComparer.OrdinalIgnoreCase);

        foreach (var comanda in abertas)
        {
            // Two open tabs with the same normalized number are rejected, since a panel row holds
            // one tab.
            if (!comandasPorMesa.TryAdd(Chave(comanda.Numero), comanda))
            {
                throw new InvalidOperationException($"Existem comandas abertas duplicadas para a mesa {comanda.Numero}.");
            }
        }

        var mesas = new List<MesaPainel>();

        // The keys "1" to quantidade match Chave's output for integers. Each matched tab is
        // removed, so the leftovers are tabs outside the range or with non-numeric numbers, and
        // these become extra rows.
        foreach (int i in Enumerable.Range(1, quantidade))
        {
            string numero = i.ToString(CultureInfo.InvariantCulture);

            mesas.Add(new MesaPainel(
                numero,
                comandasPorMesa.GetValueOrDefault(numero)));

            comandasPorMesa.Remove(numero);
        }

        mesas.AddRange(comandasPorMesa.Select(x => new MesaPainel(x.Key, x.Value)));

        // Numeric numbers sort first in numeric order; non-numeric ones get int.MaxValue and are
        // then ordered by text.
        return mesas
            .OrderBy(x => int.TryParse(x.Numero, out int n) ? n : int.MaxValue)
            .ThenBy(x => x.Numero, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    public static List<MesaPainel> Filtrar(IEnumerable<MesaPainel> mesas, FiltroMesa filtro, string? busca)
    {
        string texto = busca?.Trim() ?? "";

        return mesas
            .Where(x => filtro switch
            {
                FiltroMesa.Ocupadas => x.Comanda != null,
                FiltroMesa.Conta => x.Estado == EstadoMesa.Conta,
                _ => true
            })
            .Where(x => texto.Length == 0
                || x.Numero.Contains(texto, StringComparison.OrdinalIgnoreCase)
                || (x.Comanda?.Numero.Contains(texto, StringComparison.OrdinalIgnoreCase) ?? false)
                || x.Cliente.Contains(texto, StringComparison.CurrentCultureIgnoreCase))
            .ToList();
    }

    public static void Sincronizar(ObservableCollection<MesaPainel> destino, IReadOnlyList<MesaPainel> origem)
    {
        // For each position, the matching number is searched only at or after it, so items already
        // placed stay put.
        for (int posicao = 0; posicao < origem.Count; posicao++)
        {
            int atual = -1;

            for (int i = posicao; i < destino.Count; i++)
            {
                if (string.Equals(destino[i].Numero, origem[posicao].Numero, StringComparison.OrdinalIgnoreCase))
                {
                    atual = i;
                    break;
                }
            }

            if (atual < 0)
            {
                destino.Insert(posicao, origem[posicao]);
                continue;
            }

            // Moving keeps the existing item, and it is replaced only when record equality reports
            // a difference, which limits change notifications.
            if (atual != posicao) destino.Move(atual, posicao);
            if (destino[posicao] != origem[posicao]) destino[posicao] = origem[posicao];
        }

        // Items left past origem.Count matched no source row and are dropped from the end.
        while (destino.Count > origem.Count)
        {
            destino.RemoveAt(destino.Count - 1);
        }
    }
}
