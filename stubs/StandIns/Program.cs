// Stands in for: the outside web servers the parts call (SEFAZ NF-e/NFC-e/CT-e/MDF-e, the city NFS-e
// service, the ViaCEP postal-code lookup). One HttpListener on 127.0.0.1:<port>; this file holds the
// listener, the generic SOAP 1.1/1.2 envelope reader/writer and the routing. Usage: StandIns.exe <port>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace StandIns
{
    static class Program
    {
        const string Soap11 = "http://schemas.xmlsoap.org/soap/envelope/";
        const string Soap12 = "http://www.w3.org/2003/05/soap-envelope";
        public static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            HttpListener listener = new HttpListener();
            // Plain HTTP on the loopback address only: no TLS and no client certificate are asked
            // for, while the SEFAZ services require mutual TLS with the caller's ICP-Brasil
            // certificate.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("StandIns listening on http://127.0.0.1:" + port + "/");
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try { Handle(ctx); }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    try { Send(ctx, 400, "text/plain; charset=utf-8", ex.Message); } catch { }
                }
                finally { try { ctx.Response.Close(); } catch { } }
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            // Every GET, whatever its path, goes to the postal-code lookup, so a ?wsdl request
            // that a SOAP server answers with its WSDL gets the lookup's 400 page here.
            if (req.HttpMethod == "GET")
            {
                Cep.Handle(ctx);
                return;
            }
            string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            XmlDocument env = new XmlDocument { PreserveWhitespace = true };
            env.LoadXml(body);
            string soapNs = env.DocumentElement.NamespaceURI;
            XmlElement header = Xml.Child(env.DocumentElement, "Header");
            XmlElement op = Xml.Child(Xml.Child(env.DocumentElement, "Body"), null);
            string action = (req.Headers["SOAPAction"] ?? ParamOf(req.ContentType, "action") ?? "").Trim('"');
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + req.Url.AbsolutePath + " " + op.LocalName + " " + action);
            XElement result;
            try
            {
                // The service is chosen from the body element's namespace and name only and the
                // URL path is just logged, so a message posted to another service's address is
                // still answered, unlike the real servers where each service has its own endpoint.
                result = op.NamespaceURI == Nfse.Ns ? Nfse.Handle(op) : SefazReply(op, action);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                Write(ctx, soapNs, null, Fault(soapNs, ex.Message), 500);
                return;
            }
            Write(ctx, soapNs, header, result, 200);
        }

        /// <summary>Bare services (body = {ns}xDadosMsg): result nfeResultMsg/cteResultMsg/mdfeResultMsg
        /// for the "...4" services, else "&lt;operation&gt;Result" (operation from the SOAP action).
        /// Wrapped ones (distribution, old 1.x string services): &lt;op&gt;Response/&lt;op&gt;Result.</summary>
        static XElement SefazReply(XmlElement op, string action)
        {
            XNamespace ns = op.NamespaceURI;
            bool bare = op.LocalName.EndsWith("DadosMsg");
            XmlElement dados = bare ? op : Xml.Child(op, "nfeDadosMsg") ?? Xml.Child(op, "cteDadosMsg") ?? Xml.Child(op, null);
            XmlElement payload = Xml.Child(dados, null);
            if (payload == null && !bare && dados != null && dados.InnerText.Trim().StartsWith("<"))
            {   // old string services (1.x layouts): the message is XML text, so is the reply
                XmlDocument text = new XmlDocument { PreserveWhitespace = true };
                text.LoadXml(dados.InnerText);
                payload = text.DocumentElement;
            }
            if (payload == null) throw new Exception("Mensagem sem conteúdo (" + op.LocalName + ")");
            bool asText = payload.OwnerDocument != dados.OwnerDocument;
            if (!asText)
            {   // the message is read as its own document, without the envelope around it
                XmlDocument own = new XmlDocument { PreserveWhitespace = true };
                own.AppendChild(own.ImportNode(payload, true));
                payload = own.DocumentElement;
            }
            XElement answer = Sefaz.Handle(payload);
            if (!bare) return new XElement(ns + (op.LocalName + "Response"), new XElement(ns + (op.LocalName + "Result"),
                asText ? (object)answer.ToString(SaveOptions.DisableFormatting) : answer));
            string svc = op.NamespaceURI.Substring(op.NamespaceURI.LastIndexOf('/') + 1);
            string opName = action.Substring(action.LastIndexOf('/') + 1);
            string name = svc.EndsWith("4") || opName == "" ? op.LocalName.Replace("DadosMsg", "ResultMsg") : opName + "Result";
            return new XElement(ns + name, answer);
        }

        static XElement Fault(string soapNs, string message)
        {
            XNamespace s = soapNs;
            return soapNs == Soap12
                ? new XElement(s + "Fault", new XElement(s + "Code", new XElement(s + "Value", "soap:Receiver")),
                    new XElement(s + "Reason", new XElement(s + "Text", new XAttribute(XNamespace.Xml + "lang", "pt-BR"), message)))
                : new XElement(s + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", message));
        }

        static void Write(HttpListenerContext ctx, string soapNs, XmlElement header, XElement content, int status)
        {
            XNamespace s = soapNs;
            XElement envelope = new XElement(s + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soapNs),
                new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"),
                new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"),
                header == null || !header.HasChildNodes ? null : new XElement(s + "Header", XElement.Parse(header.OuterXml).Nodes()),
                new XElement(s + "Body", content));
            string type = (soapNs == Soap12 ? "application/soap+xml" : "text/xml") + "; charset=utf-8";
            Send(ctx, status, type, "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting));
        }

        public static void Send(HttpListenerContext ctx, int status, string contentType, string text)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(text);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        static string ParamOf(string contentType, string name)
        {
            string part = (contentType ?? "").Split(';').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith(name + "="));
            return part == null ? null : part.Substring(name.Length + 1);
        }
    }

    /// <summary>Small helpers to read the requests (by local name, any namespace).</summary>
    static class Xml
    {
        public static XmlElement Child(XmlNode parent, string localName)
        {
            if (parent == null) return null;
            foreach (XmlNode n in parent.ChildNodes)
                if (n is XmlElement e && (localName == null || e.LocalName == localName)) return e;
            return null;
        }

        public static XmlElement Find(XmlNode parent, string localName)
        {
            return parent == null ? null : parent.SelectSingleNode(".//*[local-name()='" + localName + "']") as XmlElement;
        }

        /// <summary>Text of the first descendant with this local name, or null.</summary>
        public static string T(XmlNode parent, string localName)
        {
            XmlElement e = Find(parent, localName);
            return e == null ? null : e.InnerText;
        }

        public static XElement ToX(string xml)
        {
            return XElement.Parse(xml, LoadOptions.PreserveWhitespace);
        }
    }
}
