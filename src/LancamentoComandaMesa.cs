/*
 * Runs a WinForms order screen for table, delivery and counter orders. It looks products up by
 * code, barcode or name, applies promotional and buscaPrecoGelado prices, and reads a scale weight
 * for weighed items. It also edits item observations and complements in the grid and in ComandaD
 * and ComandaComplemento, changes the delivery customer, transfers a table, and adds or removes
 * the service or delivery fee. Database work goes through the shared conn wrapper and the shared
 * comando, which every step disconnects, reconnects and clears of parameters before use. Dialogs
 * hand their results back either through their own public fields or through static fields of
 * Principal.parametros, which callers reset before opening them.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Principal;
using Consumer.Aplicacoes;
using System.Data.SqlClient;
using Principal.Classes;

namespace Consumer
{
    public partial class LancamentoComandaMesa : Form
    {
        /// <summary>
        /// Handles Enter in the search box and fills the code, name, unit price, total and cost
        /// fields. Text starting with a digit is looked up as a code or barcode; any other text is
        /// searched by name. Afterwards the method checks whether the product is sold by weight.
        /// Every path clears the search box at the end, except the early returns for empty input,
        /// no name match and a failed weight reading.
        /// </summary>
        private void txbBuscaProduto_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                try
                {
                    // Empty input only resets the fields to zero prices. The return also skips the
                    // price-box enabling at the end of the handler.
                    if (txbBuscaProduto.Text == "")
                    {
                        txbCodProduto.Text = "";
                        txbNomeProduto.Text = "";
                        txbPrecoVenda.Text = "0,00";
                        txbPrecoVendaTotal.Text = "0,00";
                        lblPrecoCusto.Text = "0,00";

                        return;
                    }
                    // promocao is a field reset on every search, so lblPromocao shows "S" only
                    // when this lookup found a promotional price.
                    promocao = "N";
                    bool produtogelado = false;
                    // Only the first character decides the path: "7891" goes to the code branch
                    // and "coca" goes to the name search. Text such as "2 litros" is therefore
                    // treated as a code.
                    if (Char.IsDigit(txbBuscaProduto.Text[0]))
                    {

                        try
                        {

                            string codigoproduto = txbBuscaProduto.Text;
                            // A nonzero result from buscaProdutoEAN replaces the typed text as the
                            // product code; otherwise the typed text itself is sent as the code.
                            int prodean = buscaProd.buscaProdutoEAN(txbBuscaProduto.Text);
                            if (prodean != 0)
                                codigoproduto = prodean.ToString();

                            // The connection is closed and reopened around each command, as
                            // everywhere in this form, so no reader from an earlier step stays
                            // attached to it.
                            conn.desconectar();
                            // The REPLACE turns dot decimals into commas before float.Parse reads
                            // them, matching the comma decimals the form uses elsewhere ("0,00").
                            string sql = "SELECT prd.Codigo, Descricao, REPLACE(PrecoCusto, '.', ','), REPLACE(PrecoVenda, '.', ','), NCM FROM Produto as prd inner join ProdutoPreco as pre on pre.CodProduto = prd.Codigo WHERE prd.Codigo = @codigo and Ativo = 'S' and pre.CodEmp = @codemp ";
                            SqlCommand comando = new SqlCommand(sql, conn.conectar());
                            comando.Parameters.AddWithValue("@codigo", codigoproduto);
                            comando.Parameters.AddWithValue("@codemp", Principal.parametros.CodEmpresaConsumer.ToString());
                            conn.conectar();
                            using (IDataReader dr = comando.ExecuteReader())
                            {

                                // The result of Read is not checked. With no matching row, reading
                                // dr[0] throws, and the catch below shows the not-found message.
                                dr.Read();
                                int codigodigitado = Convert.ToInt32(dr[0].ToString());
                                float preco = float.Parse(dr[3].ToString());
                                float custo = float.Parse(dr[2].ToString());
                                string produtonome = dr[1].ToString();

                                VerificaPrecoPromocaoProduto verificaPreco = new VerificaPrecoPromocaoProduto();
                                // A nonzero promotional price replaces the list price and marks
                                // promocao "S". The lookup runs twice: once to test the value and
                                // once to read it.
                                if (verificaPreco.buscaPrecoPromocao(codigodigitado, Principal.parametros.CodEmpresaConsumer) != 0)
                                {
                                    preco = verificaPreco.buscaPrecoPromocao(codigodigitado, Principal.parametros.CodEmpresaConsumer);
                                    promocao = "S";
                                }
                                // A nonzero buscaPrecoGelado value opens ProdutoGelado, whose
                                // answer comes back in Principal.parametros.produtogelado. The
                                // value is added only when that flag is true; for example, a price
                                // of 5,00 plus 1,50 gives 6,50.
                                if (verificaPreco.buscaPrecoGelado(codigodigitado, Principal.parametros.CodEmpresaConsumer) != 0)
                                {
                                    ProdutoGelado formpg = new ProdutoGelado();
                                    formpg.ShowDialog();
                                    if (Principal.parametros.produtogelado)
                                    {
                                        preco += verificaPreco.buscaPrecoGelado(codigodigitado, Principal.parametros.CodEmpresaConsumer);
                                    }
                                    produtogelado = true;
                                }

                                // The total starts equal to the unit price because quantity is
                                // reset to 1 in the same step.
                                txbCodProduto.Text = dr[0].ToString();
                                txbNomeProduto.Text = produtonome;
                                txbPrecoVenda.Text = preco.ToString("N2");
                                txbPrecoVendaTotal.Text = preco.ToString("N2");
                                lblPrecoCusto.Text = custo.ToString("N2");
                                txbQuantidade.Text = "1";
                                lblPromocao.Text = promocao;
                            };
                        }
                        catch (Exception ex)
                        {
                            // Any exception in the code branch lands here, including a missing
                            // row. Because the code box is emptied, the weight check further down
                            // is skipped.
                            txbNomeProduto.Focus();
                            txbCodProduto.Text = "";
                            txbNomeProduto.Text = "";
                            MessageBox.Show("Registro Não Encontrado !!!", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            txbBuscaProduto.Focus();
                        }

                    }
                    else
                    {
                        conn.desconectar();
                        // The name search returns at most three rows, which is enough to tell no
                        // match, one match and several matches apart.
                        string sql = "SELECT top 3 prd.Codigo, Descricao, REPLACE(PrecoCusto, '.', ','), REPLACE(PrecoVenda, '.', ','), NCM FROM Produto as prd inner join ProdutoPreco as pre on pre.CodProduto = prd.Codigo WHERE Descricao like  '%' + @descricao + '%' and Ativo = 'S' and pre.CodEmp = @codemp";
                        SqlCommand comando = new SqlCommand(sql, conn.conectar());
                        comando.Parameters.AddWithValue("@descricao", txbBuscaProduto.Text);
                        comando.Parameters.AddWithValue("@codemp", Principal.parametros.CodEmpresaConsumer.ToString());
                        conn.conectar();
                        SqlDataReader dr = comando.ExecuteReader();
                        // With no rows, the handler shows a message and returns, so the typed text
                        // stays in the search box for correction.
                        if (!dr.HasRows)
                        {
                            MessageBox.Show("Registro não encontrado!", "Aviso", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            txbCodProduto.Text = "";
                            txbNomeProduto.Text = "";

                            conn.desconectar();
                            txbBuscaProduto.Focus();
                            return;
                        }

                        // procura counts the rows read. The other variables keep the values of the
                        // last row and are used only when exactly one row came back.
                        int procura = 0;
                        int codigoproduto = 0;
                        string desc = "";
                        float custo = 0;
                        float preco = 0;

                        while (dr.Read())
                        {

                            codigoproduto = Convert.ToInt32(dr[0].ToString());
                            desc = dr[1].ToString();
                            custo = float.Parse(dr[2].ToString());
                            preco = float.Parse(dr[3].ToString());

                            procura++;

                        }
                        // Two or three matches open PesquisaProduto seeded with the typed text.
                        // The dialog reports the choice through Principal.parametros.codigo,
                        // pesquisa, precovendanota and precocusto. A codigo still at 0 means
                        // nothing was chosen, and focus returns to the search box.
                        if (procura != 1)
                        {
                            conn.desconectar();
                            Principal.parametros.codigo = 0;
                            Principal.parametros.pesquisa = txbBuscaProduto.Text;
                            PesquisaProduto formpp = new PesquisaProduto(Principal.parametros.CodEmpresaConsumer, false);
                            formpp.ShowDialog();

                            if (Principal.parametros.codigo != 0)
                            {

                                // These prices are text left by the dialog and are parsed with the
                                // current culture, like the database values above.
                                float precovenda = float.Parse(Principal.parametros.precovendanota);
                                float precocusto = float.Parse(Principal.parametros.precocusto);

                                VerificaPrecoPromocaoProduto verificaPreco = new VerificaPrecoPromocaoProduto();
                                if (verificaPreco.buscaPrecoPromocao(Principal.parametros.codigo, Principal.parametros.CodEmpresaConsumer) != 0)
                                {
                                    precovenda = verificaPreco.buscaPrecoPromocao(Principal.parametros.codigo, Principal.parametros.CodEmpresaConsumer);
                                    promocao = "S";
                                }
                                if (verificaPreco.buscaPrecoGelado(Principal.parametros.codigo, Principal.parametros.CodEmpresaConsumer) != 0)
                                {
                                    ProdutoGelado formpg = new ProdutoGelado();
                                    formpg.ShowDialog();
                                    if (Principal.parametros.produtogelado)
                                    {
                                        precovenda += verificaPreco.buscaPrecoGelado(Principal.parametros.codigo, Principal.parametros.CodEmpresaConsumer);
                                    }
                                    produtogelado = true;
                                }

                                // The name shown is whatever the dialog left in
                                // Principal.parametros.pesquisa, which overwrites the search text
                                // stored before the dialog opened.
                                txbNomeProduto.Text = Principal.parametros.pesquisa;
                                txbCodProduto.Text = Principal.parametros.codigo.ToString();
                                txbPrecoVenda.Text = precovenda.ToString("N2");
                                txbPrecoVendaTotal.Text = precovenda.ToString("N2");
                                lblPrecoCusto.Text = precocusto.ToString("N2");
                                txbQuantidade.Text = "1";
                                lblPromocao.Text = promocao;
                                // Sends Tab, or Shift+Tab when Shift was held with Enter, to move
                                // focus on from the search box.
                                SendKeys.Send((e.Shift == true ? "+" : "") + "{TAB}");

                            }
                            else
                                txbBuscaProduto.Focus();
                        }
                        else
                        {
                            // With exactly one match, the same promotion and buscaPrecoGelado
                            // adjustments as in the code branch are applied to that row's price.
                            VerificaPrecoPromocaoProduto verificaPreco = new VerificaPrecoPromocaoProduto();
                            if (verificaPreco.buscaPrecoPromocao(codigoproduto, Principal.parametros.CodEmpresaConsumer) != 0)
                            {
                                preco = verificaPreco.buscaPrecoPromocao(codigoproduto, Principal.parametros.CodEmpresaConsumer);
                                promocao = "S";
                            }
                            if (verificaPreco.buscaPrecoGelado(codigoproduto, Principal.parametros.CodEmpresaConsumer) != 0)
                            {
                                ProdutoGelado formpg = new ProdutoGelado();
                                formpg.ShowDialog();
                                if (Principal.parametros.produtogelado)
                                {
                                    preco += verificaPreco.buscaPrecoGelado(codigoproduto, Principal.parametros.CodEmpresaConsumer);
                                }
                                produtogelado = true;
                            }

                            txbNomeProduto.Text = desc;
                            txbCodProduto.Text = codigoproduto.ToString();
                            txbPrecoVenda.Text = preco.ToString("N2");
                            txbPrecoVendaTotal.Text = preco.ToString("N2");
                            lblPrecoCusto.Text = custo.ToString("N2");
                            txbQuantidade.Text = "1";
                            lblPromocao.Text = promocao;
                        }
                    }

                    // The weight check runs after either branch, but only when a product code was
                    // filled in.
                    conn.desconectar();
                    if (txbCodProduto.Text != "")
                    {
                        bool bal = false;
                        conn.desconectar();
                        // A second query reads the weighing flags for the chosen code. The local
                        // bool bal starts false and becomes true only when both flags match.
                        string sql = "SELECT Codigo, ProdutoBal, TipoBalanca FROM Produto where Codigo = @codigo";
                        SqlCommand comando = new SqlCommand(sql, conn.conectar());
                        comando.Parameters.AddWithValue("@codigo", txbCodProduto.Text);
                        conn.conectar();
                        SqlDataReader dr = comando.ExecuteReader();
                        if (dr.Read())
                        {
                            // A product counts as weighed only when ProdutoBal is "S" and
                            // TipoBalanca is "P". The scale is read only when the
                            // pdUtilizaBalancaPDV setting is also "S".
                            if (dr["ProdutoBal"].ToString() == "S")
                                if (dr["TipoBalanca"].ToString() == "P")
                                    bal = true;

                            if (bal && pdUtilizaBalancaPDV == "S")
                            {
                                txbQuantidade.Enabled = true;
                                // this.bal is the scale field and is distinct from the local bool
                                // bal declared above. LePeso is called with 1000 as it stands.
                                decimal peso = this.bal.LePeso(1000);

                                // A zero or negative reading clears the product fields and returns
                                // to the search box, leaving the searched text in place.
                                if (peso <= 0)
                                {
                                    MessageBox.Show("Falha no retorno do peso!", "Falha", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    txbCodProduto.Text = "";
                                    txbNomeProduto.Text = "";
                                    txbPrecoVenda.Text = "0,00";
                                    txbPrecoVendaTotal.Text = "0,00";
                                    txbQuantidade.Text = "1,00";

                                    conn.desconectar();
                                    txbBuscaProduto.Focus();
                                    return;
                                }

                                // The weight fills quantity with three decimals, for example
                                // 0,754. The quantity box is then locked so the weighed amount is
                                // kept, and focus moves to the insert button.
                                txbQuantidade.Text = peso.ToString("N3");
                                txbQuantidade.Enabled = false;
                                btnInserir.Focus();
                            }
                        }
                        conn.desconectar();
                    }
                }
                catch (Exception err)
                {
                    // The outer catch handles any other error, such as a database, parse or scale
                    // failure. It resets the fields, closes the connection and shows the exception
                    // message.
                    txbCodProduto.Text = "";
                    txbNomeProduto.Text = "";
                    txbPrecoVenda.Text = "0,00";
                    txbPrecoVendaTotal.Text = "0,00";
                    txbQuantidade.Text = "1,00";

                    conn.desconectar();
                    txbBuscaProduto.Focus();
                    MessageBox.Show(err.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);

                }

                // Clearing the search box here does not happen on the early returns above.
                txbBuscaProduto.Text = "";

                // When no price was found, the price box is enabled so a price can be typed;
                // leaving it runs calculaPrecoUnitario.
                if (txbPrecoVenda.Text == "" || txbPrecoVenda.Text == "0,00")
                {
                    txbPrecoVenda.Enabled = true;
                }

            }
        }




        private void btnVoltarSecao_Click(object sender, EventArgs e)
        {
            // Returns from the products to the section list. It shows flowSecao, resets the header
            // text and hides the add-products button, whose dialog is opened with the section name
            // held in txbSecaoProduto.
            flowSecao.Visible = true;
            txbSecaoProduto.Text = "SEÇÃO";
            btnAgregarProduto.Visible = false;
        }

        private void LancamentoComandaMesa_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private void btnFechar_Click(object sender, EventArgs e)
        {
            // Delivery and counter orders that still have items must be closed through a payment.
            // Table orders can be closed with items open.
            if (delivery || balcao)
            {
                if (dgvProduto.Rows.Count > 0)
                {
                    MessageBox.Show("Deve ser escolhido uma forma de pagamento para finalizar");
                    return;
                }
            }

            // Updates the order header first, then calls pontoImpressao with the current sequence,
            // then closes the form.
            atualizaComandaC("");
            pontoImpressao(txbSequencia.Text);
            Close();
        }

        private void alterarClienteDeliveryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Customer changes from this menu apply only to delivery orders.
            if (delivery == false)
            {
                MessageBox.Show("Não é delivery");
                return;
            }
            else
            {

                // ClienteVendedor receives the delivery and counter flags. Its public fields hold
                // the chosen customer, seller and address data.
                ClienteVendedor formpg = new ClienteVendedor(delivery, balcao);
                formpg.ShowDialog();
                // A dialog closed without choosing a customer or a seller leaves the order as it is.
                if (string.IsNullOrEmpty(formpg.codigocliente) && string.IsNullOrEmpty(formpg.codvendedor))
                    return;
                try
                {
                    // The shared comando is reused, so its parameters are cleared before the new
                    // text is set. The row is matched by NumeroComanda taken from lblComandaMesa.
                    conn.desconectar();
                    conn.conectar();
                    comando.Parameters.Clear();
                    comando.CommandText = "Update ComandaC set CodCliente = @codcliente, NomeCliente = @nomecliente, CodVendedor = @codvendedor, " +
                        "NomeVendedor = @nomevendedor, Endereco = @endereco, Numero = @numero, Bairro = @bairro, " +
                        "Telefone = @telefone, Observacao = @observacao, ComplementoEndereco = @complementoendereco where NumeroComanda = @numerocomanda";
                    // Every field is written back, with null sent as an empty string.
                    comando.Parameters.AddWithValue("@codcliente", formpg.codigocliente ?? "");
                    comando.Parameters.AddWithValue("@nomecliente", formpg.nomecliente ?? "");
                    comando.Parameters.AddWithValue("@codvendedor", formpg.codvendedor ?? "");
                    comando.Parameters.AddWithValue("@nomevendedor", formpg.nomevendedor ?? "");
                    comando.Parameters.AddWithValue("@endereco", formpg.enderecocliente ?? "");
                    comando.Parameters.AddWithValue("@numero", formpg.numeroenderecocliente ?? "");
                    comando.Parameters.AddWithValue("@bairro", formpg.bairrocliente ?? "");
                    comando.Parameters.AddWithValue("@telefone", formpg.telefonecliente ?? "");
                    comando.Parameters.AddWithValue("@observacao", formpg.observacaocliente ?? "");
                    comando.Parameters.AddWithValue("@complementoendereco", formpg.complementoendereco ?? "");
                    comando.Parameters.AddWithValue("@numerocomanda", lblComandaMesa.Text);
                    comando.ExecuteNonQuery();
                    conn.desconectar();
                }
                catch (Exception er)
                {
                    // On a database error nothing on the form is changed, so the displayed data
                    // still match the stored row.
                    MessageBox.Show("Não atualizou informações no banco de dados");
                    return;
                }

                // The customer and seller shown on the form change only when the dialog returned
                // them. The address fields below are copied as returned, even when null.
                if (formpg.codigocliente != "")
                {
                    txbCodClienteInicioVendas.Text = formpg.codigocliente;
                    txbNomeClienteInivioVendas.Text = formpg.nomecliente;
                }

                if (formpg.codvendedor != "")
                {
                    this.codvendedor = formpg.codvendedor;
                    this.nomevendedor = formpg.nomevendedor;
                }

                enderecocliente = formpg.enderecocliente;
                numeroenderecocliente = formpg.numeroenderecocliente;
                bairrocliente = formpg.bairrocliente;
                telefonecliente = formpg.telefonecliente;
                observacaocliente = formpg.observacaocliente;
                complementoendereco = formpg.complementoendereco;

            }
        }

        private void dgvProduto_DoubleClick(object sender, EventArgs e)
        {
            // tipo is "C" for a table, "D" for delivery and "B" for counter, with delivery chosen
            // when both flags are set. BuscaCodigoComanda runs before the updates below, which key
            // on codigocomanda.
            string tipo = "C";
            if (delivery)
                tipo = "D";
            else if (balcao)
                tipo = "B";
            BuscaCodigoComanda(tipo);

            // Grid columns used here: 0 is the item number (Iten), 1 the product code, 4 the unit
            // price, 5 the quantity, 6 the total, 10 the observation and 12 the complement text.
            if (dgvProduto.RowCount > 0)
            {
                // The item number of the selected row identifies the matching row in both the grid
                // and ComandaD.
                string itensbuscado = dgvProduto.SelectedRows[0].Cells[0].Value.ToString();
                Complemento formpg = new Complemento(dgvProduto.SelectedRows[0].Cells[1].Value.ToString(), dgvProduto.SelectedRows[0].Cells[2].Value.ToString(), dgvProduto.SelectedRows[0].Cells[10].Value.ToString());
                formpg.ShowDialog();

                // A non-empty observation replaces column 10 and ObservacaoItem of every row with
                // this item number. An empty observation leaves both unchanged.
                if (formpg.observacao != "")
                {
                    for (int i = 0; i < dgvProduto.Rows.Count; i++)
                    {
                        if (dgvProduto.Rows[i].Cells[0].Value.ToString() == itensbuscado)
                        {
                            dgvProduto.Rows[i].Cells[10].Value = formpg.observacao;
                            conn.desconectar();
                            conn.conectar();
                            comando.Parameters.Clear();
                            comando.CommandText = "Update ComandaD set ObservacaoItem = @observacao where CodProduto = @codproduto and CodComandaC = @codcomanda and Iten = @iten";
                            comando.Parameters.AddWithValue("@observacao", formpg.observacao ?? "");
                            comando.Parameters.AddWithValue("@codproduto", dgvProduto.Rows[i].Cells[1].Value?.ToString() ?? "");
                            comando.Parameters.AddWithValue("@codcomanda", codigocomanda.ToString());
                            comando.Parameters.AddWithValue("@iten", itensbuscado);
                            comando.ExecuteNonQuery();
                            conn.desconectar();
                        }
                    }

                }
                // The field listaComplementos takes the dialog's list. Each complement is stored,
                // and the sum of their totals is added to the item's unit price.
                listaComplementos = formpg.listaComplementos;
                if (listaComplementos.Count > 0)
                {
                    string nomecomplemento = "";
                    float valorcomplemento = 0;

                    for (int x = 0; x < listaComplementos.Count; x++)
                    {
                        // Builds the label text; for example, name "Bacon" with quantity "2" adds
                        // " | Bacon(2 X)".
                        nomecomplemento += " | " + listaComplementos[x].nomecomplemento + "(" + listaComplementos[x].quantidade + " X)";
                        valorcomplemento += float.Parse(listaComplementos[x].precototal);

                        // Quantities and prices arrive as comma-decimal text. Removing the dots
                        // and then turning the comma into a dot gives the form sent to SQL, so
                        // "1.234,50" becomes "1234.50".
                        string quantidadex = listaComplementos[x].quantidade;
                        quantidadex = quantidadex.Replace(".", "");
                        quantidadex = quantidadex.Replace(',', '.');
                        string valorbd = listaComplementos[x].precototal;
                        valorbd = valorbd.Replace(".", "");
                        valorbd = valorbd.Replace(',', '.');
                        string iten = "";
                        string codproduto = "";
                        // Finds the item number and product code of the selected row, which link
                        // the complement row to its item.
                        for (int i = 0; i < dgvProduto.Rows.Count; i++)
                        {
                            if (dgvProduto.Rows[i].Cells[0].Value.ToString() == itensbuscado)
                            {
                                iten = dgvProduto.Rows[i].Cells[0].Value.ToString();
                                codproduto = dgvProduto.Rows[i].Cells[1].Value.ToString();
                            }
                        }

                        conn.desconectar();
                        conn.conectar();
                        comando.Parameters.Clear();
                        // Inserts one ComandaComplemento row per chosen complement, keyed by order
                        // code, product code and item.
                        comando.CommandText = "insert into ComandaComplemento (CodComandaC, CodComplementoProduto, NomeComplemento, Quantidade, PrecoTotal, CodProduto, Item) " +
                          "values (@codcomanda, @codcomplemento, @nomecomplemento, @quantidade, @precototal, @codproduto, @item)";
                        comando.Parameters.AddWithValue("@codcomanda", codigocomanda.ToString());
                        comando.Parameters.AddWithValue("@codcomplemento", (object)listaComplementos[x].codcomplemento ?? "");
                        comando.Parameters.AddWithValue("@nomecomplemento", (object)listaComplementos[x].nomecomplemento ?? "");
                        comando.Parameters.AddWithValue("@quantidade", quantidadex);
                        comando.Parameters.AddWithValue("@precototal", valorbd);
                        comando.Parameters.AddWithValue("@codproduto", codproduto);
                        comando.Parameters.AddWithValue("@item", iten);
                        comando.ExecuteNonQuery();
                        conn.desconectar();

                    }

                    for (int i = 0; i < dgvProduto.Rows.Count; i++)
                    {
                        if (dgvProduto.Rows[i].Cells[0].Value.ToString() == itensbuscado)
                        {
                            // The new labels are appended to the existing column 12 text, so
                            // repeated edits accumulate.
                            nomecomplemento = dgvProduto.Rows[i].Cells[12].Value.ToString() + nomecomplemento;
                            dgvProduto.Rows[i].Cells[12].Value = nomecomplemento;

                            // The new unit price is the old price plus the complement sum, and the
                            // total is the new price times the quantity. For example, 10,00 + 2,50
                            // + 1,00 gives 13,50, and a quantity of 2 gives 27,00.
                            valorcomplemento += float.Parse(dgvProduto.Rows[i].Cells[4].Value.ToString());
                            dgvProduto.Rows[i].Cells[4].Value = valorcomplemento.ToString("N2");
                            float total = valorcomplemento * float.Parse(dgvProduto.Rows[i].Cells[5].Value.ToString());
                            dgvProduto.Rows[i].Cells[6].Value = total.ToString("N2");
                            string preco = dgvProduto.Rows[i].Cells[4].Value.ToString();
                            preco = preco.Replace(".", "");
                            preco = preco.Replace(',', '.');
                            string precototal = dgvProduto.Rows[i].Cells[6].Value.ToString();
                            precototal = precototal.Replace(".", "");
                            precototal = precototal.Replace(',', '.');

                            conn.desconectar();
                            conn.conectar();
                            comando.Parameters.Clear();
                            // Writes the new complement text, unit price and total to the matching
                            // ComandaD row, with the prices in dot-decimal form.
                            comando.CommandText = "Update ComandaD set Complemento = @complemento, PrecoVenda = @preco, PrecoTotal = @precototal where CodProduto = @codproduto and CodComandaC = @codcomanda and Iten = @iten";
                            comando.Parameters.AddWithValue("@complemento", dgvProduto.Rows[i].Cells[12].Value.ToString());
                            comando.Parameters.AddWithValue("@preco", preco);
                            comando.Parameters.AddWithValue("@precototal", precototal);
                            comando.Parameters.AddWithValue("@codproduto", dgvProduto.Rows[i].Cells[1].Value?.ToString() ?? "");
                            comando.Parameters.AddWithValue("@codcomanda", codigocomanda.ToString());
                            comando.Parameters.AddWithValue("@iten", itensbuscado);
                            comando.ExecuteNonQuery();
                            conn.desconectar();

                        }
                    }
                    // buscaComanda runs after all grid and database changes for this item.
                    buscaComanda();
                }
            }
        }

        private void transferênciaDeMesaComandaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // With no products in the grid there is nothing to transfer.
            if (dgvProduto.RowCount <= 0)
            {
                MessageBox.Show("Nenhum produto para transferir.");
                return;
            }

            // The permission fields are cleared first, so a cancelled login cannot reuse values
            // left by an earlier prompt. UsuarioSenha writes them back.
            Principal.parametros.permissaousuario = "";
            Principal.parametros.permissaosenha = "";
            UsuarioSenha formpg = new UsuarioSenha("Perm Transf Comanda");
            formpg.ShowDialog();

            string usuario = Principal.parametros.permissaousuario;
            string senha = Principal.parametros.permissaosenha;
            // Both values empty is treated as a cancelled login.
            if (usuario == "" && senha == "")
                return;
            buscaPermissaoUsuario permissao = new buscaPermissaoUsuario();
            // A "N" answer refuses the transfer. Any other answer lets it go on.
            if (permissao.permissaoUsuario("PermTransferirMesa", "PERMISSAO", "TRANFERIR_MESA", usuario, senha, "CONSUMER", "PERMITE TRANSFERIR MESA NO CONSUMER") == "N")
            {
                MessageBox.Show("Usuário não encontrado ou sem permissão para acessar o caixa!", "Usuário", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {

                TransferenciaMesaComanda formtm = new TransferenciaMesaComanda();
                formtm.ShowDialog();

                // An empty target means the dialog was cancelled. The target must then be a
                // nonzero number no greater than 110 and differ from the current table; for
                // example, "0" and "111" are both rejected.
                if (formtm.mesatransferencia != "")
                {
                    if (int.Parse(formtm.mesatransferencia) == 0)
                    {
                        MessageBox.Show("Mesa não pode ser zerada!");
                        return;
                    }

                    if (int.Parse(formtm.mesatransferencia) > 110)
                    {
                        MessageBox.Show("Mesa não encontrada, verifique se o número da mesa está correto!");
                        return;
                    }
                    // The comparison with the current table is done on the text, not on the
                    // number.
                    if (formtm.mesatransferencia == lblComandaMesa.Text)
                    {
                        MessageBox.Show("Não pode transferir para mesa atual!");
                        return;
                    }

                    bool mesaexiste = false;
                    string codigocomandamesaex = "";

                    conn.desconectar();
                    // Looks for an open order (Situacao 'O') on the target table for this company.
                    // mesaexiste and its Codigo decide which kind of transfer follows.
                    string sql = "select Codigo, Situacao from ComandaC where NumeroComanda = @numerocomanda and CodEmp = @codemp and Situacao = 'O'";
                    SqlCommand comandoMesa = new SqlCommand(sql, conn.conectar());
                    comandoMesa.Parameters.AddWithValue("@numerocomanda", formtm.mesatransferencia);
                    comandoMesa.Parameters.AddWithValue("@codemp", Principal.parametros.CodEmpresaConsumer.ToString());
                    conn.conectar();
                    SqlDataReader dr = comandoMesa.ExecuteReader();
                    if (dr.HasRows)
                    {
                        dr.Read();
                        codigocomandamesaex = dr["Codigo"].ToString();
                        mesaexiste = true;
                    }

                    //caso a mesa que for transferir não existir, ele vai transferir a comanda para essa mesa.
                    //caso contrário ele vai passar os itens para a comanda da mesa seleciona e em seguida inativar a mesa atual
                    if (!mesaexiste)
                    {
                        // The header keeps its Codigo, so its ComandaD items follow it to the new
                        // number without their own update.
                        conn.desconectar();
                        conn.conectar();
                        comando.Parameters.Clear();
                        comando.CommandText = "Update ComandaC set NumeroComanda = @novacomanda where NumeroComanda = @numerocomanda and CodEmp = @codemp and Situacao = 'O'";
                        comando.Parameters.AddWithValue("@novacomanda", formtm.mesatransferencia);
                        comando.Parameters.AddWithValue("@numerocomanda", lblComandaMesa.Text);
                        comando.Parameters.AddWithValue("@codemp", Principal.parametros.CodEmpresaConsumer.ToString());
                        comando.ExecuteNonQuery();
                        conn.desconectar();
                        Close();
                    }
                    else
                    {
                        conn.desconectar();
                        string CodigoComandaItens = "";
                        string SequenciaComandaItens = "";
                        // Reads the Codigo of the current open order, which is the source of the
                        // items.
                        sql = "select Codigo, Sequencia from ComandaC where NumeroComanda = @numerocomanda and CodEmp = @codemp and Situacao = 'O'";
                        SqlCommand comandoItens = new SqlCommand(sql, conn.conectar());
                        comandoItens.Parameters.AddWithValue("@numerocomanda", lblComandaMesa.Text);
                        comandoItens.Parameters.AddWithValue("@codemp", Principal.parametros.CodEmpresaConsumer.ToString());
                        conn.conectar();
                        dr = comandoItens.ExecuteReader();
                        if (dr.HasRows)
                        {
                            dr.Read();
                            CodigoComandaItens = dr["Codigo"].ToString();
                            SequenciaComandaItens = dr["Sequencia"].ToString();
                        }
                        conn.desconectar();
                        try
                        {

                            conn.desconectar();
                            conn.conectar();
                            comando.Parameters.Clear();
                            // Items move first to the target order, each with Sequencia '-1'. The
                            // origin order is then set to Situacao 'L'. These are two separate
                            // commands.
                            comando.CommandText = "Update ComandaD set CodComandaC = @codcomandadestino, Sequencia = '-1' where CodComandaC = @codcomandaorigem";
                            comando.Parameters.AddWithValue("@codcomandadestino", codigocomandamesaex);
                            comando.Parameters.AddWithValue("@codcomandaorigem", CodigoComandaItens);
                            comando.ExecuteNonQuery();
                            conn.desconectar();
                            conn.desconectar();
                            conn.conectar();
                            comando.Parameters.Clear();
                            comando.CommandText = "Update ComandaC set Situacao = 'L' where Codigo = @codigo";
                            comando.Parameters.AddWithValue("@codigo", CodigoComandaItens);
                            comando.ExecuteNonQuery();
                            conn.desconectar();

                        }
                        catch (Exception err)
                        {
                            // On error the message includes the exception text and the form stays
                            // open.
                            MessageBox.Show("Não transferiu! " + err.Message);
                            return;
                        }


                        Close();
                    }


                }
            }

        }

        private void reimprimirSequênciaToolStripMenuItem_Click(object sender, EventArgs e)
        {

            ReimprimirSequencia formpg = new ReimprimirSequencia();
            formpg.ShowDialog();
            // A null sequenciaPonto skips printing. Otherwise that sequence is passed to
            // pontoImpressao.
            if (formpg.sequenciaPonto != null)
                pontoImpressao(formpg.sequenciaPonto);
        }

        private void btnAgregarProduto_Click(object sender, EventArgs e)
        {

            
            // Clear empties the list object held before the dialog; the field is then replaced by
            // the dialog's own list.
            listaAgregaProdutos.Clear();
            AgregaProdutos form = new AgregaProdutos(txbSecaoProduto.Text);
            form.ShowDialog();
            listaAgregaProdutos = form.listaProdutos;
            // The promotion label is set to "N" before the dialog's items are inserted.
            lblPromocao.Text = "N";
            if (listaAgregaProdutos.Count > 0)

            {

                for (int i = 0; i < listaAgregaProdutos.Count; i++)
                {

                    // Inserts each item with the code, quantity, unit price and total given by the
                    // dialog. The two true flags are passed as they stand.
                    insereProduto(listaAgregaProdutos[i].codigoproduto, listaAgregaProdutos[i].quantidade, true, listaAgregaProdutos[i].precounitario, listaAgregaProdutos[i].precototal, true);
                }

            }
        }

        private void txbPrecoVenda_Leave(object sender, EventArgs e)
        {
            // Leaving the price box runs calculaPrecoUnitario, so a manually typed price is used
            // from then on.
            calculaPrecoUnitario();

        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {

        }

        private void retiraTaxaDeEntregaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            acrescentaRetiraTaxa("R");
        }

        private void acrescentarTaxaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            acrescentaRetiraTaxa("A");
        }

        /// <summary>
        /// "R" removes the fee and "A" adds it; any other value does nothing. retiraTaxa and
        /// acrescentaTaxa record the last choice and are always set to opposite values.
        /// </summary>
        private void acrescentaRetiraTaxa(string RetiraAcrescenta)
        {
            if (RetiraAcrescenta == "R")
            {
                // Removal zeroes both the shown fee and the stored Taxa, then reloads the order
                // with buscaComanda.
                txbTaxaServicoEntrega.Text = "0,00";
                conn.desconectar();
                conn.conectar();
                comando.Parameters.Clear();
                comando.CommandText = "update ComandaC set Taxa = 0 where Codigo = @codigo";
                comando.Parameters.AddWithValue("@codigo", codigocomanda.ToString());
                comando.ExecuteNonQuery();
                conn.desconectar();
                retiraTaxa = true;
                acrescentaTaxa = false;
                buscaComanda();
            }

            else if (RetiraAcrescenta == "A")
            {
                // Table orders get a service fee as a percentage of valortotal; for example,
                // 120,00 at 10 gives 12,00. With a percentage of 0, the box keeps its current
                // text, and that text is saved as it is.
                if (!delivery && !balcao)
                {
                    if (percentualtaxaservico > 0)
                    {
                        float taxaservico = 0;
                        taxaservico += (valortotal * percentualtaxaservico /100);
                        
                        txbTaxaServicoEntrega.Text = taxaservico.ToString("N2");
                    }

                    acrescentaTaxa = true;
                    retiraTaxa = false;
                    // The fee text is converted to dot-decimal form before it is stored, so
                    // "1.012,00" becomes "1012.00".
                    string taxa = txbTaxaServicoEntrega.Text;
                    taxa = taxa.Replace(".", "");
                    taxa = taxa.Replace(',', '.');
                    conn.desconectar();
                    conn.conectar();
                    comando.Parameters.Clear();
                    comando.CommandText = "update ComandaC set Taxa = @taxa where Codigo = @codigo";
                    comando.Parameters.AddWithValue("@taxa", taxa);
                    comando.Parameters.AddWithValue("@codigo", codigocomanda.ToString());
                    comando.ExecuteNonQuery();
                    conn.desconectar();
                }
                else if (delivery)
                {
                    // Delivery orders use the fixed taxaentrega, which replaces the box text only
                    // when it is positive.
                    if (taxaentrega > 0)
                    {
                       
                        txbTaxaServicoEntrega.Text = taxaentrega.ToString("N2");
                    }
                    acrescentaTaxa = true;
                    retiraTaxa = false;
                    string taxa = txbTaxaServicoEntrega.Text;
                    taxa = taxa.Replace(".", "");
                    taxa = taxa.Replace(',', '.');
                    conn.desconectar();
                    conn.conectar();
                    comando.Parameters.Clear();
                    comando.CommandText = "update ComandaC set Taxa = @taxa where Codigo = @codigo";
                    comando.Parameters.AddWithValue("@taxa", taxa);
                    comando.Parameters.AddWithValue("@codigo", codigocomanda.ToString());
                    comando.ExecuteNonQuery();
                    conn.desconectar();
                }
                // Counter orders match neither branch, so adding a fee only reloads the order.
                buscaComanda();
            }


        }
    }
}
