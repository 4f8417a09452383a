// Stands in for SQL Server: listens on 127.0.0.1, logs clients in to DIR/NAME.db and runs their
// SQL batches, sp_executesql calls and transactions on SQLite.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServer;

public sealed class Server : IDisposable
{
    readonly TcpListener listener;
    readonly string data;

    public int Port { get; }

    Server(int port, string data)
    {
        this.data = data;
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>
    /// Creates DIR/DATABASE.db if needed, runs the scripts in it, and listens on the port (0 takes a
    /// free one).
    /// </summary>
    public static Server Start(int port, string data, string database, IEnumerable<string> scripts)
    {
        Directory.CreateDirectory(data);
        using (var connection = new SqliteConnection(ConnectionString(data, database, SqliteOpenMode.ReadWriteCreate)))
        {
            connection.Open();
            foreach (var script in scripts)
            {
                using var command = connection.CreateCommand();
                command.CommandText = TSql.ToSqlite(File.ReadAllText(script));
                command.ExecuteNonQuery();
            }
        }
        var server = new Server(port, data);
        _ = server.AcceptAsync();
        return server;
    }

    internal static string ConnectionString(string data, string database, SqliteOpenMode mode) =>
        new SqliteConnectionStringBuilder { DataSource = Path.Combine(data, database + ".db"), Mode = mode, Pooling = false }.ToString();

    async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(); }
            catch (Exception e) when (e is SocketException or ObjectDisposedException) { return; }
            _ = new Session(client, data).RunAsync();
        }
    }

    public void Dispose() => listener.Stop();
}

sealed class Session(TcpClient client, string data)
{
    SqliteConnection? db;
    SqliteTransaction? transaction;
    long transactionId;

    public async Task RunAsync()
    {
        using var _ = client;
        var tds = new TdsStream(client.GetStream());
        try
        {
            while (await tds.ReadMessageAsync() is var (type, message))
            {
                var reply = new Tokens();
                switch (type)
                {
                    case 0x12: await tds.WriteMessageAsync(PreLogin()); continue;
                    case 0x10: Login(message, reply); break;
                    case 0x01: Batch(message, reply); break;
                    case 0x03: Rpc(message, reply); break;
                    case 0x0E: Transaction(message, reply); break;
                    default: throw new NotSupportedException($"TDS message 0x{type:X2}");
                }
                await tds.WriteMessageAsync(reply.ToArray());
            }
        }
        finally
        {
            transaction?.Dispose();
            db?.Dispose();
        }
    }

    /// <summary>Version, no encryption at all (NOT_SUP), no instance, no MARS.</summary>
    static byte[] PreLogin()
    {
        byte[][] options = [[16, 0, 0, 0, 0, 0], [0x02], [0x00], [], [0x00]];
        var reply = new List<byte>();
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            reply.AddRange([(byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length]);
            offset += options[i].Length;
        }
        reply.Add(0xFF);
        foreach (var option in options) reply.AddRange(option);
        return [.. reply];
    }

