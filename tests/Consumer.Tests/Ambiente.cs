using System.Globalization;
using System.Text.Json;
using MauiHost;
using Microsoft.Data.Sqlite;
using SqlServer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Consumer.Tests;

/// <summary>
/// The SQL Server stand-in with the app's schema and Dados.sql in a new folder, and preferences
/// in a file of that folder that point the app at it.
/// </summary>
public sealed class Ambiente : IDisposable
{
    public string Pasta { get; } = Directory.CreateTempSubdirectory("consumer-").FullName;
    public Server Servidor { get; }
    public string EnderecoServidor => $"127.0.0.1,{Servidor.Port}";
    public string Preferencias => Path.Combine(Pasta, "preferencias.json");

    public Ambiente(bool configurado = true)
    {
        Servidor = Server.Start(0, Pasta, "BancoGerencial", ["BancoGerencial.sql", "Dados.sql"]);
        if (configurado)
            File.WriteAllText(Preferencias, JsonSerializer.Serialize(new Dictionary<string, string>
            {
                ["ip_servidor"] = EnderecoServidor,
                ["banco_dados"] = "BancoGerencial"
            }));
        Environment.SetEnvironmentVariable("CONSUMER_PREFERENCES", Preferencias);
        FilePreferences.Install(Preferencias);
    }

    /// <summary>
    /// Runs SQL straight on the stand-in's SQLite file, to set up or check data; each row comes
    /// back as its values joined by "|".
    /// </summary>
    public List<string> Sql(string sql)
    {
        using var conexao = new SqliteConnection($"Data Source={Path.Combine(Pasta, "BancoGerencial.db")};Pooling=False");
        conexao.Open();
        using var comando = conexao.CreateCommand();
        comando.CommandText = sql;
        using var leitor = comando.ExecuteReader();
        var linhas = new List<string>();
        while (leitor.Read())
            linhas.Add(string.Join("|", Enumerable.Range(0, leitor.FieldCount).Select(i => Convert.ToString(leitor.GetValue(i), CultureInfo.InvariantCulture))));
        return linhas;
    }

    public void Dispose()
    {
        Servidor.Dispose();
        try { Directory.Delete(Pasta, true); } catch (IOException) { }
    }
}
