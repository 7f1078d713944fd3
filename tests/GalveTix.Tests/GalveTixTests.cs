// 002_GalveTix's jobs as its example starts them, against MariaDB (002_GalveTix/db/setup.sh: company 1), the
// test certificate, the SMTP server setup.sh starts on 127.0.0.1:2525 and a stand-in (stubs/StandIns) that
// the fixture starts on the port of App.config. The chooser dialog needs a display (xvfb-run -a).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GalveTix.Exceptions;
using GalveTix.General;
using GalveTix.Models;
using GalveTix.WebServices;
using MySqlConnector;
using Xunit;

/// <summary>
/// Starts the StandIns.exe web service for GalveTixTests. As an xUnit class fixture it is built
/// once before the first test and disposed after the last, so every test shares one process.
/// </summary>
public class StandIn : IDisposable
{
    /// <summary>
    /// The mono process running StandIns.exe; Dispose kills it.
    /// </summary>
    readonly Process process;

    public StandIn()
    {
        // The port of the addresses in App.config: a stand-in of its own, so nothing sent before is known.
        int port = new Uri(ConfigurationManager.AppSettings["WebService.EnvioLoteRPSSincrono"]).Port;
        // A server already answering on the port would get the tests' requests instead of a fresh
        // process, so the constructor refuses to go on.
        if (Listening(port))
            throw new InvalidOperationException("127.0.0.1:" + port + " is already in use.");
        // Runs under mono from the test output folder, where StandIns.exe is expected, with the
        // port as its only argument.
        process = Process.Start(new ProcessStartInfo("mono", "StandIns.exe " + port)
            { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false, RedirectStandardOutput = true });
        // Polls every 100 ms, at most 100 times (about 10 seconds); the loop ends either way
        // without throwing.
        for (int i = 0; i < 100 && !Listening(port); i++) Thread.Sleep(100);

        // Mono's System.Web.Services puts its web configuration system in on first use, and that one
        // reads the test host's .exe.config, not this assembly's: let it, then put the first one back.
        FieldInfo system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        // The configuration system in place before any web service class is used; it is written
        // back after the proxy below.
        object own = system.GetValue(null);
        // Creating and disposing one generated proxy is that first use; no request is sent.
        new GalveTix.wsEnvioLoteRPSSincrono.EnvioLoteRPSSincrono().Dispose();
        system.SetValue(null, own);
    }

    static bool Listening(int port)
    {
        try { using (new TcpClient("127.0.0.1", port)) return true; }
        catch (SocketException) { return false; }
    }

    public void Dispose()
    {
        // Kill ends the process at once; Dispose then frees the Process handle.
        process.Kill();
        process.Dispose();
    }
}

/// <summary>
/// Tests the GalveTix jobs end to end. Each test writes invoice rows through ErpNfse.Program.Write,
/// submits a job to the StandIns service, stores the answer through NotaFiscalServico.Update and
/// reads it back. Each test uses its own invoice number (9001 to 9006), so one test's rows don't
/// change another's.
/// </summary>
public class GalveTixTests : IClassFixture<StandIn>
{
    /// <summary>
    /// Connection string for the test database; Serie and the tests open their own connections with
    /// it.
    /// </summary>
    const string Db = "Server=127.0.0.1;Database=galvetix;User ID=enterprise;Password=enterprise";
    static readonly DateTime Data = new DateTime(2026, 12, 1);
    /// <summary>
    /// Formatted with the current culture's short date pattern, so the tests parse stored values
    /// back with DateTime.Parse instead of comparing text.
    /// </summary>
    static readonly string Emissao = Data.ToString("d");

    /// <summary>
    /// xUnit creates a new instance per test, so company 1 is loaded before every test. This also
    /// undoes the chooser test, which leaves company 2 loaded in the static Emissor.
    /// </summary>
    public GalveTixTests()
    {
        Emissor.CarregaEmpresa(1);
    }

