// Statements copied from 001_BrateNia (frmEmissor.cs, frmInicial.cs, Comum.cs) run through
// stubs/OleDb against the local MariaDB (stubs/OleDb/setup-mariadb.sh creates database oledbtest).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Xunit;

public class OleDbTests
{
    const string Cs = "Provider=Microsoft.Jet.OLEDB.4.0;Server=127.0.0.1;Database=oledbtest;User ID=enterprise;Password=enterprise";

    public OleDbTests()
    {
        Run("DROP TABLE IF EXISTS RegistroEvento, Evento, Situacao, Empresa, Parametro, ProcessamentoNFe, Emitente, Destinatario",
            "CREATE TABLE Situacao (CodigoSituacao LONG NOT NULL, Descricao TEXT(50), PermiteExclusao TEXT(1))",
            "CREATE TABLE Empresa (Empresa LONG NOT NULL, Fantasia TEXT(50), VesaoSistema TEXT(10))",
            "CREATE TABLE Parametro (Empresa LONG NOT NULL, DiretorioNFeDanfe TEXT(255))",
            "CREATE TABLE ProcessamentoNFe (Empresa LONG, NotaFiscal LONG, Emissao DATE, CodigoSituacao LONG, ChaveAcessoNFe TEXT(44), NumeroProtocoloNFe TEXT(15), " +
            "DataAutorizacaoNFe DATETIME, DataEnvioEmail DATETIME, DataEnvioEmailCancelamento DATETIME, DataEnvioEmailCCe DATETIME, DataHoraGeracao DATETIME)",
            "CREATE TABLE Emitente (Empresa LONG, NotaFiscal LONG, Emissao DATE, NomeFantasia TEXT(50))",
            "CREATE TABLE Destinatario (Empresa LONG, NotaFiscal LONG, Emissao DATE, RazaoSocial TEXT(50), Fantasia TEXT(50), NomeMunicipio TEXT(50), Email TEXT(50), CodigoCliente LONG)",
            // Comum.cs:222-242
            "CREATE TABLE Evento (CodigoEvento LONG NOT NULL, Descricao TEXT(60) NULL, CONSTRAINT PK_CodigoEvento PRIMARY KEY(CodigoEvento))",
            "CREATE TABLE RegistroEvento (IdRegistroEvento AUTOINCREMENT NOT NULL,CodigoEvento LONG NOT NULL,Data DATETIME NOT NULL,Empresa LONG NOT NULL,NotaFiscal DOUBLE NOT NULL" +
            ",Emissao DATE NOT NULL,Texto MEMO NOT NULL,Protocolo TEXT(50) NULL,RetornoSefaz TEXT(255) NULL,NumeroLote LONG NULL,SequencialCCe LONG NULL,CONSTRAINT PK_IdRegistroEvento PRIMARY KEY(IdRegistroEvento))",
            "INSERT INTO Situacao VALUES (0, 'Gerada', 'S'), (3, 'Autorizada', 'N'), (6, 'Cancelada', 'N')",
            "INSERT INTO Empresa VALUES (1, 'Loja', '2.0.4.8')",
            @"INSERT INTO Parametro VALUES (1, 'C:\NFe\Danfe\'), (2, 'D:\x''y\Danfe')");
        for (int nf = 1; nf <= 5; nf++)
        {
            string emissao = nf == 2 ? "#05/03/2024#" : "#03/05/2024#";
            Run($"INSERT INTO ProcessamentoNFe (Empresa, NotaFiscal, Emissao, CodigoSituacao, DataHoraGeracao) VALUES (1, {nf}, {emissao}, {(nf == 5 ? 6 : 0)}, #03/05/2024 10:0{nf}:00#)",
                $"INSERT INTO Emitente VALUES (1, {nf}, {emissao}, 'Loja')",
                $"INSERT INTO Destinatario VALUES (1, {nf}, {emissao}, 'Cliente {nf}', NULL, 'Porto Alegre', 'c@x.com', {nf})");
        }
    }

    static void Run(params string[] sql)
    {
        using (var c = new OleDbConnection(Cs)) { c.Open(); foreach (var s in sql) new OleDbCommand(s, c).ExecuteNonQuery(); }
    }

