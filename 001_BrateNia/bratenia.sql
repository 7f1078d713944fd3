-- The 001_BrateNia (Gerenciador NF-e) database in its plainest working form, for MariaDB behind stubs/OleDb:
-- the structure the start-up upgrade (frmInicial.ModificaEstruturas) starts from, i.e. before Parametro.Versao,
-- and the seed rows: one company with its folders, the NF-e situations and the two events.
-- Recreates every table. Run by setup-db.sh, which sets @pasta to the company's folder of 005_nfec's layout
-- (PathPrincipal\ChaveDeRegistro, see 005_nfec/setup-registry.sh), with "\" separators as the code and 005_nfec
-- build and split paths (MONO_IOMAP=all maps them to "/").
SET @pasta = COALESCE(@pasta, '/root/nfec/nfe');
SET @b = CHAR(92);

DROP TABLE IF EXISTS MensagemFazerCCe, XmlAutorizacao, RegistroEvento, Evento, ErroNFe, Cobranca, Produto, Total,
  Observacao, Identificacao, Transporte, Destinatario, Emitente, ProcessamentoNFe, Situacao, Parametro, Empresa;

CREATE TABLE Empresa (
  Empresa INT NOT NULL PRIMARY KEY,
  Fantasia VARCHAR(60) NULL,
  RazaoSocial VARCHAR(100) NULL,
  EnviarEmailNFe VARCHAR(1) NULL,
  EnviarEmailContador VARCHAR(1) NULL,
  EnviarEmailTransportadora VARCHAR(1) NULL,
  EnviarEmailBoleto VARCHAR(1) NULL,
  ConfirmacaoLeitura VARCHAR(1) NULL,
  HostSmtp VARCHAR(100) NULL,
  EmailRemetente VARCHAR(100) NULL,
  EmailSenha VARCHAR(50) NULL,
  EmailContador VARCHAR(255) NULL,
  EmailPorta INT NULL,
  EmailAutenticacaoSSL BOOLEAN NULL,
  VesaoSistema VARCHAR(20) NULL
);

CREATE TABLE Parametro (
  Empresa INT NOT NULL PRIMARY KEY,
  ChaveDeRegistro VARCHAR(50) NULL,
  DiretorioArquivos VARCHAR(255) NULL,
  DiretorioNFe VARCHAR(255) NULL,
  DiretorioNFeAssinado VARCHAR(255) NULL,
  DiretorioNFeProcessado VARCHAR(255) NULL,
  DiretorioNFeDanfe VARCHAR(255) NULL,
  DiretorioNFeRetorno VARCHAR(255) NULL,
  DiretorioNFeBoleto VARCHAR(255) NULL,
  FusoHorario VARCHAR(6) NULL,
  ImpressaoDanfe VARCHAR(1) NULL,
  GerarArquivoPdf VARCHAR(1) NULL
);

CREATE TABLE Situacao (
  CodigoSituacao INT NOT NULL PRIMARY KEY,
  Descricao VARCHAR(50) NULL,
  PermiteExclusao VARCHAR(1) NULL
);

CREATE TABLE ProcessamentoNFe (
  Empresa INT NOT NULL,
  NotaFiscal INT NOT NULL,
  Emissao DATE NOT NULL,
  CodigoSituacao INT NOT NULL,
  ChaveAcessoNFe VARCHAR(44) NULL,
  NumeroLoteEnvio INT NULL,
  NumeroReciboNFe VARCHAR(15) NULL,
  NumeroProtocoloNFe VARCHAR(15) NULL,
  DataAutorizacaoNFe DATETIME NULL,
  DataEnvioEmail DATETIME NULL,
  DataEnvioEmailCancelamento DATETIME NULL,
  NumeroProtocoloCancelamento VARCHAR(15) NULL,
  DataCancelamento DATETIME NULL,
  JustificativaCancelamento VARCHAR(255) NULL,
  DataHoraGeracao DATETIME NOT NULL,
  PRIMARY KEY (Empresa, NotaFiscal, Emissao)
);

CREATE TABLE Emitente (
  Empresa INT NOT NULL, NotaFiscal INT NOT NULL, Emissao DATE NOT NULL,
  NomeFantasia VARCHAR(60) NULL,
  PRIMARY KEY (Empresa, NotaFiscal, Emissao)
);

CREATE TABLE Destinatario (
  Empresa INT NOT NULL, NotaFiscal INT NOT NULL, Emissao DATE NOT NULL,
  CodigoCliente INT NULL,
  RazaoSocial VARCHAR(60) NULL,
  NomeMunicipio VARCHAR(60) NULL,
  Email VARCHAR(255) NULL,
  PRIMARY KEY (Empresa, NotaFiscal, Emissao)
);

