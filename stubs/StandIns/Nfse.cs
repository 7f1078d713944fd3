// Stands in for: the city NFS-e web service (ABRASF 2.01, SOAP 1.1, namespace http://tempuri.org/):
// mEnvioLoteRPSSincrono (send RPS batch), mConsultaLoteRPS (query batch), mCancelamentoNFSe (cancel).
// Checks the RPS/cancellation signatures, numbers protocols and NFS-e, keeps them in memory.
// Errors go in ListaMensagemRetorno (codes in README.md); "A0000" means no error.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace StandIns
{
    static class Nfse
    {
        public const string Ns = "http://tempuri.org/";
        static readonly XNamespace A = "http://www.abrasf.org.br/nfse.xsd";

        class Note { public string Cnpj, Numero, Codigo, Emissao, InfDecl, CancelPedido, CancelDh; }
        class Batch { public string NumeroLote, Cnpj; public List<Note> Notes; }

        static readonly Dictionary<string, Batch> Batches = new Dictionary<string, Batch>();
        static readonly List<Note> Notes = new List<Note>();
        static readonly HashSet<string> RpsSeen = new HashSet<string>();
        // Numbered on from the clock, so a restarted stand-in never gives a protocol number again.
        static long seqProt = (long)(DateTime.UtcNow - new DateTime(DateTime.UtcNow.Year, 1, 1)).TotalSeconds * 1000;

        public static XElement Handle(XmlElement op)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(Xml.T(op, "remessa"));
            XElement answer;
            switch (op.LocalName)
            {
                case "mEnvioLoteRPSSincrono": answer = Send(doc.DocumentElement); break;
                case "mConsultaLoteRPS": answer = Query(doc.DocumentElement); break;
                case "mCancelamentoNFSe": answer = Cancel(doc.DocumentElement); break;
                // Only these three operations are served; any other ABRASF 2.01 operation, such as
                // GerarNfse, ConsultarNfsePorRps or SubstituirNfse, throws here and reaches the
                // client as a SOAP fault with status 500.
                default: throw new Exception("Operação não atendida pelo stand-in: " + op.LocalName);
            }
            XNamespace t = Ns;
            return new XElement(t + (op.LocalName + "Response"), new XElement(t + (op.LocalName + "Result"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + answer.ToString(SaveOptions.DisableFormatting)));
        }

        static XElement Messages(params string[][] list)
        {
            return new XElement(A + "ListaMensagemRetorno", list.Select(m => new XElement(A + "MensagemRetorno",
                new XElement(A + "Codigo", m[0]), new XElement(A + "Mensagem", m[1]), new XElement(A + "Correcao", m.Length > 2 ? m[2] : ""))));
        }

        static readonly string[] Ok = { "A0000", "Processado com sucesso" };

        static string Now { get { return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"); } }

        static XElement Send(XmlElement root)
        {
            XmlElement lote = Xml.Find(root, "LoteRps");
            string cnpj = Xml.T(Xml.Find(lote, "CpfCnpj"), "Cnpj") ?? Xml.T(lote, "Cnpj"), numeroLote = Xml.T(lote, "NumeroLote");
            List<XmlElement> rpsList = lote == null ? new List<XmlElement>() : lote.SelectNodes(".//*[local-name()='ListaRps']/*[local-name()='Rps']").OfType<XmlElement>().ToList();
            List<string[]> errors = new List<string[]>();
            // Only the provider CNPJ, the RPS count, each RPS signature and repeated RPS keys are
            // checked here; the XSD schema and the tax rules a city service validates are not, so
            // a signed but malformed RPS is still accepted.
            if (!Sefaz.CnpjOk(cnpj)) errors.Add(new[] { "E46", "CNPJ do prestador inválido.", "Informe o CNPJ do prestador." });
            if (rpsList.Count == 0) errors.Add(new[] { "E160", "Lote sem RPS.", "Informe ao menos um RPS." });
            List<string> keys = new List<string>();
            foreach (XmlElement rps in rpsList)
            {
                XmlElement inf = Xml.Child(rps, "InfDeclaracaoPrestacaoServico");
                XmlElement ident = Xml.Find(inf, "IdentificacaoRps");
                string key = cnpj + "|" + Xml.T(ident, "Numero") + "|" + Xml.T(ident, "Serie") + "|" + Xml.T(ident, "Tipo");
                X509Certificate2 cert;
                string err = Signature.Check(rps, inf, out cert);
                if (err != null) errors.Add(new[] { "E22", "Assinatura digital do RPS " + Xml.T(ident, "Numero") + " inválida: " + err + ".", "Assine o RPS com o certificado do prestador." });
                else if (RpsSeen.Contains(key) || keys.Contains(key)) errors.Add(new[] { "E10", "RPS " + Xml.T(ident, "Numero") + " já informado.", "Informe um número de RPS ainda não utilizado." });
                keys.Add(key);
            }
            if (errors.Count > 0)
                return new XElement(A + "EnviarLoteRpsSincronoResposta", new XElement(A + "NumeroLote", numeroLote), Messages(errors.ToArray()));
            Batch batch = new Batch { NumeroLote = numeroLote, Cnpj = cnpj, Notes = new List<Note>() };
            foreach (XmlElement rps in rpsList)
            {
                XmlElement inf = Xml.Child(rps, "InfDeclaracaoPrestacaoServico");
                // The NFS-e number is taken from the RPS number here, whereas an ABRASF service
                // gives each NFS-e its own number in the city's sequence, so a client that keeps
                // the two apart sees them equal.
                Note n = new Note { Cnpj = cnpj, Numero = Xml.T(Xml.Find(inf, "IdentificacaoRps"), "Numero"), Emissao = Now, InfDecl = inf.OuterXml };
                using (SHA1 sha = SHA1.Create())
                    n.Codigo = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(inf.OuterXml))).Replace("-", "").Substring(0, 9);
                Notes.Add(n);
                batch.Notes.Add(n);
            }
            RpsSeen.UnionWith(keys);
            string protocolo = DateTime.Now.ToString("yyyy") + (++seqProt).ToString("D11");
            Batches[protocolo] = batch;
            return new XElement(A + "EnviarLoteRpsSincronoResposta", new XElement(A + "NumeroLote", numeroLote), new XElement(A + "DataRecebimento", Now),
                new XElement(A + "Protocolo", protocolo), new XElement(A + "ListaNfse", batch.Notes.Select(Comp)), Messages(Ok));
        }

        static XElement Comp(Note n)
        {
            XElement decl = Xml.ToX(n.InfDecl);
            XElement rps = decl.Element(A + "Rps");
            if (rps != null) rps.SetElementValue(A + "Status", n.CancelDh == null ? 1 : 2);
            return new XElement(A + "CompNfse", new XElement(A + "Nfse", new XAttribute("versao", "2.01"), new XElement(A + "InfNfse",
                    new XElement(A + "Numero", n.Numero), new XElement(A + "CodigoVerificacao", n.Codigo), new XElement(A + "LinkNota", "http://127.0.0.1/nfse/danfse?numero=" + n.Numero + "&codigo=" + n.Codigo), new XElement(A + "DataEmissao", n.Emissao),
                    new XElement(A + "DeclaracaoPrestacaoServico", decl))),
                n.CancelDh == null ? null : new XElement(A + "NfseCancelamento", Confirmation(n)));
        }

        static XElement Confirmation(Note n)
        {
            return new XElement(A + "Confirmacao", Xml.ToX(n.CancelPedido), new XElement(A + "DataHora", n.CancelDh));
        }

        static XElement Query(XmlElement root)
        {
            string protocolo = Xml.T(root, "Protocolo"), cnpj = Xml.T(Xml.Find(root, "Prestador"), "Cnpj");
            Batch b;
            if (protocolo == null || !Batches.TryGetValue(protocolo, out b) || b.Cnpj != cnpj)
                return new XElement(A + "ConsultarLoteRpsResposta", new XElement(A + "Situacao", 1),
                    Messages(new[] { "E86", "Número do protocolo " + protocolo + " não encontrado para o prestador.", "Informe o protocolo recebido no envio do lote." }));
            return new XElement(A + "ConsultarLoteRpsResposta", new XElement(A + "Situacao", 4), new XElement(A + "ListaNfse", b.Notes.Select(Comp)), Messages(Ok));
        }

        static XElement Cancel(XmlElement root)
        {
            XmlElement pedido = Xml.Find(root, "Pedido"), inf = Xml.Child(pedido, "InfPedidoCancelamento");
            XmlElement ident = Xml.Find(inf, "IdentificacaoNfse");
            string numero = Xml.T(ident, "Numero"), cnpj = Xml.T(ident, "Cnpj");
            X509Certificate2 cert;
            string err = pedido == null ? "pedido ausente" : Signature.Check(pedido, inf, out cert);
            Note n = Notes.FirstOrDefault(x => x.Cnpj == cnpj && x.Numero == (numero ?? "").TrimStart('0'));
            string[] error = err != null ? new[] { "E22", "Assinatura digital do pedido inválida: " + err + ".", "Assine o pedido com o certificado do prestador." }
                : n == null ? new[] { "E78", "NFS-e " + numero + " inexistente para o prestador.", "Informe o número de uma NFS-e emitida." }
                : n.CancelDh != null ? new[] { "E79", "NFS-e " + numero + " já está cancelada.", "" } : null;
            if (error != null) return new XElement(A + "CancelarNfseResposta", Messages(error));
            n.CancelPedido = pedido.OuterXml;
            n.CancelDh = Now;
            return new XElement(A + "CancelarNfseResposta", new XElement(A + "RetornoCancelamento", new XElement(A + "NfseCancelamento", Confirmation(n))), Messages(Ok));
        }
    }
}