    // frmEmissor.cs:807-817 SelectConsultaGrade
    static string SelectConsultaGrade(int top = 0)
    {
        return "SELECT"
            + (top > 0 ? " TOP " + top.ToString() : "")
            + " PNF.NotaFiscal, PNF.Emissao, PNF.DataAutorizacaoNFe, EMI.NomeFantasia, DES.RazaoSocial, DES.Fantasia, DES.NomeMunicipio, SIT.CodigoSituacao, SIT.Descricao, PNF.ChaveAcessoNFe, PNF.NumeroProtocoloNFe, PNF.DataEnvioEmail, SIT.PermiteExclusao, DES.Email, EVT.CodigoEvento, PNF.DataEnvioEmailCancelamento, PNF.DataEnvioEmailCCe, DES.CodigoCliente,PNF.DataHoraGeracao" +
                " FROM ((((ProcessamentoNFe AS PNF" +
                    " INNER JOIN Emitente AS EMI ON EMI.Empresa=PNF.Empresa AND EMI.NotaFiscal=PNF.NotaFiscal AND EMI.Emissao=PNF.Emissao)" +
                    " INNER JOIN Destinatario AS DES ON DES.Empresa=PNF.Empresa AND DES.NotaFiscal=PNF.NotaFiscal AND DES.Emissao=PNF.Emissao)" +
                    " INNER JOIN Situacao AS SIT ON SIT.CodigoSituacao = PNF.CodigoSituacao)" +
                    " LEFT  JOIN (SELECT DISTINCT CodigoEvento,Emissao,NotaFiscal,Empresa FROM RegistroEvento WHERE CodigoEvento=110110) AS EVT ON PNF.Emissao = EVT.Emissao AND PNF.NotaFiscal = EVT.NotaFiscal AND PNF.Empresa = EVT.Empresa)";
    }

    [Fact]
    public void TopLimitsItsOwnSelectInSubQueriesAndUnionBranch()
    {
        using (var bancoNFe = new OleDbConnection(Cs))
        {
            bancoNFe.Open();
            // frmEmissor.cs:388 CarregaSituacao
            OleDbDataAdapter daSituacao = new OleDbDataAdapter("SELECT TOP 1 -1 AS CodigoSituacao, 'Todas' AS Descricao FROM Empresa " +
                                                                " UNION ALL SELECT CodigoSituacao, Descricao FROM Situacao ORDER BY CodigoSituacao ASC", bancoNFe);
            DataSet ds = new DataSet("Situacao");
            daSituacao.Fill(ds, "Situacoes");
            var t = ds.Tables["Situacoes"];
            Assert.Equal(new[] { "Todas", "Gerada", "Autorizada", "Cancelada" }, new[] { t.Rows[0][1], t.Rows[1][1], t.Rows[2][1], t.Rows[3][1] });
            Assert.Equal(-1, (int)t.Rows[0]["CodigoSituacao"]);

            // frmEmissor.cs:883-894 CarregaGrid, page 2 of 2 rows each
            int LimiteResultadosPorPagina = 2, pagina = 2, empresa = 1;
            string sql = SelectConsultaGrade(LimiteResultadosPorPagina * pagina) + " WHERE PNF.Empresa= " + empresa;
            sql += " ORDER BY PNF.DataHoraGeracao DESC";
            sql = "SELECT TOP " + LimiteResultadosPorPagina.ToString() + " * FROM (" + sql + ") AS SUB ORDER BY DataHoraGeracao ASC";
            sql = "SELECT * FROM (" + sql + ") AS SUB2 ORDER BY DataHoraGeracao DESC";
            var notas = new List<string>();
            OleDbDataReader dataReader = new OleDbCommand(sql, bancoNFe).ExecuteReader();
            while (dataReader.Read())
                notas.Add(dataReader["NotaFiscal"].ToString() + " " + ((DateTime)dataReader["DataHoraGeracao"]).ToString("HH:mm"));
            Assert.Equal(new[] { "3 10:03", "2 10:02" }, notas);
        }
    }

