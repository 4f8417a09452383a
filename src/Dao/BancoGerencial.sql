-- Tables and columns that ConsumerRepository reads and writes.
CREATE TABLE Empresa (
    Codigo INT PRIMARY KEY,
    NomeReduzido VARCHAR(60) NOT NULL,
    Inativo CHAR(1) NOT NULL DEFAULT 'N'
);

CREATE TABLE Usuario (
    Codigo INT PRIMARY KEY,
    Usuario VARCHAR(30) NOT NULL,
    Senha VARCHAR(30) NOT NULL,
    CodVendedor INT NULL
);

CREATE TABLE ParametroDinamico (
    CodEmp INT NOT NULL,
    Parametro VARCHAR(100) NOT NULL,
    Valor VARCHAR(100) NULL
);

CREATE TABLE Parametros_tb (
    NomeConsumidorComanda CHAR(1) NULL
);

CREATE TABLE ComandaC (
    Codigo INT IDENTITY(1,1) PRIMARY KEY,
    NumeroComanda VARCHAR(20) NOT NULL,
    Situacao CHAR(1) NOT NULL,
    Data DATETIME NULL,
    CodEmp INT NOT NULL,
    Tipo CHAR(1) NOT NULL,
    Finalizado CHAR(1) NULL,
    DataHoraCriacao DATETIME NULL,
    Sequencia INT NULL,
    SubTotal DECIMAL(18,2) NULL,
    Taxa DECIMAL(18,2) NULL,
    Total DECIMAL(18,2) NULL,
    Desconto DECIMAL(18,2) NULL,
    Usuario VARCHAR(30) NULL,
    UsuarioUltimaGravacao VARCHAR(30) NULL,
    NomeComanda VARCHAR(60) NULL,
    CodVendedor INT NULL,
    PediuConta CHAR(1) NULL
);

CREATE TABLE ComandaD (
    Codigo INT IDENTITY(1,1) PRIMARY KEY,
    CodComandaC INT NOT NULL,
    CodProduto INT NOT NULL,
    NomeProduto VARCHAR(100) NULL,
    Quantidade DECIMAL(18,6) NOT NULL,
    PrecoVenda DECIMAL(18,2) NOT NULL,
    Unidade VARCHAR(6) NULL,
    Iten INT NOT NULL,
    CodEmp INT NOT NULL,
    PrecoTotal DECIMAL(18,2) NOT NULL,
    PrecoCusto DECIMAL(18,2) NULL,
    Sequencia INT NULL,
    Promocao CHAR(1) NULL,
    ObservacaoItem VARCHAR(250) NULL,
    DataHoraLancamento DATETIME NULL,
    Complemento VARCHAR(500) NULL,
    CodVendedor INT NULL
);

CREATE TABLE Secao (
    Codigo INT PRIMARY KEY,
    Descricao VARCHAR(60) NOT NULL,
    AgregaProduto CHAR(1) NULL
);

CREATE TABLE Produto (
    Codigo INT PRIMARY KEY,
    Descricao VARCHAR(100) NOT NULL,
    DescricaoConsumer VARCHAR(60) NULL,
    CodSecao INT NOT NULL,
    Unidade VARCHAR(6) NULL,
    BotaoConsumer CHAR(1) NULL
);

CREATE TABLE ProdutoPreco (
    CodProduto INT NOT NULL,
    CodEmp INT NOT NULL,
    PrecoVenda DECIMAL(18,2) NOT NULL,
    PrecoCusto DECIMAL(18,2) NULL
);

CREATE TABLE ComplementoProduto (
    Codigo INT PRIMARY KEY,
    Descricao VARCHAR(60) NOT NULL,
    PrecoVenda DECIMAL(18,2) NOT NULL,
    CodSecao INT NOT NULL
);

CREATE TABLE ServidorImpressao (
    Codigo INT IDENTITY(1,1) PRIMARY KEY,
    CodComandaC INT NOT NULL,
    Tipo VARCHAR(10) NOT NULL,
    Impressora VARCHAR(30) NULL,
    Sequencia INT NULL,
    CodEmp INT NOT NULL,
    Observacao VARCHAR(250) NULL,
    NumeroComanda VARCHAR(20) NULL
);
