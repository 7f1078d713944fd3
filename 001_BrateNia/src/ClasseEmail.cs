/*
 * Holds sender SMTP settings, a recipient and a message, and sends the message by copying each
 * setting onto a new DalreRia.EnviaEmail object and calling its EnviarEmail2. EmailEmitente and
 * EmailDestinatario are plain data holders whose constructors give non-null defaults.
 * EmailMensagem adds the subject, body, attachment paths and read-receipt flag. Each EnviaMensagem
 * overload builds a fresh sender object per call and reports success only when EnviarEmail2
 * returns exactly the string "Ok".
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace BrateNia {
    class EmailEmitente {
        public string Email {
            get;
            set;
        }
        public string Nome {
            get;
            set;
        }
        public string Usuario {
            get;
            set;
        }
        public string Senha {
            get;
            set;
        }
        public string HostSmtp {
            get;
            set;
        }
        public int Porta {
            get;
            set;
        }
        public bool AutenticacaoSSL {
            get;
            set;
        }
        public int TimeOut {
            get;
            set;
        }
        public EmailEmitente() {
            Email = string.Empty;
            Nome = string.Empty;
            Usuario = string.Empty;
            Senha = string.Empty;
            HostSmtp = string.Empty;
            Porta = 0;
            AutenticacaoSSL = false;
            // Every string starts non-null so it can be compared with string.Empty; Porta starts
            // at 0 and TimeOut at 120000, and both are passed unchanged to the sender.
            TimeOut = 120000;
        }
    }

    class EmailDestinatario {
        public string Email {
            get;
            set;
        }
        public string Nome {
            get;
            set;
        }
        public EmailDestinatario() {
            Email = string.Empty;
            Nome = string.Empty;
        }
        public EmailDestinatario(string email) {
            Email = email;
            Nome = string.Empty;
        }
    }

    class EmailMensagem {
        public string Assunto {
            get;
            set;
        }
        public string Mensagem {
            get;
            set;
        }
        public List<string> Anexos {
            get;
            set;
        }
        public bool ConfirmacaoLeitura {
            get;
            set;
        }
        public EmailMensagem() {
            Assunto = string.Empty;
            Mensagem = string.Empty;
            Anexos = new List<string>();
        }
        public EmailMensagem(string assunto, string mensagem) {
            Assunto = assunto;
            Mensagem = mensagem;
            Anexos = new List<string>();
        }
        public bool EnviaMensagem(EmailEmitente emitente, EmailDestinatario destinatario) {
            DalreRia.EnviaEmail e = new DalreRia.EnviaEmail();
            e.HostSmtp = emitente.HostSmtp;
            e.AutenticacaoSSL = emitente.AutenticacaoSSL;
            e.RemetenteEmail = emitente.Email;
            // Usuario is copied only when set, so an empty value leaves the sender object's own
            // Usuario untouched.
            if (emitente.Usuario != string.Empty) {
                e.Usuario = emitente.Usuario;
            }
            e.Senha = emitente.Senha;
            e.RemetenteNome = emitente.Nome;
            e.DestinatarioEmail = destinatario.Email;
            e.DestinatarioNome = destinatario.Nome;
            e.Assunto = Assunto;
            e.TextoCorpo = Mensagem;
            // Attachment paths are copied into a new array of the same length; an empty list
            // yields an empty array, not null.
            string[] anexos = new string[Anexos.Count];
            for (int i = 0; i < Anexos.Count; i++) {
                anexos[i] = Anexos[i];
            }
            e.Anexos = anexos;
            e.Porta = emitente.Porta;
            e.ConfirmacaoLeitura = ConfirmacaoLeitura;
            e.TimeOut = emitente.TimeOut;
            // Any result other than exactly "Ok", including different casing, is reported as
            // false.
            return e.EnviarEmail2() == "Ok";
        }
        public bool EnviaMensagem(EmailEmitente emitente, List<EmailDestinatario> destinatarios) {
            DalreRia.EnviaEmail e = new DalreRia.EnviaEmail();
            e.HostSmtp = emitente.HostSmtp;
            e.AutenticacaoSSL = emitente.AutenticacaoSSL;
            e.RemetenteEmail = emitente.Email;
            if (emitente.Usuario != string.Empty) {
                e.Usuario = emitente.Usuario;
            }
            e.Senha = emitente.Senha;
            e.RemetenteNome = emitente.Nome;
            // The first list entry becomes the main recipient; an empty list makes this index
            // throw ArgumentOutOfRangeException.
            string destinatario = destinatarios[0].Email;
            string nome = destinatarios[0].Nome;

            // Unlike the single-recipient overload, an empty name falls back to the address
            // itself.
            if (nome == string.Empty) nome = destinatario;

            e.DestinatarioEmail = destinatario;
            e.DestinatarioNome = nome;
            // The remaining entries become copy addresses, shifted down by one. With 3 recipients
            // copias is 2, so dest[0] gets entry 1 and dest[1] gets entry 2, and their names are
            // not passed on. With one recipient DestinatarioCopiaEmail is left unassigned.
            int copias = (destinatarios.Count - 1);
            if (copias > 0) {
                string[] dest = new string[copias];

                for (int i = 1; i < destinatarios.Count; i++) {
                    dest[i - 1] = destinatarios[i].Email;
                }

                e.DestinatarioCopiaEmail = dest;
            }
            e.Assunto = Assunto;
            e.TextoCorpo = Mensagem;
            string[] anexos = new string[Anexos.Count];
            for (int i = 0; i < Anexos.Count; i++) {
                anexos[i] = Anexos[i];
            }
            e.Anexos = anexos;
            e.Porta = emitente.Porta;
            e.ConfirmacaoLeitura = ConfirmacaoLeitura;
            e.TimeOut = emitente.TimeOut;
            return e.EnviarEmail2() == "Ok";
        }
    }
}