CREATE TABLE Transporte (
  Empresa INT NOT NULL, NotaFiscal INT NOT NULL, Emissao DATE NOT NULL,
  RazaoSocial VARCHAR(60) NULL,
  Email VARCHAR(255) NULL,
  PRIMARY KEY (Empresa, NotaFiscal, Emissao)
);

CREATE TABLE Cobranca (Empresa INT NOT NULL, NotaFiscal INT NOT NULL, Emissao DATE NOT NULL);
CREATE TABLE Produto (Empresa INT NOT NULL, NotaFiscal INT NOT NULL, Emissao DATE NOT NULL);
CREATE TABLE Total (Empresa INT NOT NULL, NotaFiscal INT NOT NULL, Emissao DATE NOT NULL);
CREATE TABLE Observacao (Empresa INT NOT NULL, NotaFiscal INT NOT NULL, Emissao DATE NOT NULL);
CREATE TABLE Identificacao (Empresa INT NOT NULL, NotaFiscal INT NOT NULL, Emissao DATE NOT NULL);

CREATE TABLE ErroNFe (
  Empresa INT NOT NULL, NotaFiscal INT NOT NULL, Emissao DATE NOT NULL,
  Codigo INT NULL,
  Descricao LONGTEXT NULL,
  Data DATETIME NULL
);

CREATE TABLE Evento (
  CodigoEvento INT NOT NULL PRIMARY KEY,
  Descricao VARCHAR(60) NULL
);

CREATE TABLE RegistroEvento (
  IdRegistroEvento INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  CodigoEvento INT NOT NULL,
  Data DATETIME NOT NULL,
  Empresa INT NOT NULL,
  NotaFiscal DOUBLE NOT NULL,
  Emissao DATE NOT NULL,
  Texto LONGTEXT NOT NULL,
  Protocolo VARCHAR(50) NULL,
  RetornoSefaz VARCHAR(255) NULL,
  NumeroLote INT NULL,
  SequencialCCe INT NULL,
  SequencialCancel INT NULL,
  CONSTRAINT EventoRegistroEvento FOREIGN KEY (CodigoEvento) REFERENCES Evento (CodigoEvento)
);

-- VesaoSistema: the system version whose structure the database holds once the start-up upgrade has run (its
-- first step adds ProcessamentoNFe.DataEnvioEmailCCe, the older updater's step for versions below 2.0.4.8).
INSERT INTO Empresa (Empresa, Fantasia, RazaoSocial, EnviarEmailNFe, EnviarEmailContador, EnviarEmailTransportadora,
  EnviarEmailBoleto, ConfirmacaoLeitura, HostSmtp, EmailRemetente, EmailSenha, EmailContador, EmailPorta,
  EmailAutenticacaoSSL, VesaoSistema)
VALUES (1, 'Empresa Teste', 'Empresa Teste Ltda', 'S', 'N', 'N', 'N', 'N', '127.0.0.1', 'nfe@empresa.teste', '',
  '', 2525, FALSE, '2.0.4.8');

INSERT INTO Parametro (Empresa, ChaveDeRegistro, DiretorioArquivos, DiretorioNFe, DiretorioNFeAssinado,
  DiretorioNFeProcessado, DiretorioNFeDanfe, DiretorioNFeRetorno, DiretorioNFeBoleto, FusoHorario, ImpressaoDanfe,
  GerarArquivoPdf)
VALUES (1, 'nfe', CONCAT(@pasta, @b, 'arquivos', @b), CONCAT(@pasta, @b, 'arquivos', @b), CONCAT(@pasta, @b, 'arquivos', @b, 'assinado', @b),
  CONCAT(@pasta, @b, 'arquivos', @b, 'procNFe', @b), CONCAT(@pasta, @b, 'Danfe', @b), CONCAT(@pasta, @b, 'retornos', @b),
  CONCAT(@pasta, @b, 'Boleto', @b), '-03:00', 'N', 'S');

INSERT INTO Situacao (CodigoSituacao, Descricao, PermiteExclusao) VALUES
  (0, 'Gerada', 'S'),
  (1, 'Validada', 'S'),
  (2, 'Em processamento', 'N'),
  (3, 'Autorizada', 'N'),
  (4, 'Não autorizada', 'S'),
  (5, 'Erro de validação', 'S'),
  (6, 'Cancelada', 'N'),
  (7, 'Denegada', 'N');

INSERT INTO Evento (CodigoEvento, Descricao) VALUES
  (110110, 'Carta de Correção Eletrônica'),
  (110111, 'Cancelamento');
