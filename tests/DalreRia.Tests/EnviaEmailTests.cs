/*
 * Sends one message with copies, an attachment and a read receipt through EnviaEmail to the local
 * SMTP server, then finds the delivered file by its subject and checks the headers and body.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DalreRia;
using Xunit;

// Needs the SMTP server that setup.sh starts on 127.0.0.1:2525, keeping each message in SMTP_MAILDIR.
public class EnviaEmailTests
{
    /// <summary>
    /// Polls up to 50 times, 100 ms apart (about 5 seconds), for a file containing the subject;
    /// returns null if none arrives.
    /// </summary>
    static string Recebida(string assunto)
    {
        string dir = Path.Combine(Environment.GetEnvironmentVariable("SMTP_MAILDIR") ?? "/tmp/enterprise-mail", "new");
        for (int i = 0; i < 50; i++, Thread.Sleep(100))
        {
            string texto = Directory.GetFiles(dir).Select(File.ReadAllText).FirstOrDefault(t => t.Contains(assunto));
            if (texto != null) return texto;
        }
        return null;
    }

    [Fact]
    public void EnviaMensagemComCopiasAnexoEConfirmacao()
    {
        string anexo = Path.GetTempFileName();
        File.WriteAllText(anexo, "conteudo do anexo");
        // The GUID makes the subject unique, so Recebida finds this run's message among older
        // ones.
        string assunto = "NF-e " + Guid.NewGuid().ToString("N");
        EnviaEmail email = new EnviaEmail
        {
            HostSmtp = "127.0.0.1", Porta = 2525, TimeOut = 10000,
            RemetenteEmail = "nfe@empresa.com.br", RemetenteNome = "Empresa",
            DestinatarioEmail = "cliente@exemplo.com.br", DestinatarioNome = "Cliente",
            DestinatarioCopiaEmail = new[] { "contador@exemplo.com.br", "", "transportador@exemplo.com.br" },
            Assunto = assunto, TextoCorpo = "Segue a nota fiscal.",
            Anexo = anexo + ";", ConfirmacaoLeitura = true
        };

        Assert.Equal("Ok", email.EnviarEmail());
        // The sent mail no longer holds the file, so the program can write it again (the Danfe).
        using (new FileStream(anexo, FileMode.Open, FileAccess.Write, FileShare.None)) { }

        string msg = Recebida(assunto);
        Assert.NotNull(msg);
        // The empty copy address does not appear among the recipients.
        Assert.Contains("X-RcptTo: cliente@exemplo.com.br, contador@exemplo.com.br, transportador@exemplo.com.br", msg);
        Assert.Contains("Disposition-Notification-To: nfe@empresa.com.br", msg);
        Assert.Contains("filename=" + Path.GetFileName(anexo), msg);
        Assert.Contains("Segue a nota fiscal.", msg);
    }
}
