/*
 * Opens a SQL Server connection from the string ConfiguracaoBanco builds and returns it already
 * open, so the caller owns it and must dispose it.
 */
using Microsoft.Data.SqlClient;
namespace Consumer.Conexao;
public sealed class Conexao
{
    private readonly ConfiguracaoBanco configuracao;

    public Conexao(ConfiguracaoBanco configuracao)
    {
        this.configuracao = configuracao;
    }

    public async Task<SqlConnection> ConectarAsync(
        CancellationToken cancellationToken = default)
    {
        string connectionString =
            await configuracao.GetConnectionStringAsync();

        SqlConnection connection = new(connectionString);

        try
        {
            await connection.OpenAsync(cancellationToken);

            return connection;
        }
        catch
        {
            // If opening fails or is cancelled, the connection is disposed before the exception is
            // rethrown, so no half-made connection is left behind.
            await connection.DisposeAsync();
            throw;
        }
    }
}
