INSERT INTO Empresa (Codigo, NomeReduzido, Inativo) VALUES (1, 'Central', 'N'), (2, 'Filial', 'N'), (3, 'Fechada', 'S');
INSERT INTO Usuario (Codigo, Usuario, Senha, CodVendedor) VALUES (1, 'ana', 'senha1', 7);
INSERT INTO ParametroDinamico (CodEmp, Parametro, Valor) VALUES
    (1, 'QUANTIDADE_MESA_APRESENTAR_COMANDA_CONSUMER', '6'),
    (1, 'TAXA_SERVICO_CONSUMER', '10'),
    (2, 'QUANTIDADE_MESA_APRESENTAR_COMANDA_CONSUMER', '4'),
    (2, 'TAXA_SERVICO_CONSUMER', '12,5'),
    (3, 'QUANTIDADE_MESA_APRESENTAR_COMANDA_CONSUMER', 'dez');
INSERT INTO Parametros_tb (NomeConsumidorComanda) VALUES ('S');
INSERT INTO Secao (Codigo, Descricao, AgregaProduto) VALUES (1, 'Pizzas', 'S'), (2, 'Bebidas', 'N'), (3, 'Cozinha', 'N');
INSERT INTO Produto (Codigo, Descricao, DescricaoConsumer, CodSecao, Unidade, BotaoConsumer) VALUES
    (10, 'Pizza Calabresa', 'Calabresa', 1, 'UN', 'S'),
    (11, 'Pizza Mussarela', 'Mussarela', 1, 'UN', 'S'),
    (12, 'Pizza Antiga', 'Antiga', 1, 'UN', 'N'),
    (20, 'Refrigerante Lata', 'Refrigerante', 2, 'UN', 'S'),
    (30, 'Oleo de soja', 'Oleo', 3, 'LT', 'N');
INSERT INTO ProdutoPreco (CodProduto, CodEmp, PrecoVenda, PrecoCusto) VALUES
    (10, 1, 50.00, 20.00), (11, 1, 45.00, 18.00), (12, 1, 40.00, 15.00), (20, 1, 6.50, 3.00), (30, 1, 10.00, 5.00),
    (10, 2, 55.00, 20.00), (20, 2, 7.00, 3.00);
INSERT INTO ComplementoProduto (Codigo, Descricao, PrecoVenda, CodSecao) VALUES (1, 'Borda recheada', 10.00, 1), (2, 'Gelo e limao', 1.00, 2);
INSERT INTO ComandaC (NumeroComanda, Situacao, CodEmp, Tipo, Sequencia, SubTotal, Taxa, Total, NomeComanda, PediuConta) VALUES
    ('2', 'O', 1, 'C', 1, 50.00, 5.00, 55.00, 'Bruno', 'N'),
    ('5', 'O', 1, 'C', 1, 13.00, 1.30, 14.30, 'Carla', 'S'),
    ('3', 'F', 1, 'C', 1, 20.00, 2.00, 22.00, 'Davi', 'N'),
    ('4', 'O', 2, 'C', 1, 30.00, 3.00, 33.00, 'Eva', 'N'),
    ('6', 'O', 1, 'M', 1, 40.00, 4.00, 44.00, 'Fabio', 'N');
INSERT INTO ComandaD (CodComandaC, CodProduto, NomeProduto, Quantidade, PrecoVenda, Unidade, Iten, CodEmp, PrecoTotal, PrecoCusto, Sequencia, Promocao, ObservacaoItem, Complemento, CodVendedor) VALUES
    (1, 10, 'Calabresa', 0.5, 50.00, 'UN', 1, 1, 25.00, 20.00, 1, '', '', '', 7),
    (1, 10, 'Calabresa', 0.5, 50.00, 'UN', 2, 1, 25.00, 20.00, 1, '', '', '', 7),
    (2, 20, 'Refrigerante', 2, 6.50, 'UN', 1, 1, 13.00, 3.00, 1, '', 'sem gelo', '', 7);