    void Login(byte[] message, Tokens reply)
    {
        string Field(int at) => Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, at), BitConverter.ToUInt16(message, at + 2) * 2);
        var database = Field(68);
        // The login's user name and password are never checked here, unlike SQL Server; only a
        // database file that exists is needed.
        if (database.Length == 0 || !File.Exists(Path.Combine(data, database + ".db")))
        {
            reply.ErrorMessage(4060, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.");
            reply.Done(Tokens.Error);
            return;
        }
        db = new SqliteConnection(Server.ConnectionString(data, database, SqliteOpenMode.ReadWrite));
        db.Open();
        reply.EnvChange(1, database, "master");
        reply.EnvChangeBytes(7, Tokens.Collation, []);
        reply.EnvChange(4, BitConverter.ToInt32(message, 8).ToString(), "4096");
        reply.LoginAck();
        reply.Done(0);
    }

    static BinaryReader Reader(byte[] message)
    {
        var reader = new BinaryReader(new MemoryStream(message));
        // ALL_HEADERS: its total length counts its own four bytes.
        reader.BaseStream.Position = reader.ReadUInt32();
        return reader;
    }

    void Batch(byte[] message, Tokens reply)
    {
        var reader = Reader(message);
        var sql = Encoding.Unicode.GetString(reader.ReadBytes(message.Length - (int)reader.BaseStream.Position));
        Execute(sql, [], reply, false);
    }

    /// <summary>sp_executesql: the statement, its parameter list, then the parameters by name.</summary>
    void Rpc(byte[] message, Tokens reply)
    {
        var reader = Reader(message);
        // SqlClient names sp_executesql by its procedure id, 10.
        if (reader.ReadUInt16() != 0xFFFF || reader.ReadUInt16() != 10) throw new NotSupportedException("Only sp_executesql is served.");
        reader.ReadUInt16();
        var parameters = new List<(string Name, object? Value)>();
        while (reader.BaseStream.Position < message.Length)
        {
            var name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
            reader.ReadByte();
            parameters.Add((name, Value(reader)));
        }
        Execute((string)parameters[0].Value!, parameters.Skip(2), reply, true);
    }

    /// <summary>nvarchar, int and decimal values, as SqlClient sends them.</summary>
    static object? Value(BinaryReader reader)
    {
        var type = reader.ReadByte();
        switch (type)
        {
            case 0xE7:
                reader.ReadBytes(2 + 5);
                var length = reader.ReadUInt16();
                return length == 0xFFFF ? null : Encoding.Unicode.GetString(reader.ReadBytes(length));
            case 0x26:
                reader.ReadByte();
                return reader.ReadByte() switch
                {
                    0 => null,
                    4 => (long)reader.ReadInt32(),
                    _ => reader.ReadInt64()
                };
            case 0x6A or 0x6C:
                reader.ReadBytes(2);
                var scale = reader.ReadByte();
                var count = reader.ReadByte();
                if (count == 0) return null;
                var positive = reader.ReadByte() == 1;
                var magnitude = new byte[16];
                reader.Read(magnitude, 0, count - 1);
                var value = new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), !positive, scale);
                // Bound as a real, so SQLite stores and adds it as a number.
                return (double)value;
            // Any other parameter type ends the session here, where SQL Server accepts every TDS
            // type.
            default:
                throw new NotSupportedException($"TDS type 0x{type:X2}");
        }
    }

    void Execute(string sql, IEnumerable<(string Name, object? Value)> parameters, Tokens reply, bool rpc)
    {
        byte inner = rpc ? (byte)0xFF : (byte)0xFD;
        int affected = 0;
        try
        {
            using var command = db!.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = TSql.ToSqlite(sql);
            foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            using var reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0) continue;
                var names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
                var rows = new List<object?[]>();
                while (reader.Read())
                    rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray());
                reply.Result(names, rows);
                reply.Done(Tokens.More | Tokens.Count, rows.Count, inner);
            } while (reader.NextResult());
            affected = Math.Max(reader.RecordsAffected, 0);
        }
        catch (SqliteException e)
        {
            // Every SQLite error reaches the client as number 50000, severity 16, with SQLite's
            // own message, not the number SQL Server would raise.
            reply.ErrorMessage(50000, 16, e.Message);
            reply.Done(Tokens.Error, 0, rpc ? (byte)0xFE : (byte)0xFD);
            return;
        }
        if (rpc) reply.ReturnStatus(0);
        reply.Done(Tokens.Count, affected, rpc ? (byte)0xFE : (byte)0xFD);
    }

    /// <summary>Begin (5), commit (7) and rollback (8), each told back with its ENVCHANGE.</summary>
    void Transaction(byte[] message, Tokens reply)
    {
        var request = Reader(message).ReadUInt16();
        var id = BitConverter.GetBytes(request == 5 ? ++transactionId : transactionId);
        switch (request)
        {
            case 5:
                // The isolation level and transaction name that follow the request type are not
                // read, so SQLite's default transaction begins whatever level was asked for.
                transaction = db!.BeginTransaction();
                reply.EnvChangeBytes(8, id, []);
                break;
            case 7 or 8:
                if (request == 7) transaction?.Commit();
                else transaction?.Rollback();
                transaction?.Dispose();
                transaction = null;
                reply.EnvChangeBytes((byte)(request == 7 ? 9 : 10), [], id);
                break;
            default:
                // Save points and the other transaction requests end the session here, while SQL
                // Server serves them.
                throw new NotSupportedException($"Transaction request {request}");
        }
        reply.Done(0);
    }
}
