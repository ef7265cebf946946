-- SQL Server schema (T-SQL): every table and column that the repositories' SQL Server SQL uses.
-- The stand-in in stubs/SqlServer loads it at its start, one database for every name.
CREATE TABLE [dbo].[user_profile] ([idUser] INT, [idProfile] INT);
CREATE TABLE [dbo].[profile] ([id] INT IDENTITY(1,1) PRIMARY KEY, [idSystem] INT, [description] NVARCHAR(200));
CREATE TABLE [dbo].[system] ([id] INT PRIMARY KEY, [description] NVARCHAR(200));
CREATE TABLE [dbo].[profile_area] ([idProfile] INT, [idArea] INT);
CREATE TABLE [dbo].[area] ([id] INT PRIMARY KEY, [uri] NVARCHAR(200));
CREATE TABLE [dbo].[AnuncianteResponsavel] ([IdAnunciante] INT, [IdEmpresa] INT, [IdUsuario] INT, [Veiculo] BIT);
CREATE TABLE [dbo].[AnuncianteConta] ([IdAnunciante] INT, [IdAgencia] INT);
CREATE TABLE [dbo].[AssocieStatus] ([idAssocieStatus] INT PRIMARY KEY, [associeStatus] NVARCHAR(100));
CREATE TABLE [dbo].[Associe] ([protocolo] BIGINT PRIMARY KEY, [idAssocieStatus] INT, [dataHoraStatus] DATETIME, [dataHoraSolicitacao] DATETIME,
    [idFiliacao] INT, [filiacao] NVARCHAR(100), [razaoSocial] NVARCHAR(200), [cnpj] NVARCHAR(20), [inscricaoEstadual] NVARCHAR(20),
    [inscricaoMunicipal] NVARCHAR(20), [websiteEmpresa] NVARCHAR(200), [cep] NVARCHAR(10), [endereco] NVARCHAR(200), [nro] NVARCHAR(20),
    [complemento] NVARCHAR(100), [bairro] NVARCHAR(100), [cidade] NVARCHAR(100), [estado] NVARCHAR(2), [associado] NVARCHAR(100),
    [observacoes] NVARCHAR(4000), [estados] NVARCHAR(200));
CREATE TABLE [dbo].[associeResponsavel] ([idAssocieResponsavel] INT IDENTITY(1,1) PRIMARY KEY, [protocolo] BIGINT, [titulo] NVARCHAR(50),
    [nome] NVARCHAR(200), [cargo] NVARCHAR(100), [email] NVARCHAR(200), [telefone] NVARCHAR(30));
CREATE TABLE [dbo].[associeVeiculo] ([idAssocieVeiculo] INT IDENTITY(1,1) PRIMARY KEY, [protocolo] BIGINT, [titulo] NVARCHAR(200),
    [dataLancamento] DATETIME, [dataEncerramento] DATETIME, [possuiEdicaoDigital] NVARCHAR(10), [segmento] NVARCHAR(100),
    [subsegmento] NVARCHAR(100), [tipoCirculacao] NVARCHAR(100), [mediaVeiculo] NVARCHAR(100), [periodicidade] NVARCHAR(100),
    [suplementoDaPublicacao] NVARCHAR(200), [url] NVARCHAR(200), [analytics] NVARCHAR(200), [local] NVARCHAR(100), [cidade] NVARCHAR(100),
    [contribuicao] NVARCHAR(100), [exibicaoDigital] NVARCHAR(100), [exibicaoEstatico] NVARCHAR(100), [modalidadeFixo] NVARCHAR(100),
    [modalidadeMovel] NVARCHAR(100));
CREATE TABLE [dbo].[website] ([idWebsite] INT IDENTITY(1,1) PRIMARY KEY, [website] NVARCHAR(200));
CREATE TABLE [dbo].[Company] ([idCompany] INT PRIMARY KEY, [codFiliado] INT);
CREATE TABLE [dbo].[Veiculo] ([IdVeiculo] INT PRIMARY KEY, [IdCompany] INT, [Descricao] NVARCHAR(200), [Email] NVARCHAR(200));
CREATE TABLE [dbo].[VeiculoPI] ([IdVeiculoPI] INT PRIMARY KEY, [Nome] NVARCHAR(200));
CREATE TABLE [dbo].[StatusCampanha] ([IdStatusCampanha] INT PRIMARY KEY, [Descricao] NVARCHAR(100));
CREATE TABLE [dbo].[Circuito] ([IdCircuito] INT PRIMARY KEY, [Digital] BIT);
CREATE TABLE [dbo].[Campanha] ([IdCampanha] INT PRIMARY KEY, [IdVeiculo] INT, [IdVeiculoPI] INT, [Titulo] NVARCHAR(200), [IdAnunciante] INT,
    [Anunciante] NVARCHAR(200), [Marca] NVARCHAR(200), [Agencia] NVARCHAR(200), [TipoPerfil] INT, [CodigoFiliado] INT,
    [UltimaAtualizacao] DATETIME, [IdStatusCampanha] INT, [DataCadastro] DATETIME, [DataInicio] DATETIME, [DataFim] DATETIME,
    [NumeroPI] NVARCHAR(50));
CREATE TABLE [dbo].[CampanhaOp] ([IdCampanha] INT, [CodigoOp] NVARCHAR(50), [Tempo] INT, [Ativo] BIT);
CREATE TABLE [dbo].[CampanhaCircuito] ([IdCampanha] INT, [IdCircuito] INT);
CREATE TABLE [dbo].[CampanhaChanges] ([IdCampanha] INT, [IdStatusCampanha] INT, [Data] DATETIME);
CREATE TABLE [dbo].[CampanhaRelatorio] ([DataCampanha] DATETIME, [QtdePontos] INT, [QtdeTelas] INT, [QtdeExibicoes] INT);
CREATE TABLE [dbo].[CampanhaDashboardPrevisto] ([Data] DATETIME, [DiaDaSemana] NVARCHAR(20), [IdCampanha] INT, [IdCampanhaPontoOoh] INT,
    [IdCircuito] INT, [Circuito] NVARCHAR(200), [IdPontoOoh] INT, [CodigoPontoOohFiliado] NVARCHAR(50), [Ponto] NVARCHAR(200),
    [Setor] NVARCHAR(100), [IdAdminAreaLevel1] NVARCHAR(10), [AdminAreaLevel1ShortName] NVARCHAR(10), [AdminAreaLevel1LongName] NVARCHAR(100),
    [IdAdminAreaLevel2] NVARCHAR(20), [AdminAreaLevel2LongName] NVARCHAR(100), [TotalPrevistoCircuito] INT, [QtdDias] INT,
    [TotalTelasCircuitoNoDia] INT, [TotalTelasCircuito] INT, [Telas] INT, [Previsto] INT);
CREATE TABLE [dbo].[CampanhaDashboardRealizado] ([Data] DATETIME, [Hora] TIME, [IdCampanha] INT, [IdCampanhaPontoOoh] INT, [IdCircuito] INT,
    [Telas] INT, [Realizado] INT);
CREATE TABLE [dbo].[CampanhaDashboardInvalidado] ([Data] DATETIME, [Hora] TIME, [IdCampanha] INT, [IdCampanhaPontoOoh] INT, [IdCircuito] INT,
    [Telas] INT, [Realizado] INT, [IdStatusInvalidado] INT, [QtdDiasAtrasado] INT, [Insercoes] INT);
