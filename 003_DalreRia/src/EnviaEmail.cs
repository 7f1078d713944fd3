/*
 * Sends one email over SMTP for COM callers. The caller sets the public properties and then calls
 * EnviarEmail or EnviarEmail2, which builds a MailMessage and an SmtpClient from those values and
 * sends the message. The constructor sets the string fields to empty, the flags to false and the
 * numbers to zero, while the three arrays start as null. Attachments come from the Anexos array or
 * from the semicolon-separated Anexo string, and a non-empty Anexo overwrites Anexos on each send.
 * A successful send returns "Ok", and a failed send throws an Exception that carries the original
 * exception's text.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.IO;
using System.Runtime.InteropServices;

namespace DalreRia
{
    /// <summary>
    /// AutoDual exposes a dual class interface, so both late-bound and early-bound COM clients can
    /// reach the properties and methods. The ProgId is the name COM clients use to create the
    /// object.
    /// </summary>
    [ComVisible(true)]
    [ProgId("DalreRia.EnviaEmail")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class EnviaEmail
    {

        //Variaveis locais
        private string _hostSmtp;
        private string _remetenteEmail;
        private string _remetenteNome;
        private string _destinatarioEmail;
        private string _destinatarioNome;
        private string _assunto;
        private string _textoCorpo;
        private string _senha;
        private string _anexo;
        private string _usuario;
        private Boolean _autenticacaoSsl;
        private Boolean _emailHtml;
        private Boolean _confirmacaoLeitura;
        private int _porta;
        private int _timeOut;
        private string[] _anexos;
        private string[] _destinatarioCopiaEmail;
        private string[] _destinatarioCopiaNome;

        //Variaveis publicas com get e set.
        public string HostSmtp { get { return _hostSmtp; } set { _hostSmtp = value; } }
        public string RemetenteEmail { get { return _remetenteEmail; } set { _remetenteEmail = value; } }
        public string RemetenteNome { get { return _remetenteNome; } set { _remetenteNome = value; } }
        public string DestinatarioEmail { get { return _destinatarioEmail; } set { _destinatarioEmail = value; } }
        public string DestinatarioNome { get { return _destinatarioNome; } set { _destinatarioNome = value; } }
        public string[] DestinatarioCopiaEmail { get { return _destinatarioCopiaEmail; } set { _destinatarioCopiaEmail = value; } }
        public string[] DestinatarioCopiaNome { get { return _destinatarioCopiaNome; } set { _destinatarioCopiaNome = value; } }
        public string Assunto { get { return _assunto; } set { _assunto = value; } }
        public string TextoCorpo { get { return _textoCorpo; } set { _textoCorpo = value; } }
        public string Senha { get { return _senha; } set { _senha = value; } }
        public string Anexo { get { return _anexo; } set { _anexo = value; } }
        public bool AutenticacaoSSL { get { return _autenticacaoSsl; } set { _autenticacaoSsl = value; } }
        public Boolean EmailHtml { get { return _emailHtml; } set { _emailHtml = value; } }
        public int Porta { get { return _porta; } set { _porta = value; } }
        public string[] Anexos { get { return _anexos; } set { _anexos = value; } }
        public string Usuario { get { return _usuario; } set { _usuario = value; } }
        public Boolean ConfirmacaoLeitura { get {  return _confirmacaoLeitura; }  set{ _confirmacaoLeitura = value;}  }
        public int TimeOut { get { return _timeOut; } set { _timeOut = value; } }

        //Contrutor da classe para inicializar variaveis.
        public EnviaEmail()
        {
            _hostSmtp = "";
            _remetenteEmail = "";
            _remetenteNome = "";
            _destinatarioEmail = "";
            _destinatarioNome = "";
            _assunto = "";
            _textoCorpo = "";
            _senha = "";
            _anexo = "";
            _autenticacaoSsl = false;
            _emailHtml = false;
            _porta = 0;
            _usuario = "";
            _confirmacaoLeitura = false; //Confirmacao de leitura false no inicio
            _timeOut = 0; // Timeout padrao em milissegundos para enviar o email.
        }

        // Retorna String com Ok quando o email for enviado
        public string EnviarEmail2()
        {
            // A non-empty Anexo replaces whatever Anexos held, and the new value stays in the
            // property after the call. For example, "a.pdf;b.txt;" splits into three entries, and
            // the empty last entry is skipped by the IsNullOrEmpty check below.
            if (Anexo != string.Empty)
            {
                Anexos = Anexo.Split(';');
            }
            //Config SMTP
            SmtpClient SmtpServer = new SmtpClient();
            // The port is only assigned when it is positive. Otherwise the SmtpClient keeps its
            // default port, while the host is set in both branches.
            if (Porta > 0)
            {
                SmtpServer.Host = HostSmtp;
                SmtpServer.Port = Porta;
            }
            else
            {
                SmtpServer.Host = HostSmtp;
            }
            SmtpServer.EnableSsl = AutenticacaoSSL;
            //From
            MailAddress RemetenteMail = new MailAddress(RemetenteEmail, RemetenteNome);
            MailAddress DestinatarioMail = new MailAddress(DestinatarioEmail, DestinatarioNome);
            MailMessage Mensagem = new MailMessage(RemetenteMail, DestinatarioMail);
            if (DestinatarioCopiaEmail != null)
            {
                foreach (string destinatarioEmail in DestinatarioCopiaEmail)
                {
                    // Null and empty entries in the copy list are skipped, so a partly filled
                    // array is accepted. Each remaining entry is added with no display name.
                    if (destinatarioEmail != string.Empty && destinatarioEmail != null)
                    {
                        MailAddress DestinatarioCC = new MailAddress(destinatarioEmail);
                        Mensagem.CC.Add(DestinatarioCC);
                    }
                }
            }
            Mensagem.IsBodyHtml = _emailHtml;
            Mensagem.Subject = Assunto;
            Mensagem.Body = TextoCorpo;

            //Marcar confirmação de leitura
            if (ConfirmacaoLeitura)
            {
                // This header asks the recipient's mail client to send a read receipt to the
                // sender address.
                Mensagem.Headers.Add("Disposition-Notification-To", RemetenteEmail);
            }

            //attachment
            if (Anexos != null)
            {
                foreach (string Anexo in Anexos)
                {
                    if (!string.IsNullOrEmpty(Anexo))
                    {
                        FileInfo vAnexo = new FileInfo(Anexo);
                        // A path that does not point to an existing file is dropped silently, so
                        // the mail still goes out without that attachment instead of failing.
                        if (vAnexo.Exists)
                            Mensagem.Attachments.Add(new Attachment(Anexo));
                    }
                }
            }

            NetworkCredential SMTPUserInfo = new NetworkCredential();
            // With no Usuario, the login name falls back to the sender address, and Senha is the
            // password in both cases. Credentials are always assigned, even when they are empty.
            if (Usuario == string.Empty)
            {
                SMTPUserInfo.UserName = RemetenteEmail;
                SMTPUserInfo.Password = Senha;
            }
            else
            {
                SMTPUserInfo.UserName = Usuario;
                SMTPUserInfo.Password = Senha;
            }
            SmtpServer.Credentials = SMTPUserInfo;
            #region Send email...
            try
            {
                // The value is in milliseconds and is applied just before sending. Zero or a negative
                // value leaves the SmtpClient default timeout in place.
                if (TimeOut > 0)
                    SmtpServer.Timeout = TimeOut;
                SmtpServer.Send(Mensagem);
                return "Ok";

            }
            catch (Exception ex)
            {
                // The rethrown exception is a plain Exception whose message is the original's full
                // ToString, including its type and stack trace. The original is not kept as the
                // inner exception.
                throw new Exception(ex.ToString());
            #endregion
            }
            finally
            {
                // Mono's MailMessage.Dispose leaves the attachments open, so they are disposed first
                // to release their files, whether the send succeeded or not.
                Mensagem.Attachments.Dispose();
                // The finally block also runs after the "Ok" return, so the message and the client
                // are disposed on every path that reaches the try.
                Mensagem.Dispose();
                SmtpServer.Dispose();
            }
        }

        /// <summary>
        /// Delegates to EnviarEmail2 and gives the same result and exceptions.
        /// </summary>
        public string EnviarEmail()
        {
            return EnviarEmail2();
        }
    }
}