    /// <summary>The ERP's pending invoice (rows and nfse-&lt;LoteRps&gt;.xml), sent, with the protocol stored.</summary>
    static EnvioLoteRPSSincrono Enviada(long nf)
    {
        // Writes the rows and XML of a pending invoice for company 1 with number nf; the Submit
        // below reads them.
        ErpNfse.Program.Write(Db, 1, nf, Data);
        EnvioLoteRPSSincrono envio = new EnvioLoteRPSSincrono { NotaFiscal = nf, Emissao = Emissao };
        envio.Submit();
        // The answer's DataRecebimento is stored as the authorisation date; the query and
        // cancellation tests rely on this stored protocol.
        new NotaFiscalServico(nf) { Protocolo = envio.Protocolo, DataAutorizacao = envio.DataRecebimento }.Update();
        return envio;
    }

    static string Serie(int empresa)
    {
        using (MySqlConnection db = new MySqlConnection(Db))
        {
            db.Open();
            // ExecuteScalar gives the first column of the first row, the certificate serial number
            // stored for the company.
            MySqlCommand cmd = new MySqlCommand("SELECT CertificadoNumeroSerie FROM Parametro WHERE Empresa=@e", db);
            cmd.Parameters.AddWithValue("@e", empresa);
            return (string)cmd.ExecuteScalar();
        }
    }

    [Fact]
    public void EnviaLoteEGuardaProtocolo()
    {
        EnvioLoteRPSSincrono envio = Enviada(9001);

        Assert.False(string.IsNullOrEmpty(envio.Protocolo));
        NotaFiscalServico nota = new NotaFiscalServico(9001);
        Assert.Equal(envio.Protocolo, nota.Protocolo);
        // Both sides are parsed before comparing, since the stored text may be formatted
        // differently from the answer's.
        Assert.Equal(DateTime.Parse(envio.DataRecebimento), DateTime.Parse(nota.DataAutorizacao));
        // The signed request is saved in the company's signed-XML folder under the job's XML name;
        // this checks that the file on disk carries a signature.
        Assert.Contains("Signature", File.ReadAllText(Emissor.Empresa.DiretorioXmlAssinado + envio.GetXmlName() + ".xml"));
    }

    [Fact]
    public void ConsultaLoteEGuardaCodigoDeVerificacao()
    {
        Enviada(9002);
        // A company name with '&', and an e-mail date that the next update keeps.
        using (MySqlConnection db = new MySqlConnection(Db))
        {
            db.Open();
            MySqlCommand cmd = new MySqlCommand("UPDATE Prestador SET RazaoSocial=@r WHERE Empresa=1 AND NotaFiscal=9002", db);
            cmd.Parameters.AddWithValue("@r", "SILVA & FILHOS LTDA");
            cmd.ExecuteNonQuery();
        }
        // Stored before the query, so the last assertion shows the later Update keeps it.
        new NotaFiscalServico(9002) { DataEnvioEmail = Emissao }.Update();
        ConsultaLoteRPS consulta = new ConsultaLoteRPS { NotaFiscal = 9002, Emissao = Emissao };
        consulta.Submit();
        // Only the verification code and lot situation are set here; the e-mail date stored before
        // must survive this Update.
        NotaFiscalServico nota = new NotaFiscalServico(9002) { CodigoVerificacao = consulta.CodigoVerificacao, ResultadoSituacaoLoteRps = consulta.SituacaoLoteRps };
        nota.Update();

        // The same value 4 is expected from the answer here and from the stored row below.
        Assert.Equal(4, consulta.SituacaoLoteRps);
        Assert.Equal(StatusRps.Normal, consulta.StatusRps);
        Assert.False(string.IsNullOrEmpty(consulta.DanfseURI));
        nota = new NotaFiscalServico(9002);
        Assert.Equal(consulta.CodigoVerificacao, nota.CodigoVerificacao);
        Assert.False(string.IsNullOrEmpty(nota.CodigoVerificacao));
        Assert.Equal(4, nota.ResultadoSituacaoLoteRps);
        Assert.Equal(Data, DateTime.Parse(nota.DataEnvioEmail));
    }

