-- 002_GalveTix database: the four tables the library reads and writes (Working.cs, ConsultaLoteRPS.cs),
-- and seed rows for company 1 and its invoice 77. db/setup.sh fills in the schema folder and the
-- certificate serial. Safe to apply again: the seed rows are put back as they were.
CREATE TABLE IF NOT EXISTS Empresa (
  Empresa INT NOT NULL PRIMARY KEY,
  Fantasia VARCHAR(60),
  HostSmtp VARCHAR(100),
  EmailRemetente VARCHAR(100),
  EmailSenha VARCHAR(50),
  EmailPorta INT,
  EmailAutenticacaoSSL CHAR(1),
  EnvioEmailAutomatico CHAR(1),
  EnviarEmailContador CHAR(1),
  EmailContador VARCHAR(100),
  ConfirmacaoLeitura CHAR(1)
);

CREATE TABLE IF NOT EXISTS Parametro (
  Empresa INT NOT NULL PRIMARY KEY,
  DiretorioXmlGerado VARCHAR(255),
  DiretorioXmlAssinado VARCHAR(255),
  DiretorioXmlProcessado VARCHAR(255),
  DiretorioPdf VARCHAR(255),
  DiretorioXmlRetorno VARCHAR(255),
  DiretorioSchema VARCHAR(255),
  DiretorioModeloPdf VARCHAR(255),
  DiretorioBoleto VARCHAR(255),
  CaminhoLogotipoEmpresa VARCHAR(255),
  CaminhoLogotipoPrefeitura VARCHAR(255),
  CertificadoNumeroSerie VARCHAR(40),
  BaixarDanfsePrefeitura CHAR(1)
);

CREATE TABLE IF NOT EXISTS ProcessamentoNFSe (
  Empresa INT NOT NULL,
  NotaFiscal INT NOT NULL,
  Emissao DATE NOT NULL,
  LoteRps VARCHAR(20),
  Situacao INT,
  Protocolo VARCHAR(50),
  DataAutorizacaoNFSe DATETIME NULL,
  CodigoVerificacao VARCHAR(50),
  ResultadoSituacaoLoteRps INT,
  DataEnvioEmail DATETIME NULL,
  PRIMARY KEY (Empresa, NotaFiscal, Emissao)
);

CREATE TABLE IF NOT EXISTS Prestador (
  Empresa INT NOT NULL,
  NotaFiscal INT NOT NULL,
  Emissao DATE NOT NULL,
  Cnpj VARCHAR(14),
  RazaoSocial VARCHAR(115),
  InscricaoMunicipal VARCHAR(15),
  CodigoMunicipio VARCHAR(7),
  PRIMARY KEY (Empresa, NotaFiscal, Emissao)
);

-- Mail through the local SMTP server (127.0.0.1:2525, no SSL).
REPLACE INTO Empresa VALUES (1, 'EMPRESA TESTE', '127.0.0.1', 'nfse@empresa.com.br', '', 2525, 'N', 'N', 'N', 'contador@empresa.com.br', 'N');

-- File folders end with '/', since the code appends file names to them.
REPLACE INTO Parametro VALUES (1, '/tmp/galvetix/gerado/', '/tmp/galvetix/assinado/', '/tmp/galvetix/processado/',
  '/tmp/galvetix/pdf/', '/tmp/galvetix/retorno/', '', '/tmp/galvetix/modelo/', '/tmp/galvetix/boleto/', '', '', '', 'N');

REPLACE INTO ProcessamentoNFSe VALUES (1, 77, '2026-12-01', '2026000000000077', 0, NULL, NULL, NULL, 0, NULL);

REPLACE INTO Prestador VALUES (1, 77, '2026-12-01', '12345678000195', 'EMPRESA TESTE LTDA', '123456', '4314902');
