/*
 * Reads and writes open tabs in a SQL Server database: ComandaC rows are the tab headers and
 * ComandaD rows are their items. Each read opens its own connection through the shared Conexao
 * object, runs one parameterized query and turns each row into a model using the small converters.
 * FinalizarAsync and PedirContaAsync work inside a serializable transaction. They first lock the
 * open header row, then change the tab and add a row to ServidorImpressao. They commit at the end,
 * or roll back and rethrow on any failure.
 */
using Consumer.Conexao;
using Consumer.Models;
using Microsoft.Data.SqlClient;
namespace Consumer.Dao;
public sealed class ConsumerRepository
{
	/// <summary>
	/// Connection factory; every operation opens and disposes its own connection, so no connection
	/// stays open between calls.
	/// </summary>
	Conexao.Conexao conexao;
	public ConsumerRepository(Conexao.Conexao conexao) { this.conexao = conexao; }
	/// <summary>
	/// Decimal parameters are pinned to precision 18, scale 6, so a money value such as 12.5 is
	/// sent as decimal(18,6) instead of a type inferred from its digits.
	/// </summary>
	static SqlCommand Command(SqlConnection connection, SqlTransaction? transaction, string sql, params(string name,object value)[] args)
	{
		var c = new SqlCommand(sql, connection, transaction);
		foreach (var a in args)
		{
			var p = c.Parameters.AddWithValue(a.name, a.value);
			if (a.value is decimal) { p.Precision = 18; p.Scale = 6; }
		}
		return c;
	}
	/// <summary>
	/// Reads every row into the list before the reader and connection are disposed; no rows gives
	/// an empty list, not null.
	/// </summary>
	async Task<List<T>> Query<T>(string sql, Func<SqlDataReader, T> map, params (string,object)[] args)
	{
		using var connection = await conexao.ConectarAsync();
		using var command = Command(connection, null, sql, args);
		using var reader = await command.ExecuteReaderAsync();
		var result = new List<T>();
		while (await reader.ReadAsync()) result.Add(map(reader));
		return result;
	}
	/// <summary>
	/// NULL becomes an empty string, and invariant culture keeps a decimal 1.5 as "1.5" whatever
	/// the machine locale is.
	/// </summary>
	static string Text(SqlDataReader r, int i) => r.IsDBNull(i) ? "" : Convert.ToString(r.GetValue(i), System.Globalization.CultureInfo.InvariantCulture) ?? "";
	/// <summary>
	/// Has no NULL check, so reading a NULL column here throws.
	/// </summary>
	static int Int(SqlDataReader r,int i)=>Convert.ToInt32(r.GetValue(i), System.Globalization.CultureInfo.InvariantCulture);
	/// <summary>
	/// NULL money columns read as 0.
	/// </summary>
	static decimal Money(SqlDataReader r,int i)=>r.IsDBNull(i)?0:Convert.ToDecimal(r.GetValue(i), System.Globalization.CultureInfo.InvariantCulture);
	/// <summary>
	/// Succeeds if a connection can be opened; otherwise the exception from ConectarAsync
	/// propagates.
	/// </summary>
	public async Task TestarAsync(){using var c=await conexao.ConectarAsync();}
	public Task<List<Empresa>> EmpresasAsync()=>Query("SELECT Codigo, NomeReduzido FROM Empresa WHERE Inativo = 'N' ORDER BY Codigo ASC",r=>new Empresa(Int(r,0),Text(r,1)));
	/// <summary>
	/// Returns null when no row matches; a missing CodVendedor becomes an empty string.
	/// </summary>
	public async Task<Usuario?> LoginAsync(string usuario,string senha)=>(await Query("SELECT TOP (1) Codigo, Usuario, ISNULL(CodVendedor, '') FROM Usuario WHERE Usuario = @usuario AND Senha = @senha",r=>new Usuario(Int(r,0),Text(r,1),Text(r,2)),("@usuario",usuario),("@senha",senha))).FirstOrDefault();
	public async Task<Parametros> ParametrosAsync(int empresa)
	{
		// NULL parameter values arrive as "0".
		var values = await Query("SELECT Parametro, ISNULL(Valor, '0') FROM ParametroDinamico WHERE CodEmp = @empresa AND Parametro IN ('QUANTIDADE_MESA_APRESENTAR_COMANDA_CONSUMER','TAXA_SERVICO_CONSUMER')",r=>(Text(r,0),Text(r,1)),("@empresa",empresa));
		decimal Get(string key)
		{
			// When a key repeats, the last row wins; when it is absent, the default tuple gives
			// null and "0" is used, so the value is 0.
			var raw = values.LastOrDefault(x=>x.Item1==key).Item2 ?? "0";
			// Commas become dots, so "10,5" and "10.5" both parse to 10.5; thousands separators
			// are not allowed, so "1.000,00" turns into "1.000.00" and throws.
			if(!decimal.TryParse(raw.Replace(',', '.'), System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out var v)) throw new InvalidOperationException("Parametro invalido: " + key);
			return v;
		}
		var nomeConsumer = await Query("SELECT TOP (1) ISNULL(NomeConsumidorComanda, 'N') FROM Parametros_tb", r => Text(r,0));
		// The cast truncates the table count, so "12.9" gives 12; the name flag is true only for
		// exactly "S", and no row gives false.
		return new Parametros((int)Get("QUANTIDADE_MESA_APRESENTAR_COMANDA_CONSUMER"),Get("TAXA_SERVICO_CONSUMER"),nomeConsumer.FirstOrDefault()=="S");
	}
	/// <summary>
	/// Only open tabs (Tipo 'C', Situacao 'O') are listed; a NULL PediuConta counts as not
	/// requested.
	/// </summary>
	public Task<List<Mesa>> MesasAsync(int empresa)=>Query("SELECT Codigo, NumeroComanda, NomeComanda, Total, ISNULL(PediuConta,'N') FROM ComandaC WHERE Tipo='C' AND Situacao='O' AND CodEmp=@empresa ORDER BY NumeroComanda",r=>new Mesa(Int(r,0),Text(r,1),Text(r,2),Money(r,3),Text(r,4)=="S"),("@empresa",empresa));
	/// <summary>
	/// Lists only sections that have at least one product with BotaoConsumer = 'S'; DISTINCT merges
	/// the rows repeated by the join.
	/// </summary>
	public Task<List<Secao>> SecoesAsync()=>Query("SELECT DISTINCT sec.Codigo, sec.Descricao, ISNULL(sec.AgregaProduto,'N') FROM Produto prd INNER JOIN Secao sec ON prd.CodSecao=sec.Codigo WHERE prd.BotaoConsumer='S' ORDER BY sec.Descricao",r=>new Secao(Int(r,0),Text(r,1),Text(r,2)=="S"));
	/// <summary>
	/// The inner join drops products that have no price row for this company.
	/// </summary>
	public Task<List<Produto>> ProdutosAsync(int secao,int empresa)=>Query("SELECT prod.Codigo, prod.DescricaoConsumer, PrecoVenda, prod.Unidade, pre.PrecoCusto FROM Produto prod INNER JOIN ProdutoPreco pre ON prod.Codigo=pre.CodProduto WHERE prod.CodSecao=@secao AND pre.CodEmp=@empresa AND prod.BotaoConsumer='S' ORDER BY prod.Descricao",r=>new Produto(Int(r,0),Text(r,1),Money(r,2),Text(r,3),Money(r,4)),("@secao",secao),("@empresa",empresa));
	/// <summary>
	/// Complements come from the product's section; an unknown product makes the subquery NULL, so
	/// the list is empty.
	/// </summary>
	public Task<List<Complemento>> ComplementosAsync(int produto)=>Query("SELECT Codigo, Descricao, PrecoVenda FROM ComplementoProduto WHERE CodSecao=(SELECT CodSecao FROM Produto WHERE Codigo=@produto) ORDER BY Descricao",r=>new Complemento(Int(r,0),Text(r,1),Money(r,2)),("@produto",produto));
	public async Task<Conta> ContaAsync(int empresa,string mesa)
	{
		var totals=await Query("SELECT Subtotal, Taxa, Total FROM ComandaC WHERE CodEmp=@empresa AND NumeroComanda=@mesa AND Tipo='C' AND Situacao='O'",r=>(Money(r,0),Money(r,1),Money(r,2)),("@empresa",empresa),("@mesa",mesa));
		// Zero or several open headers stop the call before any lines are read.
		if(totals.Count!=1) throw new InvalidOperationException("Mesa nao encontrada ou com comandas abertas duplicadas.");
		// Lines equal in product, price, note and complement are merged: two lines of 2 and 1
		// units at 5.00 become 3 units totaling 15.00.
		var lines=await Query("SELECT d.NomeProduto, SUM(d.Quantidade), d.PrecoVenda, SUM(d.PrecoTotal), d.ObservacaoItem, d.Complemento\nFROM ComandaD d INNER JOIN ComandaC c ON c.Codigo=d.CodComandaC\nWHERE c.CodEmp=@empresa AND c.NumeroComanda=@mesa AND c.Tipo='C' AND c.Situacao='O'\nGROUP BY d.CodProduto, d.NomeProduto, d.PrecoVenda, d.ObservacaoItem, d.Complemento\nORDER BY d.NomeProduto",r=>new ContaLinha(Text(r,0),Money(r,1),Money(r,2),Money(r,3),Text(r,4),Text(r,5)),("@empresa",empresa),("@mesa",mesa));
		return new Conta(totals[0].Item1,totals[0].Item2,totals[0].Item3,lines);
	}
	static async Task Execute(SqlConnection c,SqlTransaction tx,string sql,params(string,object)[] args){using var q=Command(c,tx,sql,args);await q.ExecuteNonQueryAsync();}
	public async Task FinalizarAsync(Sessao sessao)
	{
		// A null user or seller asks for a new login; ToArray copies the order, so later changes
		// to the session do not affect this call.
		int empresa=sessao.CodEmp;string mesa=sessao.Mesa;string vendedor=sessao.Usuario?.Vendedor ?? throw new InvalidOperationException("Entre novamente.");var items=sessao.Pedido.ToArray();
		if(items.Length==0||items.Any(x=>x.Quantidade<=0||x.Unitario<0))throw new InvalidOperationException("Pedido vazio ou quantidade/preco invalido.");
		// The table must be an integer from 1 to the configured count; a count of 0 rejects every
		// table.
		if(!int.TryParse(mesa,out var mesaNumber)||mesaNumber<=0||mesaNumber>sessao.Parametros.Mesas)throw new InvalidOperationException("Mesa fora do limite configurado.");
		// Serializable isolation plus the UPDLOCK/HOLDLOCK lookup makes concurrent finalizations
		// of one table wait for each other instead of both creating a header.
		using var c=await conexao.ConectarAsync();using var tx=c.BeginTransaction(System.Data.IsolationLevel.Serializable);
		try{
			int codigo=0;decimal subtotal=0;
			// codigo stays 0 when no tab is open; a second open row aborts the call and the catch
			// rolls it back.
			using(var find=Command(c,tx,"SELECT Codigo, ISNULL(Subtotal,0) FROM ComandaC WITH (UPDLOCK,HOLDLOCK) WHERE CodEmp=@emp AND NumeroComanda=@mesa AND Tipo='C' AND Situacao='O'",("@emp",empresa),("@mesa",mesa)))
			using(var r=await find.ExecuteReaderAsync()){if(await r.ReadAsync()){codigo=Int(r,0);subtotal=Money(r,1);}if(await r.ReadAsync())throw new InvalidOperationException("Existem duas comandas abertas para esta mesa.");}
			// The fee covers the whole tab: an existing 40 plus new items of 10 at a rate of 10
			// gives 5.00, and midpoints round away from zero, so 2.345 becomes 2.35.
			subtotal+=items.Sum(x=>x.Total);decimal taxa=decimal.Round(subtotal*sessao.Parametros.Taxa/100,2,MidpointRounding.AwayFromZero);
			// A new header is inserted and its generated key is read back through OUTPUT into a
			// table variable.
			if(codigo==0)
			{using var q=Command(c,tx,"DECLARE @nova TABLE (Codigo int);\nINSERT INTO ComandaC (NumeroComanda,Situacao,Data,CodEmp,Tipo,Finalizado,DataHoraCriacao,\nSequencia,SubTotal,Taxa,Total,Desconto,Usuario,UsuarioUltimaGravacao,NomeComanda,CodVendedor)\nOUTPUT INSERTED.Codigo INTO @nova\nVALUES (@mesa,'O',GETDATE(),@emp,'C','S',GETDATE(),0,@sub,@taxa,@total,0,'APP','APP',@cliente,@vendedor);\nSELECT Codigo FROM @nova;",("@mesa",mesa),("@emp",empresa),("@sub",subtotal),("@taxa",taxa),("@total",subtotal+taxa),("@cliente",sessao.Cliente),("@vendedor",vendedor));codigo=Convert.ToInt32(await q.ExecuteScalarAsync());}
			else await Execute(c,tx,"UPDATE ComandaC SET Subtotal=@sub,Taxa=@taxa,Total=@total,UsuarioUltimaGravacao='APP' WHERE Codigo=@codigo AND CodEmp=@emp",("@sub",subtotal),("@taxa",taxa),("@total",subtotal+taxa),("@codigo",codigo),("@emp",empresa));
			// Item numbers and the sequence continue after the highest existing ones; an empty tab
			// starts both at 1.
			int item=0,seq=0;
			using(var q=Command(c,tx,"SELECT ISNULL(MAX(Iten),0)+1, ISNULL(MAX(Sequencia),0)+1 FROM ComandaD WHERE CodComandaC=@codigo",("@codigo",codigo)))
			using(var r=await q.ExecuteReaderAsync()){await r.ReadAsync();item=Int(r,0);seq=Int(r,1);}
			// Each row gets its own item number, but the whole batch shares one sequence value.
			foreach(var x in items)await Execute(c,tx,"INSERT INTO ComandaD (CodComandaC,CodProduto,NomeProduto,Quantidade,PrecoVenda,Unidade,Iten,\nCodEmp,PrecoTotal,PrecoCusto,Sequencia,Promocao,ObservacaoItem,DataHoraLancamento,Complemento,CodVendedor)\nVALUES (@comanda,@produto,@nome,@qtd,@preco,@un,@item,@emp,@total,@custo,@seq,'',@obs,GETDATE(),@comp,@vendedor)",("@comanda",codigo),("@produto",x.Produto.Codigo),("@nome",x.Produto.Nome),("@qtd",x.Quantidade),("@preco",x.Unitario),("@un",x.Produto.Unidade),("@item",item++),("@emp",empresa),("@total",x.Total),("@custo",x.Produto.Custo),("@seq",seq),("@obs",x.Observacao),("@comp",x.TextoComplementos),("@vendedor",vendedor));
			// The print request carries the batch's sequence so the new items can be matched to
			// it.
			await Execute(c,tx,"INSERT INTO ServidorImpressao (CodComandaC,Tipo,Impressora,Sequencia,CodEmp,Observacao,NumeroComanda) VALUES (@codigo,'COMANDA','TESTE',@seq,@emp,'',@mesa)",("@codigo",codigo),("@seq",seq),("@emp",empresa),("@mesa",mesa));
			// The header keeps the latest sequence used.
			await Execute(c,tx,"UPDATE ComandaC SET Sequencia=@seq WHERE Codigo=@codigo AND CodEmp=@emp",("@seq",seq),("@codigo",codigo),("@emp",empresa));
			// Any failure undoes every step, including a newly inserted header, then rethrows.
			await tx.CommitAsync();}catch{await tx.RollbackAsync();throw;}
	}
	public async Task PedirContaAsync(int empresa,string mesa)
	{
		using var c=await conexao.ConectarAsync();using var tx=c.BeginTransaction(System.Data.IsolationLevel.Serializable);
		try{
		// Exactly one open tab must exist; otherwise the call fails before any write.
		int codigo;using(var f=Command(c,tx,"SELECT Codigo FROM ComandaC WITH (UPDLOCK,HOLDLOCK) WHERE CodEmp=@emp AND NumeroComanda=@mesa AND Tipo='C' AND Situacao='O'",("@emp",empresa),("@mesa",mesa))){using var r=await f.ExecuteReaderAsync();if(!await r.ReadAsync())throw new InvalidOperationException("Comanda nao esta aberta.");codigo=Int(r,0);if(await r.ReadAsync())throw new InvalidOperationException("Comandas abertas duplicadas.");}
		// The bill flag and its print request are written in one transaction, so neither is kept
		// without the other.
		await Execute(c,tx,"UPDATE ComandaC SET PediuConta='S' WHERE Codigo=@codigo AND CodEmp=@emp",("@codigo",codigo),("@emp",empresa));await Execute(c,tx,"INSERT INTO ServidorImpressao (CodComandaC,Tipo,Impressora,Sequencia,CodEmp,Observacao,NumeroComanda) VALUES (@codigo,'CONTA','TESTE','',@emp,'',@mesa)",("@codigo",codigo),("@emp",empresa),("@mesa",mesa));
		await tx.CommitAsync();}catch{await tx.RollbackAsync();throw;}
	}
}