    [Fact]
    public void CancelaNfseEConsultaMostraCancelada()
    {
        Enviada(9003);
        // The reason text holds '&', which has to be escaped in the request XML.
        CancelamentoNFSe cancelamento = new CancelamentoNFSe { NotaFiscal = 9003, Emissao = Emissao, TipoCancelamento = TipoCancelamento.ErroEmissao, MotivoCancelamento = "Erro na emissao & no valor" };
        cancelamento.Submit();
        ConsultaLoteRPS consulta = new ConsultaLoteRPS { NotaFiscal = 9003, Emissao = Emissao };
        consulta.Submit();

        // The id is the issuer's 14-digit CNPJ followed by the invoice number padded to nine
        // digits: 9003 gives 000009003.
        Assert.Equal("12345678000195000009003", cancelamento.IdCancelamento);
        // Duration makes the difference absolute, so the check passes with a clock up to five
        // minutes ahead or behind.
        Assert.True((DateTime.Now - DateTime.Parse(cancelamento.DataHoraCancelamento)).Duration() < TimeSpan.FromMinutes(5));
        Assert.Equal(StatusRps.Cancelado, consulta.StatusRps);
    }

    [Fact]
    public void EnviaEmailComAsConfiguracoesDaEmpresa()
    {
        string anexo = Path.GetTempFileName();
        File.WriteAllText(anexo, "xml da nota");
        // A fresh GUID in the subject picks this message out of a mail folder that other tests
        // also write to.
        string assunto = "NFS-e " + Guid.NewGuid().ToString("N");

        // Recipients are separated by ';' here; the check below finds them joined by ", " in the
        // received header.
        Emissor.Mail.Send(assunto, "Segue a NFS-e.", "cliente@exemplo.com.br;contador@empresa.com.br", false, new List<string> { anexo }, true);
        // The sent mail no longer holds the file, so the caller can write it again.
        using (new FileStream(anexo, FileMode.Open, FileAccess.Write, FileShare.None)) { }

        // The SMTP server delivers into the maildir's new subfolder; SMTP_MAILDIR overrides the
        // default root.
        string dir = Path.Combine(Environment.GetEnvironmentVariable("SMTP_MAILDIR") ?? "/tmp/enterprise-mail", "new");
        string msg = null;
        // Checks every 100 ms, up to 50 times (about five seconds); msg stays null if no file
        // holds the subject.
        for (int i = 0; i < 50 && msg == null; i++, Thread.Sleep(100))
            msg = Directory.GetFiles(dir).Select(File.ReadAllText).FirstOrDefault(t => t.Contains(assunto));
        Assert.NotNull(msg);
        Assert.Contains("X-RcptTo: cliente@exemplo.com.br, contador@empresa.com.br", msg);
        // The call passes no sender, so this header's address comes from the loaded company's mail
        // settings.
        Assert.Contains("Disposition-Notification-To: nfse@empresa.com.br", msg);
        Assert.Contains("filename=" + Path.GetFileName(anexo), msg);
    }

    [Fact]
    public void CodigoDeErroNaRespostaViraWebServiceException()
    {
        // No protocol stored: the query sends CNPJ + invoice, which the service doesn't know.
        ErpNfse.Program.Write(Db, 1, 9004, Data);
        ConsultaLoteRPS consulta = new ConsultaLoteRPS { NotaFiscal = 9004, Emissao = Emissao };

        // The error code in the service's answer reaches the caller as a WebServiceException
        // holding a list of errors; Single fails unless the list has exactly one entry.
        WebServiceException ex = Assert.Throws<WebServiceException>(() => consulta.Submit());
        Assert.Equal("E86", ex.errors.Single().Codigo);
        // The message carries the same CNPJ-plus-invoice id that the cancellation uses, here built
        // for 9004.
        Assert.Contains("12345678000195000009004", ex.errors[0].Mensagem);
    }

    [Fact]
    public void PedidoForaDoSchemaViraValidationException()
    {
        ErpNfse.Program.Write(Db, 1, 9005, Data);
        CancelamentoNFSe cancelamento = new CancelamentoNFSe { NotaFiscal = 9005, Emissao = Emissao, TipoCancelamento = TipoCancelamento.ErroEmissao, MotivoCancelamento = "" };

        // An empty reason fails the schema, so Submit throws before any answer is written; the
        // file check below confirms this.
        ValidationException ex = Assert.Throws<ValidationException>(() => cancelamento.Submit());
        Assert.Contains("MotivoCancelamento", ex.errors.Single().Message);
        Assert.False(File.Exists(Emissor.Empresa.DiretorioXmlRetorno + cancelamento.GetXmlName() + ".xml"));
    }