    [Fact]
    public void DateLiteralsAreMonthFirst()
    {
        using (var bancoNFe = new OleDbConnection(Cs))
        {
            bancoNFe.Open();
            // frmEmissor.cs:429-431, Conexao.Fd gives #MM/dd/yyyy#: NF 1 was issued on 5 March, NF 2 on 3 May
            string upd = "UPDATE ProcessamentoNFe SET CodigoSituacao=1 WHERE Empresa=1 AND NotaFiscal={0} AND Emissao=#03/05/2024#";
            Assert.Equal(1, new OleDbCommand(string.Format(upd, 1), bancoNFe).ExecuteNonQuery());
            Assert.Equal(0, new OleDbCommand(string.Format(upd, 2), bancoNFe).ExecuteNonQuery());
            // Comum.cs:207
            new OleDbCommand("UPDATE ProcessamentoNFe SET DataEnvioEmailCancelamento=#01/01/1900 00:00:01# WHERE CodigoSituacao=6", bancoNFe).ExecuteNonQuery();
            var rs = new OleDbCommand("SELECT DataEnvioEmailCancelamento FROM ProcessamentoNFe WHERE NotaFiscal=5", bancoNFe).ExecuteReader();
            Assert.True(rs.Read());
            Assert.Equal(new DateTime(1900, 1, 1, 0, 0, 1), rs["DataEnvioEmailCancelamento"]);
        }
    }

    [Fact]
    public void AlterColumnWidensAndPositionalParameterBinds()
    {
        using (OleDbConnection conexao = new OleDbConnection(Cs))
        {
            conexao.Open();
            // Comum.cs:257 and 287-288
            new OleDbCommand("ALTER TABLE Destinatario ALTER COLUMN Email TEXT(255) NULL", conexao).ExecuteNonQuery();
            OleDbCommand cmd = new OleDbCommand("UPDATE Empresa Set VesaoSistema=?", conexao);
            cmd.Parameters.AddWithValue("@VesaoSistema", "2.0.5.0");
            cmd.ExecuteNonQuery();
            string email = new string('a', 200) + "@x.com";
            Assert.Equal(1, new OleDbCommand("UPDATE Destinatario SET Email='" + email + "' WHERE NotaFiscal=1", conexao).ExecuteNonQuery());
            var rs = new OleDbCommand("SELECT Email, VesaoSistema FROM Destinatario, Empresa WHERE NotaFiscal=1", conexao).ExecuteReader();
            Assert.True(rs.Read());
            Assert.Equal(email, rs["Email"]);
            Assert.Equal("2.0.5.0", rs["VesaoSistema"]);
        }
    }

    [Fact]
    public void CommandRunsWhileReaderIsOpenAndBackslashesStay()
    {
        using (var cdb = new OleDbConnection(Cs))
        {
            cdb.Open();
            // frmInicial.cs:209-230 (migration step 4, without creating the folder)
            new OleDbCommand("ALTER TABLE Parametro ADD DiretorioNFeModelos TEXT(255) NULL", cdb).ExecuteNonQuery();
            var leitor1 = new OleDbCommand("SELECT Empresa,DiretorioNFeDanfe FROM Parametro", cdb).ExecuteReader();
            Assert.True(leitor1.HasRows);
            while (leitor1.Read())
            {
                var endDanfe = leitor1["DiretorioNFeDanfe"].ToString().Replace("Danfe", "Modelos");
                new OleDbCommand("UPDATE Parametro SET DiretorioNFeModelos='" + endDanfe.Replace("'", "''") + "' WHERE Empresa=" + leitor1["Empresa"].ToString(), cdb).ExecuteNonQuery();
            }
            leitor1.Close();
            var rs = new OleDbCommand("SELECT DiretorioNFeModelos FROM Parametro ORDER BY Empresa", cdb).ExecuteReader();
            rs.Read();
            Assert.Equal(@"C:\NFe\Modelos\", rs["DiretorioNFeModelos"]);
            rs.Read();
            Assert.Equal(@"D:\x'y\Modelos", rs["DiretorioNFeModelos"]);
        }
    }

    [Fact]
    public void SchemaColumnsShowAnAddedColumn()
    {
        using (var cdb = new OleDbConnection(Cs))
        {
            cdb.Open();
            // frmInicial.cs:32-42 with Conexao.ExisteColuna (Conexao.cs:107-115)
            Func<bool> existeColuna = () => cdb.GetSchema("COLUMNS").Select("TABLE_NAME='Parametro' AND COLUMN_NAME='Versao'").Length > 0;
            Assert.False(existeColuna());
            new OleDbCommand("ALTER TABLE Parametro ADD Versao LONG NULL", cdb).ExecuteNonQuery();
            new OleDbCommand("UPDATE Parametro SET Versao = 1", cdb).ExecuteNonQuery();
            Assert.True(existeColuna());
            var reader = new OleDbCommand("SELECT Versao FROM Parametro", cdb).ExecuteReader();
            Assert.True(reader.HasRows && reader.Read());
            Assert.Equal(1, Convert.ToInt32(reader["Versao"].ToString()));
        }
    }
}
