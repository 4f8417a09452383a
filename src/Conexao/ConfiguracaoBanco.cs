/*
 * Builds the SQL Server connection string from the server and database stored in the platform's
 * Preferences, and saves new values for them. Both async methods finish synchronously and return
 * completed tasks, and values saved by SalvarAsync are what later calls to
 * GetConnectionStringAsync read.
 */
using Microsoft.Data.SqlClient;

namespace Consumer.Conexao;
public sealed class ConfiguracaoBanco
{
    public const string BancoPadrao = "BancoGerencial";
    private const string SenhaPadrao = "<DATABASE_PASSWORD>";

    public string Servidor =>
        Preferences.Default.Get(
            "ip_servidor",
            Preferences.Default.Get("IP", "127.0.0.1"));

    public string Banco =>
        Preferences.Default.Get(
            "banco_dados",
            Preferences.Default.Get("Banco", BancoPadrao));

    public string Usuario => "sa";

    public bool Encrypt => false;

    public bool TrustServerCertificate => true;

    public Task<string> GetConnectionStringAsync()
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(Servidor);
        ArgumentException.ThrowIfNullOrWhiteSpace(Banco);

        string servidorFinal =
            Servidor.Contains(',') ||
            Servidor.Contains('\\')
                ? Servidor
                : $"{Servidor},1433";

        SqlConnectionStringBuilder builder = new()
        {
            DataSource = servidorFinal,
            InitialCatalog = Banco,
            UserID = Usuario,
            Password = SenhaPadrao,
            Encrypt = Encrypt,
            TrustServerCertificate = TrustServerCertificate,
            ConnectTimeout = 15,
            PersistSecurityInfo = false,
            ApplicationName = "Consumer"
        };

        return Task.FromResult(builder.ConnectionString);
    }

    public Task SalvarAsync(string servidor, string banco)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(servidor);
        ArgumentException.ThrowIfNullOrWhiteSpace(banco);

        // Values are trimmed before saving, so " srv " is read back as "srv".
        Preferences.Default.Set("ip_servidor", servidor.Trim());
        Preferences.Default.Set("banco_dados", banco.Trim());

        return Task.CompletedTask;
    }
}