    [Fact]
    public void SemCertificadoDaTabelaEscolheNoDialogoOuNaoAssina()
    {
        using (MySqlConnection db = new MySqlConnection(Db))
        {
            db.Open();
            // REPLACE deletes any row with the same key before inserting, so the test can run
            // again. The SELECT fills columns by position, so these lists must follow the tables'
            // column order.
            new MySqlCommand("REPLACE INTO Empresa SELECT 2, Fantasia, HostSmtp, EmailRemetente, EmailSenha, EmailPorta, EmailAutenticacaoSSL, EnvioEmailAutomatico, " +
                "EnviarEmailContador, EmailContador, ConfirmacaoLeitura FROM Empresa WHERE Empresa=1", db).ExecuteNonQuery();
            // Company 2's Parametro row is a copy of company 1's, with the literal '01' in one
            // column position.
            new MySqlCommand("REPLACE INTO Parametro SELECT 2, DiretorioXmlGerado, DiretorioXmlAssinado, DiretorioXmlProcessado, DiretorioPdf, DiretorioXmlRetorno, " +
                "DiretorioSchema, DiretorioModeloPdf, DiretorioBoleto, CaminhoLogotipoEmpresa, CaminhoLogotipoPrefeitura, '01', BaixarDanfsePrefeitura FROM Parametro WHERE Empresa=1", db).ExecuteNonQuery();
            // Copies company 1's Prestador row for invoice 77 to company 2.
            new MySqlCommand("REPLACE INTO Prestador SELECT 2, NotaFiscal, Emissao, Cnpj, RazaoSocial, InscricaoMunicipal, CodigoMunicipio FROM Prestador WHERE Empresa=1 AND NotaFiscal=77", db).ExecuteNonQuery();
        }

        // The user answers the chooser: OK picks the listed certificate, Cancel leaves none.
        Assert.Equal(Serie(1), CarregaComDialogo(2, DialogResult.OK).SerialNumber);
        // Cancel in the chooser leaves Emissor.Certificado null.
        Assert.Null(CarregaComDialogo(2, DialogResult.Cancel));
        // Company 2 is still loaded from the call above; its invoice 9006 is written and then sent
        // with no certificate.
        ErpNfse.Program.Write(Db, 2, 9006, Data);
        EnvioLoteRPSSincrono envio = new EnvioLoteRPSSincrono { NotaFiscal = 9006, Emissao = Emissao };
        // Responde answers Cancel to any form opened during Submit, so a chooser shown there
        // cannot block the test.
        SignatureException ex = Assert.Throws<SignatureException>(() => Responde(DialogResult.Cancel, envio.Submit));
        Assert.Equal("Nenhum certificado foi encontrado.", ex.Message);
    }

    /// <summary>
    /// Loads the company while the dialog is being answered, then returns the certificate Emissor
    /// holds afterwards.
    /// </summary>
    static System.Security.Cryptography.X509Certificates.X509Certificate2 CarregaComDialogo(long empresa, DialogResult resposta)
    {
        Responde(resposta, () => Emissor.CarregaEmpresa(empresa));
        return Emissor.Certificado;
    }

    /// <summary>Answers the dialog from a timer: Mono raises Application.Idle just before its loop waits for the
    /// next X event, and the dialog's loop sees the answer only after a message, which may not come.</summary>
    static void Responde(DialogResult resposta, Action acao)
    {
        using (var relogio = new System.Windows.Forms.Timer { Interval = 100 })
        {
            // The forms are copied to a list first because setting DialogResult on a modal form
            // closes it, which changes Application.OpenForms during the loop.
            relogio.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.DialogResult = resposta; };
            relogio.Start();
            // The action runs on the calling thread. The Windows Forms timer ticks only while a
            // message loop runs, such as the dialog's. Leaving the using block stops and disposes
            // the timer.
            acao();
        }
    }
}
