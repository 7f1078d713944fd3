/*
 * Implements the "email" command with two operations, chosen by the first argument: registering a
 * sender's SMTP settings, and sending a message through a sender registered earlier. Prepare works
 * out the operation and builds only that operation's parameters. Execute then sends control to
 * DefineRemetente or EnviaEmail. Sender settings live in a static dictionary keyed by the
 * lower-cased email, so they outlive the command instance that registered them. A send can only
 * succeed after a registration with the same address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;

using renlatra.IO;

namespace renlatra.Command
{
    class EmailCommand : BaseCommand
    {
        /// <summary>
        /// Settings kept per registered sender. Usuario stays null and Timeout stays 0 when not
        /// given, and EnviaEmail treats those values as "not set".
        /// </summary>
        private struct ParametrosRemetente
        {
            public String Email;
            public String Senha;
            public String Smtp;
            public Int32 Porta;
            public Boolean SSL;
            public String Usuario;
            public Int32 Timeout;
        };

        private enum TipoOperacao
        {
            Remetente,
            Envia
        };

        private static Dictionary<String, ParametrosRemetente> ListaRemetentes = new Dictionary<String, ParametrosRemetente>();

        /// <summary>
        /// Set in Prepare and read in Execute, so Prepare must run first.
        /// </summary>
        private TipoOperacao Operacao;

        /// <summary>
        /// Only the parameters of the active operation are built; the rest stay null.
        /// RemetenteParam and TimeoutParam are built in both branches, from different keys in each.
        /// </summary>
        private CommandParam RemetenteParam;
        private CommandParam SenhaParam;
        private CommandParam SmtpParam;
        private CommandParam PortaParam;
        private CommandParam SSLParam;
        private CommandParam UsuarioParam;

        private CommandParam TimeoutParam;
        private CommandParam MensagemParam;
        private CommandParam DestinatarioParam;
        private CommandParam AssuntoParam;
        private CommandParam AnexosParam;

        private CommandParam CorpoHtmlParam;
        private CommandParam CCParam;
        private CommandParam ConfirmacaoLeituraParam;
        private CommandParam Id;        

        public EmailCommand(): base("Email")
        {
        }

        protected override void Prepare(CommandLineArgs args)
        {
            base.Prepare(args);
            
            CommandParam opParam = new CommandParam(args, 1, 1);
            // Lower-casing makes the operation word case-insensitive, so "ENV" and "Envia" both
            // select sending.
            String parametro = opParam.Values[0].ToLower();

            Operacao = TipoOperacao.Remetente;

            if (parametro == "remetente" || parametro == "rem")
            {
                Operacao = TipoOperacao.Remetente;
            }
            else if (parametro == "envia" || parametro == "enviar" || parametro == "env")
            {
                Operacao = TipoOperacao.Envia;
            }
            else
            {
                // An unknown operation word stops the command before any parameter is read.
                throw new Exception("Tipo de operação inválida.");
            }

            if (Operacao == TipoOperacao.Remetente)
            {
                // In register mode the sender comes from the "email" key, and DefineRemetente also
                // uses that value as the dictionary key.
                RemetenteParam = new CommandParam(args, "email", 1, 1, true);
                SenhaParam = new CommandParam(args, "senha", 1, 1, true);
                SmtpParam = new CommandParam(args, new[] { "smtp", "host" }, 1, 1, true);
                PortaParam = new CommandParam(args, "porta", 1, 1, true);
                SSLParam = new CommandParam(args, "ssl", 1, 1);
                UsuarioParam = new CommandParam(args, "usuario", 1, 1);
                TimeoutParam = new CommandParam(args, "timeout", 1, 1);
            }
            else if (Operacao == TipoOperacao.Envia)
            {
                MensagemParam = new CommandParam(args, new[] { "mensagem", "msg", "texto", "corpo" }, 1, 1, true);
                AssuntoParam = new CommandParam(args, "assunto", 1, 1, true);
                // In send mode the sender is picked by remetente/rem, and that value must match an
                // email registered earlier, ignoring case.
                RemetenteParam = new CommandParam(args, new[] { "remetente", "rem" }, 1, 1, true);
                DestinatarioParam = new CommandParam(args, new[] { "destinatario", "dest" }, 1, 1, true);
                TimeoutParam = new CommandParam(args, "timeout", 1, 1);
                AnexosParam = new CommandParam(args, new[] { "anexo", "anexos" }, 1, 1);

                CorpoHtmlParam = new CommandParam(args, "html",  1);
                CCParam = new CommandParam(args, "cc", 1, 1);
                ConfirmacaoLeituraParam = new CommandParam(args, new[] { "confirmacao-leitura", "confirma-leitura", "confirmacao", "confirma" }, 1);
                Id = new CommandParam(args, "id", 1, 1);
            }
        }

        /// <summary>
        /// Dispatches on the operation fixed by Prepare.
        /// </summary>
        protected override CommandResponseOutput Execute(CommandLineArgs args)
        {
            switch (Operacao)
            {
                case TipoOperacao.Remetente:
                    return DefineRemetente();

                case TipoOperacao.Envia:
                    return EnviaEmail();

                default:
                    throw new Exception("Tipo de operação inválida.");
            }
        }

        /// <summary>
        /// Builds a ParametrosRemetente from the register-mode parameters and stores it.
        /// Int32.Parse on the port throws on non-numeric text before anything is stored.
        /// </summary>
        private CommandResponseOutput DefineRemetente()
        {
            ParametrosRemetente parametrosRemetente = new ParametrosRemetente();
            parametrosRemetente.Email = RemetenteParam.Values[0];
            parametrosRemetente.Senha = SenhaParam.Values[0];
            parametrosRemetente.Smtp = SmtpParam.Values[0];
            parametrosRemetente.Porta = Int32.Parse(PortaParam.Values[0]);

            // SSL accepts 1/true/0/false in any case and defaults to false when absent. Any other
            // value throws and nothing is registered.
            if (SSLParam.Exists)
            {
                String param = SSLParam.Values[0].ToLower();

                if (param == "1" || param == "true")
                {
                    parametrosRemetente.SSL = true;
                }
                else if (param == "0" || param == "false")
                {
                    parametrosRemetente.SSL = false;
                }
                else
                {
                    throw new Exception("Parâmetro SSL possui um valor inválido.");
                }
            }
            else
            {
                parametrosRemetente.SSL = false;
            }

            if (UsuarioParam.Exists)
            {
                parametrosRemetente.Usuario = UsuarioParam.Values[0];
            }

            // The timeout is stored as given; a stored 0 later means "use the client default".
            if (TimeoutParam.Exists)
            {
                parametrosRemetente.Timeout = Int32.Parse(TimeoutParam.Values[0]);
            }

            // Only the key is lower-cased. The Email field keeps its original case for the From
            // address and the reply.
            String SID = RemetenteParam.Values[0].ToLower();
            ListaRemetentes[SID] = parametrosRemetente;

            CommandResponseOutput output = new CommandResponseOutput(this);
            output.Values["email"] = "Remetente " + parametrosRemetente.Email + " registrado com sucesso."; 

            return output;
        }
        
        /// <summary>
        /// Looks up the sender, builds the SmtpClient and MailMessage, and adds the optional CC,
        /// HTML, read-receipt and attachment settings. It then sets credentials and timeout, sends,
        /// disposes the message, and returns the result fields.
        /// </summary>
        private CommandResponseOutput EnviaEmail()
        {            
            String remetenteId = RemetenteParam.Values[0].ToLower();

            // An unknown sender throws before any client or message is created.
            if (!ListaRemetentes.ContainsKey(remetenteId))
            {
                throw new Exception("Remetente não encontrado.");
            }

            ParametrosRemetente remetente = ListaRemetentes[remetenteId];

            SmtpClient client = new SmtpClient();
            client.Host = remetente.Smtp;
            client.Port = remetente.Porta;
            client.EnableSsl = remetente.SSL;
            
            // MailMessage's string constructor takes a comma-separated address list, so ';'
            // separators are turned into ','. For example, "a@x;b@y" becomes "a@x,b@y".
            MailMessage mailMsg = new MailMessage(remetente.Email, DestinatarioParam.Values[0].Replace(';', ','));
            mailMsg.Subject = AssuntoParam.Values[0];
            mailMsg.Body = MensagemParam.Values[0];            

            if (CCParam.Exists)
            {
                // Entries are split on ';', trimmed, and skipped when empty, so "a@x; ;b@y;" adds
                // two CC addresses. A malformed address makes MailAddress throw.
                String[] ccs = CCParam.Values[0].Split(';');
                foreach(String s in ccs)
                {
                    String cc = s.Trim();
                    if (cc != String.Empty)
                    {
                        mailMsg.CC.Add(new MailAddress(cc));
                    }
                }
            }

            if (CorpoHtmlParam.Exists)
            {
                var param = CorpoHtmlParam.Values[0].ToLower();
                // Only "1" or "true" gives an HTML body; any other value leaves plain text.
                mailMsg.IsBodyHtml = (param == "1" || param == "true");
            }

            if (ConfirmacaoLeituraParam.Exists)
            {
                // The flag given without a value requests a read receipt. With a value, only
                // 1/true does. The Disposition-Notification-To header is addressed to the sender's
                // email.
                if (ConfirmacaoLeituraParam.Values.Length == 0)
                {
                    mailMsg.Headers.Add("Disposition-Notification-To", remetente.Email);
                }
                else
                {
                    var param = ConfirmacaoLeituraParam.Values[0].ToLower();
                    if (param == "1" || param == "true")
                    {
                        mailMsg.Headers.Add("Disposition-Notification-To", remetente.Email);
                    }
                }
            }

            if (AnexosParam.Exists)
            {
                // Attachment paths are ';'-separated. Empty entries and paths to files that do not
                // exist are skipped without error.
                String[] anexos = AnexosParam.Values[0].Split(';');
                foreach (String anexo in anexos)
                {
                    if (anexo != String.Empty && new FileInfo(anexo).Exists)
                    {
                        mailMsg.Attachments.Add(new Attachment(anexo));
                    }
                }
            }

            System.Net.NetworkCredential basicCredential = new System.Net.NetworkCredential();            
            // The login is Usuario when one was registered. Otherwise it is the remetente value
            // exactly as typed in this send command, not the stored Email.
            if (remetente.Usuario != null && remetente.Usuario != String.Empty)
            {
                basicCredential.UserName = remetente.Usuario;
            }
            else
            {
                basicCredential.UserName = RemetenteParam.Values[0];
            }
            basicCredential.Password = remetente.Senha;

            // Turning off default credentials makes the client use the explicit NetworkCredential
            // set next.
            client.UseDefaultCredentials = false;
            client.Credentials = basicCredential;

            // A timeout given to this command overrides the sender's stored one. A stored 0 leaves
            // the SmtpClient default in place.
            if (TimeoutParam.Exists)
            {
                client.Timeout = Int32.Parse(TimeoutParam.Values[0]);
            }
            else if (remetente.Timeout != 0)
            {
                client.Timeout = remetente.Timeout;
            }

            // The finally block releases attachment streams and the message even when Send throws.
            // The exception still propagates, so no success output is built.
            try
            {
                client.Send(mailMsg);
            }
            finally
            {
                mailMsg.Attachments.Dispose();
                mailMsg.Dispose();
            }


            CommandResponseOutput output = new CommandResponseOutput(this);
            output.Values["resultado"] = "1";
            output.Values["descricao"] = "Envio realizado com sucesso.";
            output.Values["destinatario"] = DestinatarioParam.Values[0];
            // The optional id is echoed back so the caller can match this reply to its request.
            if (Id.Exists)
            {
                output.Values["id"] = Id.Values[0];
            }

            return output;            
        }
    }

    class EmailCommandFactory : BaseCommandFactory
    {
        public override BaseCommand Create()
        {
            return new EmailCommand();
        }

        public override string[] GetCommandKeys()
        {
            return new string[]
            {
                "email"
            };
        }
    }
}
