/*
 * Sends NF-e XML messages to web service clients, records each reply under a folder on disk and
 * returns a short text summary, alongside string helpers, XML signing and schema validation. Each
 * service method opens the current user's registry key named by ChaveRegistro, picks a client
 * class by looking for text in the service URL, builds or loads the request, attaches the proxy
 * from the registry and the client certificate found by serial number, sends it and writes the
 * reply to the retornos folder. Replies are read with RetornaValorTag, a regex over the XML text,
 * not with DOM queries. ValidarXML and its static handler share the static fields ret and
 * ChaveDeRegistro, so validations must not overlap.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Net;
using Microsoft.Win32;
using System.Globalization;
using GalveTix.General;

namespace nfec
{
    /// <summary>
    /// Instance members carry the registry key name used for settings and folders; the text
    /// helpers, CodUFIBGE and TirarAcentos are static and need no instance.
    /// </summary>
    class util
    {
        /// <summary>
        /// Result of the latest ValidarXML call: set true when validation starts and false by the
        /// handler on any error. It is static because the handler is static, so every instance
        /// shares it and overlapping validations overwrite each other's result.
        /// </summary>
        public static bool ret = false;

        /// <summary>
        /// Static copy of an instance's ChaveRegistro, set by ValidarXML so the static validation
        /// handler can open the same registry key and build the same log path.
        /// </summary>
        private static string _chaveDeRegistro = "";
        private static string ChaveDeRegistro
        {
            get { return _chaveDeRegistro; }
            set { _chaveDeRegistro = value; }
        }


        /// <summary>
        /// Names both the subkey under HKEY_CURRENT_USER that holds the settings (verProc,
        /// UnidadeFederada, PathPrincipal and others) and the folder under the base path that holds
        /// retornos and lotes. Every service method opens this key and its proxy subkey, so the key
        /// must exist with those values or GetValue(...).ToString() throws.
        /// </summary>
        private string _chaveRegistro = "";
        /// <summary>
        /// _chaveRegistro: Caso utilize um Login específico para Empresa Utilizar "_chaveRegistro", caso contrario utilizar o padrão "nfe".
        /// </summary>
        public string ChaveRegistro
        {
            get { return _chaveRegistro; }
            set { _chaveRegistro = value; }
        }


        /// <summary>
        /// Construtor para cliente unico.
        /// </summary>
        public util()
        {
            // With the default name the settings are read from HKEY_CURRENT_USER\nfe and files go
            // under <base>\nfe\retornos and <base>\nfe\lotes.
            _chaveRegistro = "nfe";
           
        }

        /// <summary>
        /// Construtor para cliente definido.
        /// </summary>
        public util(string chaveReg)
        {
            // The name is stored as given; nothing is checked until a method opens the key, and a
            // missing key makes OpenSubKey return null so the first GetValue throws.
            _chaveRegistro = chaveReg;
        }

        /// <summary>
        /// Maps a two-letter state code to the number that the callers put in the cUF header field
        /// or request body.
        /// </summary>
        public static int CodUFIBGE(string UF)
        {
            // Comparisons are ordinal and case-sensitive and checked in order: "SP" returns 35,
            // while "sp", " SP", null or an unlisted code all fall through every test.
            if (UF == "RO")
                return 11;
            else if (UF == "AC")
                return 12;
            else if (UF == "AM")
                return 13;
            else if (UF == "RR")
                return 14;
            else if (UF == "PA")
                return 15;
            else if (UF == "AP")
                return 16;
            else if (UF == "TO")
                return 17;
            else if (UF == "MA")
                return 21;
            else if (UF == "PI")
                return 22;
            else if (UF == "CE")
                return 23;
            else if (UF == "RN")
                return 24;
            else if (UF == "PB")
                return 25;
            else if (UF == "PE")
                return 26;
            else if (UF == "AL")
                return 27;
            else if (UF == "SE")
                return 28;
            else if (UF == "BA")
                return 29;
            else if (UF == "MG")
                return 31;
            else if (UF == "ES")
                return 32;
            else if (UF == "RJ")
                return 33;
            else if (UF == "SP")
                return 35;
            else if (UF == "PR")
                return 41;
            else if (UF == "SC")
                return 42;
            else if (UF == "RS")
                return 43;
            else if (UF == "MS")
                return 50;
            else if (UF == "MT")
                return 51;
            else if (UF == "GO")
                return 52;
            else if (UF == "DF")
                return 53;
            else
            {
                // Callers pass this result straight into cUF without a check, so an unknown
                // UnidadeFederada value is sent as "0".
                return 0;
            }
        }

        /// <summary>
        /// Replaces accented letters with plain ones by position: the character at index i of the
        /// first string becomes the one at index i of the second.
        /// </summary>
        private static string retiraAcentos(string texto)
        {
            // Both strings hold 46 characters in matching order; the loop indexes semAcentos with
            // comAcentos' index, so an entry added to one must be added at the same place in the
            // other or the pairing shifts or the index runs past the end.
            string comAcentos = "ÄÅÁÂÀÃäáâàãÉÊËÈéêëèÍÎÏÌíîïìÖÓÔÒÕöóôòõÜÚÛüúûùÇç";
            string semAcentos = "AAAAAAaaaaaEEEEeeeeIIIIiiiiOOOOOoooooUUUuuuuCc";

            // Each pass replaces every occurrence of one character, so the text is scanned 46
            // times; for example "Ação" becomes "Acao". This covers Å, Î, Ô and Û, which
            // TirarAcentos leaves untouched.
            for (int i = 0; i < comAcentos.Length; i++)
                texto = texto.Replace(comAcentos[i].ToString(), semAcentos[i].ToString());

            return texto;
        }

        /// <summary>
        /// Strips a fixed set of punctuation and symbols, trims and removes accents, giving text
        /// suited to fields that accept only letters, digits and spaces.
        /// </summary>
        public static string LimpaTexto(string strTexto)
        {
            string textoFinal = strTexto;

            if (textoFinal != null || textoFinal != string.Empty)
            {
                // Each Replace deletes every copy of one character; letters, digits, commas and
                // inner spaces remain. For example "(11) 1234-5678" becomes "11 12345678", with
                // the space kept.
                textoFinal = textoFinal.Replace(".", string.Empty);
                textoFinal = textoFinal.Replace("-", string.Empty);
                textoFinal = textoFinal.Replace("/", string.Empty);
                textoFinal = textoFinal.Replace("(", string.Empty);
                textoFinal = textoFinal.Replace(")", string.Empty);
                textoFinal = textoFinal.Replace("*", string.Empty);
                textoFinal = textoFinal.Replace("@", string.Empty);
                textoFinal = textoFinal.Replace("#", string.Empty);
                textoFinal = textoFinal.Replace("$", string.Empty);
                textoFinal = textoFinal.Replace("&", string.Empty);
                textoFinal = textoFinal.Replace("$", string.Empty);
                textoFinal = textoFinal.Replace("~", string.Empty);
                textoFinal = textoFinal.Replace("^", string.Empty);
                textoFinal = textoFinal.Replace("`", string.Empty);
                textoFinal = textoFinal.Replace("´", string.Empty);
            }

            // Trim removes only leading and trailing whitespace, so "Ação / Ré" loses the slash,
            // keeps its two inner spaces and ends as "Acao  Re".
            return retiraAcentos(textoFinal.Trim());
        }

        /// <summary>
        /// Keeps the first digitos characters: ("ABCDEF", 4) gives "ABCD", and text of length
        /// digitos or less is returned as is; texto must not be null.
        /// </summary>
        public static string CortaTexto(string texto, int digitos)
        {
            if (texto.Length > digitos)
                return texto.Substring(0, digitos);
            else
                return texto;
        }

        /// <summary>
        /// Keeps the last digitos characters: ("ABCDEF", 4) starts at index 6 - 4 = 2 and gives
        /// "CDEF"; shorter text is returned unchanged.
        /// </summary>
        public static string CortaTextoEsquerda(string texto, int digitos)
        {
            if (texto.Length > digitos)
                return texto.Substring((texto.Length - digitos), digitos);
            else
                return texto;
        }

        /// <summary>
        /// Formats a time in the layout with date, "T" and 24-hour time with seconds, then adds a
        /// UTC offset.
        /// </summary>
        public static string FormataData(DateTime dataAtual)
        {
            // The offset is the constant "-03:00"; neither the DateTime's Kind nor the machine's
            // time zone is consulted, so callers must pass a time already expressed in that
            // offset.
            return dataAtual.ToString("yyyy-MM-ddTHH:mm:ss") + "-03:00";
        }

        /// <summary>
        /// Formats a numeric string with a fixed number of decimal places and a dot as separator;
        /// valor must not be null, since Trim runs before the try block.
        /// </summary>
        public static string FormataValor(string valor, int decimais)
        {
            // Blank or whitespace-only input is treated as zero, so ("", 2) returns "0.00".
            if (valor.Trim() == string.Empty)
                valor = "0";

            string str = string.Empty;
            try
            {
                // Builds one zero per decimal place: decimais 2 gives "00" and the format
                // "{0:0.00}"; decimais 0 gives "{0:0.}", which rounds to a whole number.
                for (int i = 0; i < decimais; i++)
                    str += "0";

                return string.Format("{0:0." + str + "}", Convert.ToDouble(valor.Replace(".", ","))).Replace(",", ".");
            }
            catch (Exception)
            {
                // When the text cannot be converted, a warning box shows the value and the input
                // is returned unformatted (or "0" if it was blank).
                MessageBox.Show("Problemas ao formatar valor!", "NF-e\r\n" + valor, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return valor;
            }
        }

        /// <summary>
        /// Pulls the first element named tag out of raw XML text by regex and returns its content;
        /// callers use it on service replies and requests instead of a DOM lookup.
        /// </summary>
        private string RetornaValorTag(string xml, string tag)
        {
            // The tag is inserted into the pattern unescaped; \b stops "<nRec>" from matching
            // "<nRecX>", [^>]* lets the opening tag carry attributes, the lazy .*? stops at the
            // first closing tag, and . does not cross line breaks.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(@"<" + tag + @"\b[^>]*>(.*?)</" + tag + ">");
            System.Text.RegularExpressions.Match m = reg.Match(xml);

            // Only the bare "<tag>" opening is removed, so an opening tag with attributes stays in
            // the result: for "<a><nRec xmlns=\"x\">123</nRec></a>" and tag nRec the value is
            // "<nRec xmlns=\"x\">123", which is why callers strip that text afterwards. No match
            // returns "".
            return m.Value.Replace("</" + tag + ">", string.Empty).Replace("<" + tag + ">", string.Empty).Trim();
        }



        #region Métodos DANFE - NF-e

        /// <summary>
        /// Consulta do Lote de NF-e enviado.
        /// </summary>
        public string NfeRetRecepcao(string tbAmb, string noSerieCert, string hostWS, string nRec, bool trace)
        {

            // Asks the service for the processing result of a submitted lot by its receipt number
            // nRec, saves the reply as <nRec>-pro-rec.xml and returns the reasons and access keys
            // it contains, one per line. The key is opened writable and closed before each branch
            // returns.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            Certificado certificado = new Certificado();
            // verProc must be present and parse as an invariant-culture number, or FormatException
            // is thrown before any network call; the same text is used as the version in the
            // request.
            string versao = key.GetValue("verProc").ToString();
            float f = float.Parse(versao, CultureInfo.InvariantCulture.NumberFormat);

            // The URL decides the client. The version-4 test must come first because such URLs
            // also contain "Autorizacao", and the "2" test must come late because many URLs
            // contain that digit; IndexOf > 0 ignores a match at position 0.
            if (hostWS.ToLower().IndexOf("nferetautorizacao4") > 0)
            {
                XmlNode retorno = null;

                // Within version 4 a second test on the host name chooses between two generated
                // clients with the same calling pattern.
                if (hostWS.ToLower().IndexOf("nfe.fazenda.sp.gov.br") >= 0)
                {
                    nfec.NFeRetAutorizacao4sp.NFeRetAutorizacao4 nfeRetAutoriza4 = new nfec.NFeRetAutorizacao4sp.NFeRetAutorizacao4();

                    nfeRetAutoriza4.Url = hostWS;

                    // The proxy subkey must exist with Host, Porta, Usuario and Senha values; a
                    // missing subkey makes OpenSubKey return null and a missing value makes
                    // ToString throw.
                    RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                    string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                    string userProxy = keyProxy.GetValue("Usuario").ToString();
                    string pwdProxy = keyProxy.GetValue("Senha").ToString();
                    keyProxy.Close();

                    if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                    {
                        // With trace on, the proxy address, user and password are shown in a
                        // message box before the request is sent.
                        if (trace)
                            MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        WebProxy proxy = new WebProxy();
                        Uri uri = new Uri(uriProxy);
                        NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                        proxy.Address = uri;
                        proxy.Credentials = credential;
                        nfeRetAutoriza4.Proxy = proxy;
                    }

                    // The certificate returned by BuscaNroSerie for the given serial is added as a
                    // client certificate for the TLS connection.
                    nfeRetAutoriza4.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                    // tbAmb and nRec are concatenated without escaping, so they must hold plain
                    // values such as digits; markup characters would make LoadXml reject or change
                    // the message.
                    string vm = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + key.GetValue("verProc").ToString() + "\"> <tpAmb>" + tbAmb + "</tpAmb><nRec>" + nRec + "</nRec></consReciNFe>";

                    XmlDocument xmlCabec = new XmlDocument();
                    // Parsing here turns a malformed message into an XmlException before anything
                    // is sent; the generated client takes an XmlNode, so the document's root
                    // element is passed.
                    xmlCabec.LoadXml(vm);

                    if (trace)
                        MessageBox.Show(xmlCabec.DocumentElement.InnerXml, "Envio de Msg - NFeRetAutorizacao");

                    // The call blocks until the reply arrives; the client is disposed afterwards,
                    // and the reply node stays usable.
                    retorno = nfeRetAutoriza4.nfeRetAutorizacaoLote(xmlCabec.DocumentElement);
                    nfeRetAutoriza4.Dispose();
                }
                else
                {
                    // Version-4 client for every other host; the request and handling match the
                    // branch above.
                    nfec.NFeRetAutorizacao4.NfeRetAutorizacao4 nfeRetAutoriza4 = new nfec.NFeRetAutorizacao4.NfeRetAutorizacao4();

                    nfeRetAutoriza4.Url = hostWS;

                    RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                    string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                    string userProxy = keyProxy.GetValue("Usuario").ToString();
                    string pwdProxy = keyProxy.GetValue("Senha").ToString();
                    keyProxy.Close();

                    if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                    {
                        if (trace)
                            MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        WebProxy proxy = new WebProxy();
                        Uri uri = new Uri(uriProxy);
                        NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                        proxy.Address = uri;
                        proxy.Credentials = credential;
                        nfeRetAutoriza4.Proxy = proxy;
                    }

                    nfeRetAutoriza4.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                    string vm = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + key.GetValue("verProc").ToString() + "\"> <tpAmb>" + tbAmb + "</tpAmb><nRec>" + nRec + "</nRec></consReciNFe>";

                    XmlDocument xmlCabec = new XmlDocument();
                    xmlCabec.LoadXml(vm);

                    if (trace)
                        MessageBox.Show(xmlCabec.DocumentElement.InnerXml, "Envio de Msg - NFeRetAutorizacao");

                    retorno = nfeRetAutoriza4.nfeRetAutorizacaoLote(xmlCabec.DocumentElement);
                    nfeRetAutoriza4.Dispose();
                }

                // Both inner branches assign retorno, so the shared reply handling below runs on
                // whichever client answered.
                string retorno2 = retorno.InnerXml;

                if (trace)
                    MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NFeRetRecepcao2");

                // Base folder is PathPrincipal, or the program folder when that value is empty,
                // then the key name and retornos. RetornaValorTag leaves the namespaced opening
                // tag on nRec, so it is stripped to leave only the receipt number; the folder must
                // exist and an existing file is overwritten.
                StreamWriter sw2 = new StreamWriter((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\retornos\" + RetornaValorTag(retorno2, "nRec").Replace("<nRec xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty) + "-pro-rec.xml");
                // The reply's inner XML is wrapped in a retConsReciNFe element carrying verProc so
                // the saved file has a single root.
                sw2.WriteLine("<retConsReciNFe versao=\"" + key.GetValue("verProc").ToString() + "\">" + retorno2 + "</retConsReciNFe>");
                sw2.Close();

                string retValor = string.Empty;

                // Collects pairs of lines: the value of the first xMotivo, then the first chNFe
                // after it. With
                // "<xMotivo>A</xMotivo><protNFe><chNFe>K</chNFe><xMotivo>B</xMotivo></protNFe>"
                // the result is "A", "K", "B" and an empty line, since no chNFe follows the last
                // xMotivo.
                while (retorno2.IndexOf("</xMotivo>") > 0)
                {
                    retValor = retValor + RetornaValorTag(retorno2, "xMotivo") + "\r\n";
                    // The offset 10 is the length of "</xMotivo>"; the text is cut just after the
                    // first closing tag, so each pass moves forward and the loop ends when no
                    // further closing tag is found.
                    retorno2 = retorno2.Substring(retorno2.IndexOf("</xMotivo>") + 10, retorno2.Length - (retorno2.IndexOf("</xMotivo>") + 10));
                    retValor = retValor + RetornaValorTag(retorno2, "chNFe") + "\r\n";
                }

                // Removes the namespaced opening tags that RetornaValorTag leaves in front of the
                // values.
                retValor = retValor.Replace("<nRec xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty).Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);

                key.Close();

                // When no xMotivo was found the whole text content of the reply is returned
                // instead.
                return (retValor == string.Empty ? retorno.InnerText : retValor);

            }
            else if (hostWS.IndexOf("Autorizacao") > 0)
            {
                // This client needs a header object: cUF comes from UnidadeFederada through
                // CodUFIBGE and versaoDados from verProc; setting nfeCabecMsgValue makes the
                // client send the header with the call.
                nfec.NfeRetAutorizacao.NfeRetAutorizacao nfeRetRecep = new nfec.NfeRetAutorizacao.NfeRetAutorizacao();
                nfec.NfeRetAutorizacao.nfeCabecMsg cabec = new nfec.NfeRetAutorizacao.nfeCabecMsg();
                cabec.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
                cabec.versaoDados = versao;
                nfeRetRecep.Url = hostWS;
                nfeRetRecep.nfeCabecMsgValue = cabec;


                // Same proxy rule as above: the settings come from the proxy subkey and are
                // applied only when user and password are both present.
                RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                string userProxy = keyProxy.GetValue("Usuario").ToString();
                string pwdProxy = keyProxy.GetValue("Senha").ToString();
                keyProxy.Close();


                if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                {
                    if (trace)
                        MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    WebProxy proxy = new WebProxy();
                    Uri uri = new Uri(uriProxy);
                    NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                    proxy.Address = uri;
                    proxy.Credentials = credential;
                    nfeRetRecep.Proxy = proxy;
                }


                // The certificate is attached after the proxy and before the call, as in every
                // branch.
                nfeRetRecep.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                // The message version is read again from verProc, so it matches cabec.versaoDados.
                string vm = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + key.GetValue("verProc").ToString() + "\"> <tpAmb>" + tbAmb + "</tpAmb><nRec>" + nRec + "</nRec></consReciNFe>";

                XmlDocument xmlCabec = new XmlDocument();
                xmlCabec.LoadXml(vm);

                if (trace)
                    MessageBox.Show(xmlCabec.DocumentElement.InnerXml, "Envio de Msg - NFeRetAutorizacao");

                // InnerXml is taken before the client is disposed; everything after works on the
                // string copy.
                XmlNode retorno = nfeRetRecep.nfeRetAutorizacaoLote(xmlCabec.DocumentElement);
                string retorno2 = retorno.InnerXml;
                nfeRetRecep.Dispose();

                if (trace)
                    MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NFeRetRecepcao2");


                // Same file naming as the version-4 branch: the receipt number with its namespaced
                // opening tag removed, plus "-pro-rec.xml".
                StreamWriter sw2 = new StreamWriter((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\retornos\" + RetornaValorTag(retorno2, "nRec").Replace("<nRec xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty) + "-pro-rec.xml");
                sw2.WriteLine("<retConsReciNFe versao=\"" + key.GetValue("verProc").ToString() + "\">" + retorno2 + "</retConsReciNFe>");
                sw2.Close();

                string retValor = string.Empty;

                // Same reason and key pairing loop as in the version-4 branch.
                while (retorno2.IndexOf("</xMotivo>") > 0)
                {
                    retValor = retValor + RetornaValorTag(retorno2, "xMotivo") + "\r\n";
                    retorno2 = retorno2.Substring(retorno2.IndexOf("</xMotivo>") + 10, retorno2.Length - (retorno2.IndexOf("</xMotivo>") + 10));
                    retValor = retValor + RetornaValorTag(retorno2, "chNFe") + "\r\n";
                }

                retValor = retValor.Replace("<nRec xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty).Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
                key.Close();

                // Empty result again falls back to the reply's text content.
                return (retValor == string.Empty ? retorno.InnerText : retValor);

            }
            else if (hostWS.IndexOf("2") > 0)
            {
                // Older client for URLs containing "2": the header version comes from verProc and
                // is reused for the message and the saved wrapper.
                nfec.NFeRetRecepcao2.NfeRetRecepcao2 nfeRetRecep = new nfec.NFeRetRecepcao2.NfeRetRecepcao2();
                nfec.NFeRetRecepcao2.nfeCabecMsg cabec = new nfec.NFeRetRecepcao2.nfeCabecMsg();
                cabec.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
                cabec.versaoDados = key.GetValue("verProc").ToString();
                nfeRetRecep.Url = hostWS;
                nfeRetRecep.nfeCabecMsgValue = cabec;


                RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                string userProxy = keyProxy.GetValue("Usuario").ToString();
                string pwdProxy = keyProxy.GetValue("Senha").ToString();
                keyProxy.Close();


                if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                {
                    if (trace)
                        MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    WebProxy proxy = new WebProxy();
                    Uri uri = new Uri(uriProxy);
                    NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                    proxy.Address = uri;
                    proxy.Credentials = credential;
                    nfeRetRecep.Proxy = proxy;
                }


                nfeRetRecep.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                // The version attribute is taken from the header so message and header cannot
                // differ.
                string vm = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + cabec.versaoDados + "\"> <tpAmb>" + tbAmb + "</tpAmb><nRec>" + nRec + "</nRec></consReciNFe>";

                XmlDocument xmlCabec = new XmlDocument();
                xmlCabec.LoadXml(vm);

                if (trace)
                    MessageBox.Show(xmlCabec.DocumentElement.InnerXml, "Envio de Msg - NFeRetRecepcao2");

                // This client's operation is nfeRetRecepcao2; the rest of the handling matches the
                // other branches.
                XmlNode retorno = nfeRetRecep.nfeRetRecepcao2(xmlCabec.DocumentElement);
                string retorno2 = retorno.InnerXml;
                nfeRetRecep.Dispose();

                if (trace)
                    MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NFeRetRecepcao2");


                // File name built as in the other branches, from the receipt number in the reply.
                StreamWriter sw2 = new StreamWriter((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\retornos\" + RetornaValorTag(retorno2, "nRec").Replace("<nRec xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty) + "-pro-rec.xml");
                sw2.WriteLine("<retConsReciNFe versao=\"" + cabec.versaoDados + "\">" + retorno2 + "</retConsReciNFe>");
                sw2.Close();

                string retValor = string.Empty;

                while (retorno2.IndexOf("</xMotivo>") > 0)
                {
                    retValor = retValor + RetornaValorTag(retorno2, "xMotivo") + "\r\n";
                    retorno2 = retorno2.Substring(retorno2.IndexOf("</xMotivo>") + 10, retorno2.Length - (retorno2.IndexOf("</xMotivo>") + 10));
                    retValor = retValor + RetornaValorTag(retorno2, "chNFe") + "\r\n";
                }

                retValor = retValor.Replace("<nRec xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty).Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
                key.Close();

                return (retValor == string.Empty ? retorno.InnerText : retValor);

            }
            else
            {

                // Oldest client: no proxy is set, and header and message are passed as strings
                // rather than XML nodes.
                nfec.sefazNfeRetRecepcao.NfeRetRecepcao rec2 = new nfec.sefazNfeRetRecepcao.NfeRetRecepcao();

                rec2.Url = hostWS;
                rec2.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                // Header and message use fixed version numbers; the registry versions are not read
                // in this branch.
                string cabec = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                                "<cabecMsg xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.02\">" +
                                    "<versaoDados>1.10</versaoDados>" +
                                    "</cabecMsg>";

                string vm = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                     "<consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.10\">" +
                                         " <tpAmb>" + tbAmb + "</tpAmb>" +
                                         "<nRec>" + nRec + "</nRec>" +
                                     "</consReciNFe>";

                if (trace)
                    MessageBox.Show("Cabeçalho: " + cabec + "\r\nCorpo Mensagem: " + vm, "Envio de Msg - NfeInutilizacao");

                // The reply comes back as a string, so RetornaValorTag works on it directly.
                string retorno = rec2.nfeRetRecepcao(cabec, vm);
                rec2.Dispose();

                if (trace)
                    MessageBox.Show(retorno, "Retorno de Msg - NfeInutilizacao");


                // The reply is saved exactly as received, without a wrapper element.
                StreamWriter sw2 = new StreamWriter((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\retornos\" + RetornaValorTag(retorno, "nRec") + "-pro-rec.xml");
                sw2.WriteLine(retorno);
                sw2.Close();

                string retValor = string.Empty;

                // Same pairing loop, here run on the reply string itself.
                while (retorno.IndexOf("</xMotivo>") > 0)
                {
                    retValor = retValor + RetornaValorTag(retorno, "xMotivo") + "\r\n";
                    retorno = retorno.Substring(retorno.IndexOf("</xMotivo>") + 10, retorno.Length - (retorno.IndexOf("</xMotivo>") + 10));
                    retValor = retValor + RetornaValorTag(retorno, "chNFe") + "\r\n";
                }


                key.Close();

                // Unlike the other branches, an empty result is returned as is, with no fallback
                // to the reply text.
                return retValor;
            }
        }

        /// <summary>
        /// Nfe Inutilização.
        /// </summary>
        public string NfeInutilizacao(string noSerieCert, string hostWS, string pathXML, bool trace)
        {
            // Sends a request, read from pathXML, to void a range of invoice numbers, saves the
            // reply under a name built from the request's fields and returns the status fields
            // joined with #1 to #5 markers.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            Certificado certificado = new Certificado();
            string versao = key.GetValue("verProc").ToString();

            // Version-4 URLs are matched case-insensitively; then "2" in the URL; otherwise the
            // oldest client.
            if (hostWS.ToLower().IndexOf("nfeinutilizacao4") > 0)
            {
                // In this branch the client is chosen by the state stored in the registry, not by
                // the URL host as the other version-4 branches do.
                string estadoCertificado = key.GetValue("UnidadeFederada").ToString();

                XmlDocument xmlCabec = new XmlDocument();
                // With XmlResolver null, Load does not fetch external DTDs or entities referenced
                // by the file.
                xmlCabec.XmlResolver = null;
                xmlCabec.Load(pathXML);
                XmlNode retorno = null;

                if (estadoCertificado.ToUpper() == "SP")
                {
                    // This sets TLS 1.2 for the whole process through ServicePointManager,
                    // replacing the previous setting, and it stays in force for every later
                    // request, including other services and other states.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    nfec.NFeInutilizacao4sp.NFeInutilizacao4 sefazNfeInutilizacaoNF4 = new nfec.NFeInutilizacao4sp.NFeInutilizacao4();

                    sefazNfeInutilizacaoNF4.Url = hostWS;

                    // Proxy settings come from the proxy subkey, as elsewhere; the block runs only
                    // when user and password are both set.
                    RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                    string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                    string userProxy = keyProxy.GetValue("Usuario").ToString();
                    string pwdProxy = keyProxy.GetValue("Senha").ToString();
                    keyProxy.Close();


                    if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                    {
                        if (trace)
                            MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        WebProxy proxy = new WebProxy();
                        Uri uri = new Uri(uriProxy);
                        NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                        proxy.Address = uri;
                        proxy.Credentials = credential;
                        sefazNfeInutilizacaoNF4.Proxy = proxy;
                    }

                    // The client certificate is attached before the call.
                    sefazNfeInutilizacaoNF4.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));                    

                    if (trace)
                        MessageBox.Show(xmlCabec.DocumentElement.InnerXml, "Envio de Msg - NfeInutilizacao2");

                    // The request file is sent as loaded; its content is not changed here.
                    retorno = sefazNfeInutilizacaoNF4.nfeInutilizacaoNF(xmlCabec.DocumentElement);
                    sefazNfeInutilizacaoNF4.Dispose();
                }
                else
                {
                    // Version-4 client for every state other than SP; the request and handling are
                    // the same.
                    nfec.NfeInutilizacao4.NfeInutilizacao4 sefazNfeInutilizacaoNF4 = new nfec.NfeInutilizacao4.NfeInutilizacao4();

                    sefazNfeInutilizacaoNF4.Url = hostWS;

                    RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                    string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                    string userProxy = keyProxy.GetValue("Usuario").ToString();
                    string pwdProxy = keyProxy.GetValue("Senha").ToString();
                    keyProxy.Close();


                    if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                    {
                        if (trace)
                            MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        WebProxy proxy = new WebProxy();
                        Uri uri = new Uri(uriProxy);
                        NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                        proxy.Address = uri;
                        proxy.Credentials = credential;
                        sefazNfeInutilizacaoNF4.Proxy = proxy;
                    }

                    sefazNfeInutilizacaoNF4.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));                    

                    if (trace)
                        MessageBox.Show(xmlCabec.DocumentElement.InnerXml, "Envio de Msg - NfeInutilizacao2");

                    retorno = sefazNfeInutilizacaoNF4.nfeInutilizacaoNF(xmlCabec.DocumentElement);
                    sefazNfeInutilizacaoNF4.Dispose();
                }

                // The reply text is saved unchanged below.
                string retorno2 = retorno.InnerXml;

                StreamWriter sw2 = new StreamWriter((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\retornos\" + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "ano") + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "CNPJ") + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "mod") + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "nNFIni") + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "nNFFin") + "-inu.xml");
                sw2.WriteLine(retorno2);
                sw2.Close();

                // The key is closed before the result is built; everything below works on values
                // already read.
                key.Close();

                if (trace)
                    MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NfeInutilizacao2");

                retorno2 = "#1" + RetornaValorTag(retorno.InnerXml, "cStat");
                retorno2 = retorno2 + "#2" + RetornaValorTag(retorno.InnerXml, "xMotivo");
                retorno2 = retorno2 + "#3" + RetornaValorTag(retorno.InnerXml, "dhRecbto");
                retorno2 = retorno2 + "#4" + RetornaValorTag(retorno.InnerXml, "nProt");
                retorno2 = retorno2 + "#5" + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "ano") + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "CNPJ") + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "mod") + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "nNFIni") + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "nNFFin") + "-inu.xml";


                return (retorno2 == string.Empty ? retorno.InnerText : retorno2);

            }
            else if (hostWS.IndexOf("2") > 0)
            {
                // The header version is read from "VerProc"; registry value names are
                // case-insensitive, so this is the same value as "verProc".
                nfec.NFeInutilizacao2.NfeInutilizacao2 sefazNfeInutilizacaoNF2 = new nfec.NFeInutilizacao2.NfeInutilizacao2();
                nfec.NFeInutilizacao2.nfeCabecMsg cabec = new nfec.NFeInutilizacao2.nfeCabecMsg();
                cabec.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
                cabec.versaoDados = key.GetValue("VerProc").ToString();
                sefazNfeInutilizacaoNF2.Url = hostWS;
                sefazNfeInutilizacaoNF2.nfeCabecMsgValue = cabec;


                RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                string userProxy = keyProxy.GetValue("Usuario").ToString();
                string pwdProxy = keyProxy.GetValue("Senha").ToString();
                keyProxy.Close();


                if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                {
                    if (trace)
                        MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    WebProxy proxy = new WebProxy();
                    Uri uri = new Uri(uriProxy);
                    NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                    proxy.Address = uri;
                    proxy.Credentials = credential;
                    sefazNfeInutilizacaoNF2.Proxy = proxy;
                }

                sefazNfeInutilizacaoNF2.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                // In this branch the request is loaded after the client is set up; it is still
                // loaded before the call.
                XmlDocument xmlCabec = new XmlDocument();
                xmlCabec.XmlResolver = null;
                xmlCabec.Load(pathXML);

                if (trace)
                    MessageBox.Show(xmlCabec.DocumentElement.InnerXml, "Envio de Msg - NfeInutilizacao2");

                // This client's operation is nfeInutilizacaoNF2 and it receives the root element
                // of the loaded file.
                XmlNode retorno = sefazNfeInutilizacaoNF2.nfeInutilizacaoNF2(xmlCabec.DocumentElement);
                sefazNfeInutilizacaoNF2.Dispose();

                string retorno2 = retorno.InnerXml;

                // Same file naming as the version-4 branch.
                StreamWriter sw2 = new StreamWriter((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\retornos\" + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "ano") + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "CNPJ") + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "mod") + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "nNFIni") + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "nNFFin") + "-inu.xml");
                sw2.WriteLine(retorno2);
                sw2.Close();

                key.Close();

                if (trace)
                    MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NfeInutilizacao2");

                // Same #1 to #5 result layout as above.
                retorno2 = "#1" + RetornaValorTag(retorno.InnerXml, "cStat");
                retorno2 = retorno2 + "#2" + RetornaValorTag(retorno.InnerXml, "xMotivo");
                retorno2 = retorno2 + "#3" + RetornaValorTag(retorno.InnerXml, "dhRecbto");
                retorno2 = retorno2 + "#4" + RetornaValorTag(retorno.InnerXml, "nProt");
                retorno2 = retorno2 + "#5" + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "ano") + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "CNPJ") + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "mod") + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "nNFIni") + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "nNFFin") + "-inu.xml";

                return (retorno2 == string.Empty ? retorno.InnerText : retorno2);

            }
            else
            {
                // Oldest client: no proxy, fixed header version, and the request passed as text.
                nfec.sefazNfeInutilizacaoNF.NfeInutilizacao sefazNfeInutilizacaoNF = new nfec.sefazNfeInutilizacaoNF.NfeInutilizacao();

                sefazNfeInutilizacaoNF.Url = hostWS;

                sefazNfeInutilizacaoNF.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                string cabec = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecMsg xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.02\"><versaoDados>1.07</versaoDados></cabecMsg>";
                string vm = string.Empty;
                // Lines are joined with nothing between them, so line breaks inside text values
                // are dropped before sending.
                StreamReader sr = new StreamReader(pathXML);
                while (sr.Peek() >= 0)
                    vm += sr.ReadLine();
                sr.Close();


                if (trace)
                    MessageBox.Show("Cabeçalho: " + cabec + "\r\nCorpo Mensagem: " + vm, "Envio de Msg - NfeInutilizacao");

                // The request text and header go to the service as strings and the reply comes
                // back as a string.
                string retorno = sefazNfeInutilizacaoNF.nfeInutilizacaoNF(cabec, vm);

                if (trace)
                    MessageBox.Show(retorno, "Retorno de Msg - NfeInutilizacao");

                sefazNfeInutilizacaoNF.Dispose();

                // The file name is built from the request text with the same five fields as in the
                // other branches.
                StreamWriter sw2 = new StreamWriter((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\retornos\" + RetornaValorTag(vm, "ano") + RetornaValorTag(vm, "CNPJ") + RetornaValorTag(vm, "mod") + RetornaValorTag(vm, "nNFIni") + RetornaValorTag(vm, "nNFFin") + "-inu.xml");
                sw2.WriteLine(retorno);
                sw2.Close();

                key.Close();

                // This branch returns only the xMotivo value, not the #1 to #5 layout.
                return RetornaValorTag(retorno, "xMotivo");
            }
        }

        #endregion


        #region Métodos CC-e - NF-e

        /// <summary>
        /// NfeCancelamento.
        /// </summary>
        public string NfeCancelamento(string tpAmb, string noSerieCert, string hostWS, string pathXML, bool trace)
        {
            // Sends a cancellation request read from pathXML, saves the reply as <chNFe>-can.xml
            // and returns the reason, followed by "#" and the protocol number when one is present.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            Certificado certificado = new Certificado();

            // Only two paths: a URL with "2" after its first character uses the header-based
            // client, and anything else uses the oldest client.
            if (hostWS.IndexOf("2") > 0)
            {
                // The header carries cUF from UnidadeFederada and the version from VerProc.
                nfec.NFeCancelamento2.NfeCancelamento2 sefazNfeCancelaNF2 = new nfec.NFeCancelamento2.NfeCancelamento2();
                nfec.NFeCancelamento2.nfeCabecMsg cabec = new nfec.NFeCancelamento2.nfeCabecMsg();
                cabec.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
                cabec.versaoDados = key.GetValue("VerProc").ToString();
                sefazNfeCancelaNF2.Url = hostWS;
                sefazNfeCancelaNF2.nfeCabecMsgValue = cabec;

                // Proxy from the proxy subkey, applied only with user and password set.
                RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                string userProxy = keyProxy.GetValue("Usuario").ToString();
                string pwdProxy = keyProxy.GetValue("Senha").ToString();
                keyProxy.Close();


                if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                {
                    if (trace)
                        MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    WebProxy proxy = new WebProxy();
                    Uri uri = new Uri(uriProxy);
                    NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                    proxy.Address = uri;
                    proxy.Credentials = credential;
                    sefazNfeCancelaNF2.Proxy = proxy;
                }

                sefazNfeCancelaNF2.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                XmlDocument xmlCabec = new XmlDocument();
                xmlCabec.XmlResolver = null;
                // The request file is loaded without resolving external references and sent
                // unchanged.
                xmlCabec.Load(pathXML);

                if (trace)
                    MessageBox.Show(xmlCabec.DocumentElement.InnerXml, "Envio de Msg - NfeCancelamento2");

                // The root element of the request is sent; the reply is an XmlNode.
                XmlNode retorno = sefazNfeCancelaNF2.nfeCancelamentoNF2(xmlCabec.DocumentElement);

                if (trace)
                    MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NfeCancelamento2");

                string retorno2 = retorno.InnerXml;

                // The file name uses the chNFe value found in the request, not in the reply.
                StreamWriter sw2 = new StreamWriter((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\retornos\" + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "chNFe") + "-can.xml");
                sw2.WriteLine(retorno2);
                sw2.Close();

                // The client is disposed only after the reply has been written.
                sefazNfeCancelaNF2.Dispose();
                key.Close();

                // For a reason "R" and protocol "P" the result is "R#P"; with no nProt in the
                // reply it is just "R".
                string nProt = RetornaValorTag(retorno2, "nProt");
                retorno2 = RetornaValorTag(retorno2, "xMotivo") + (nProt == string.Empty ? string.Empty : "#" + nProt);

                return (retorno2 == string.Empty ? retorno.InnerText : retorno2);

            }
            else
            {
                // Oldest client: no proxy, fixed header version, request read as text.
                nfec.sefazNfeCancelamento.NfeCancelamento sefazNfeCancelaNF = new nfec.sefazNfeCancelamento.NfeCancelamento();
                sefazNfeCancelaNF.Url = hostWS;


                sefazNfeCancelaNF.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                string cabec = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecMsg xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.02\"><versaoDados>1.07</versaoDados></cabecMsg>";
                string vm = string.Empty;
                // Lines of the request file are joined without line breaks.
                StreamReader sr = new StreamReader(pathXML);
                while (sr.Peek() >= 0)
                    vm += sr.ReadLine();
                sr.Close();

                if (trace)
                    MessageBox.Show("Cabeçalho: " + cabec + "\r\nCorpo Mensagem: " + vm, "Envio de Msg - NfeCancelamento");

                // Header and request go as strings; the reply comes back as a string.
                string retorno = sefazNfeCancelaNF.nfeCancelamentoNF(cabec, vm);
                sefazNfeCancelaNF.Dispose();

                if (trace)
                    MessageBox.Show(retorno, "Retorno de Msg - NfeCancelamento");


                // The access key for the file name is taken from the request text.
                StreamWriter sw2 = new StreamWriter((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\retornos\" + RetornaValorTag(vm, "chNFe") + "-can.xml");
                sw2.WriteLine(retorno);
                sw2.Close();


                key.Close();

                string nProt = RetornaValorTag(retorno, "nProt");

                // Same "reason#protocol" layout as the other branch.
                return RetornaValorTag(retorno, "xMotivo") + (nProt == string.Empty ? string.Empty : "#" + nProt);

            }
        }

        /// <summary>
        /// Envio de evento da NF-e.
        /// </summary>
        public string NfeEvento(string noSerieCert, string hostWS, string pathXML, bool trace, string codigoEvento)
        {
            // Sends an event request read from pathXML, saves the reply as
            // <codigoEvento>-<chNFe>-retEvento.xml and returns "cStat#xMotivo#nProt" from the
            // reply's retEvento element.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            Certificado certificado = new Certificado();

            // PathPrincipal is read once here; pathDocument is later replaced by the full file
            // path.
            string pathDocument = string.Empty;
            pathDocument = key.GetValue("PathPrincipal").ToString();

            // verProcEvento must be present and parse as an invariant-culture number, or
            // FormatException is thrown before any request.
            string verProc = key.GetValue("verProcEvento").ToString();
            float f = float.Parse(verProc, CultureInfo.InvariantCulture.NumberFormat);

            // Version-4 event URLs are matched case-insensitively; every other URL uses the
            // header-based client below.
            if (hostWS.ToLower().IndexOf("recepcaoevento4") > 0)
            {
                XmlNode retorno = null;
                // The request is loaded once, before the client is chosen, since all three
                // version-4 clients use it.
                XmlDocument xmlCabec = new XmlDocument();
                xmlCabec.XmlResolver = null;
                xmlCabec.Load(pathXML);

                // Three version-4 clients, chosen by host name in the URL; the last is used for
                // any host not tested here.
                if (hostWS.ToLower().IndexOf("nfe.fazenda.sp.gov.br") >= 0)
                {
                    nfec.NFeRecepcaoEvento4sp.NFeRecepcaoEvento4 nfeRecepcaoEvento4 = new nfec.NFeRecepcaoEvento4sp.NFeRecepcaoEvento4();

                    nfeRecepcaoEvento4.Url = hostWS;

                    // Proxy from the proxy subkey, applied only with user and password set.
                    RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                    string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                    string userProxy = keyProxy.GetValue("Usuario").ToString();
                    string pwdProxy = keyProxy.GetValue("Senha").ToString();
                    keyProxy.Close();


                    if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                    {
                        if (trace)
                            MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        WebProxy proxy = new WebProxy();
                        Uri uri = new Uri(uriProxy);
                        NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                        proxy.Address = uri;
                        proxy.Credentials = credential;
                        nfeRecepcaoEvento4.Proxy = proxy;
                    }

                    nfeRecepcaoEvento4.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                    if (trace)
                        MessageBox.Show(xmlCabec.DocumentElement.InnerXml, "Envio de Msg - NfeRecepçãoEvento");

                    // The loaded document's root element is sent and the reply node kept for the
                    // shared handling below.
                    retorno = nfeRecepcaoEvento4.nfeRecepcaoEvento(xmlCabec.DocumentElement);
                    nfeRecepcaoEvento4.Dispose();
                }
                else if (hostWS.ToLower().IndexOf("nfe.sefaz.ba.gov.br") >= 0)
                {
                    // This client exposes the operation as nfeRecepcaoEventoNF; otherwise the
                    // steps match the other branches.
                    nfec.NFeRecepcaoEvento4BA.NFeRecepcaoEvento4 nfeRecepcaoEvento4 = new nfec.NFeRecepcaoEvento4BA.NFeRecepcaoEvento4();

                    nfeRecepcaoEvento4.Url = hostWS;

                    // Same proxy rule as the other clients.
                    RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                    string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                    string userProxy = keyProxy.GetValue("Usuario").ToString();
                    string pwdProxy = keyProxy.GetValue("Senha").ToString();
                    keyProxy.Close();


                    if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                    {
                        if (trace)
                            MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        WebProxy proxy = new WebProxy();
                        Uri uri = new Uri(uriProxy);
                        NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                        proxy.Address = uri;
                        proxy.Credentials = credential;
                        nfeRecepcaoEvento4.Proxy = proxy;
                    }

                    nfeRecepcaoEvento4.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                    if (trace)
                        MessageBox.Show(xmlCabec.DocumentElement.InnerXml, "Envio de Msg - NfeRecepçãoEvento");

                    // Reply is stored in the shared retorno variable.
                    retorno = nfeRecepcaoEvento4.nfeRecepcaoEventoNF(xmlCabec.DocumentElement);
                    nfeRecepcaoEvento4.Dispose();
                }
                else
                {
                    // Client for every remaining version-4 host.
                    nfec.RecepcaoEvento4.RecepcaoEvento4 nfeRecepcaoEvento4 = new nfec.RecepcaoEvento4.RecepcaoEvento4();

                    nfeRecepcaoEvento4.Url = hostWS;

                    // Same proxy rule as the other clients.
                    RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                    string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                    string userProxy = keyProxy.GetValue("Usuario").ToString();
                    string pwdProxy = keyProxy.GetValue("Senha").ToString();
                    keyProxy.Close();


                    if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                    {
                        if (trace)
                            MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        WebProxy proxy = new WebProxy();
                        Uri uri = new Uri(uriProxy);
                        NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                        proxy.Address = uri;
                        proxy.Credentials = credential;
                        nfeRecepcaoEvento4.Proxy = proxy;
                    }

                    nfeRecepcaoEvento4.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                    if (trace)
                        MessageBox.Show(xmlCabec.DocumentElement.InnerXml, "Envio de Msg - NfeRecepçãoEvento");

                    // Reply is stored in the shared retorno variable.
                    retorno = nfeRecepcaoEvento4.nfeRecepcaoEvento(xmlCabec.DocumentElement);
                    nfeRecepcaoEvento4.Dispose();
                }
                // From here on the handling is the same whichever client answered.
                if (trace)
                    MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NfeRecepçãoEvento");

                string retorno2 = retorno.InnerXml;

                // With no PathPrincipal the program folder is used; in both cases the file goes
                // under <key name>\retornos.
                if (pathDocument.ToString() != string.Empty)
                {
                    pathDocument = pathDocument + @"\" + ChaveRegistro + @"\retornos\" + codigoEvento.ToString() + "-" + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "chNFe") + "-retEvento.xml";
                }
                else
                {
                    pathDocument = Application.StartupPath + @"" + @"\" + ChaveRegistro + @"\retornos\" + codigoEvento.ToString() + "-" + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "chNFe") + "-retEvento.xml";
                }


                // The file is created before the content is chosen, so a file is written even for
                // event codes that get no wrapper.
                StreamWriter sw2 = new StreamWriter(pathDocument.ToString());

                StringBuilder xml = new StringBuilder();

                // Code "110110" wraps the reply in retEventoCCe and "110111" in retEventoCanc,
                // both with the verProcEvento version; any other code leaves the builder empty and
                // the file holds only a line break.
                if (codigoEvento == "110110")
                {
                    xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    xml.Append("<retEventoCCe versao=\"" + verProc + "\">");
                    xml.Append(retorno2);
                    xml.Append("</retEventoCCe>");

                }
                else if (codigoEvento == "110111")
                {
                    xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    xml.Append("<retEventoCanc versao=\"" + verProc + "\">");
                    xml.Append(retorno2);
                    xml.Append("</retEventoCanc>");
                }


                sw2.WriteLine(xml.ToString());
                sw2.Close();

                // The key is closed after the file is written and before the reply is parsed.
                key.Close();

                string retValor = "";
                string retMotivo = "";
                string retProtocol = "";

                // Only direct children of the reply are examined; when several are named
                // retEvento, the last one wins, and when none is, the result is "##".
                foreach (XmlNode evento in retorno)
                {
                    if (evento.Name == "retEvento")
                    {
                        retValor = RetornaValorTag(evento.InnerXml, "cStat");
                        retMotivo = RetornaValorTag(evento.InnerXml, "xMotivo");
                        retProtocol = RetornaValorTag(evento.InnerXml, "nProt");
                    }
                }


                // For cStat "C", reason "R" and protocol "P" the result is "C#R#P"; the separators
                // are always present.
                retorno2 = retValor + "#" + retMotivo + "#" + retProtocol;

                return (retorno2 == string.Empty ? retorno.InnerText : retorno2);

            }
            else
            {
                // Header-based client for URLs that are not version 4; the header version comes
                // from VerProcEvento.
                nfec.RecepcaoEvento.RecepcaoEvento sefazNfeCCeNF2 = new nfec.RecepcaoEvento.RecepcaoEvento();
                nfec.RecepcaoEvento.nfeCabecMsg cabec = new nfec.RecepcaoEvento.nfeCabecMsg();
                cabec.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
                cabec.versaoDados = key.GetValue("VerProcEvento").ToString();
                sefazNfeCCeNF2.Url = hostWS;
                sefazNfeCCeNF2.nfeCabecMsgValue = cabec;


                // Same proxy rule as the version-4 clients.
                RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                string userProxy = keyProxy.GetValue("Usuario").ToString();
                string pwdProxy = keyProxy.GetValue("Senha").ToString();
                keyProxy.Close();


                if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                {
                    if (trace)
                        MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    WebProxy proxy = new WebProxy();
                    Uri uri = new Uri(uriProxy);
                    NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                    proxy.Address = uri;
                    proxy.Credentials = credential;
                    sefazNfeCCeNF2.Proxy = proxy;
                }

                sefazNfeCCeNF2.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                // The request is loaded without resolving external references.
                XmlDocument xmlCabec = new XmlDocument();
                xmlCabec.XmlResolver = null;
                xmlCabec.Load(pathXML);

                if (trace)
                    MessageBox.Show(xmlCabec.DocumentElement.InnerXml, "Envio de Msg - NfeRecepçãoEvento");

                // The reply node is kept for saving and parsing below.
                XmlNode retorno = sefazNfeCCeNF2.nfeRecepcaoEvento(xmlCabec.DocumentElement);

                if (trace)
                    MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NfeRecepçãoEvento");

                string retorno2 = retorno.InnerXml;

                // Same path rule as the version-4 branch.
                if (pathDocument.ToString() != string.Empty)
                {
                    pathDocument = pathDocument + @"\" + ChaveRegistro + @"\retornos\" + codigoEvento.ToString() + "-" + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "chNFe") + "-retEvento.xml";
                }
                else
                {
                    pathDocument = Application.StartupPath + @"" + @"\" + ChaveRegistro + @"\retornos\" + codigoEvento.ToString() + "-" + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "chNFe") + "-retEvento.xml";
                }


                // As in the version-4 branch, the file exists even for event codes without a
                // wrapper.
                StreamWriter sw2 = new StreamWriter(pathDocument.ToString());

                StringBuilder xml = new StringBuilder();

                // The wrappers here carry the fixed version "1.00" rather than verProcEvento.
                if (codigoEvento == "110110")
                {
                    xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    xml.Append("<retEventoCCe versao=\"1.00\">");
                    xml.Append(retorno2);
                    xml.Append("</retEventoCCe>");

                }
                else if (codigoEvento == "110111")
                {
                    xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    xml.Append("<retEventoCanc versao=\"1.00\">");
                    xml.Append(retorno2);
                    xml.Append("</retEventoCanc>");
                }

                sw2.WriteLine(xml.ToString());
                sw2.Close();

                // The client is disposed after the file has been written.
                sefazNfeCCeNF2.Dispose();
                key.Close();

                string retValor = "";
                string retMotivo = "";
                string retProtocol = "";

                // Same rule as above: the last direct retEvento child supplies the three values.
                foreach (XmlNode evento in retorno)
                {
                    if (evento.Name == "retEvento")
                    {
                        retValor = RetornaValorTag(evento.InnerXml, "cStat");
                        retMotivo = RetornaValorTag(evento.InnerXml, "xMotivo");
                        retProtocol = RetornaValorTag(evento.InnerXml, "nProt");
                    }
                }

                // Same "cStat#xMotivo#nProt" layout as the version-4 branch.
                retorno2 = retValor + "#" + retMotivo + "#" + retProtocol;

                return (retorno2 == string.Empty ? retorno.InnerText : retorno2);

            }
        }

        /// <summary>
        /// NfeCartaCorrecao.
        /// </summary>
        public string NfeCartaCorrecao(string tpAmb, string noSerieCert, string hostWS, string pathXML, bool trace)
        {
            // Sends an event through the version 2 event service, using VerProc as the header
            // version. The reply is saved as 110110-<chNFe>-retEvento.xml, the name NfeEvento
            // gives the reply of the same event.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            Certificado certificado = new Certificado();

            nfec.RecepcaoEvento.RecepcaoEvento sefazNfeCCeNF2 = new nfec.RecepcaoEvento.RecepcaoEvento();
            nfec.RecepcaoEvento.nfeCabecMsg cabec = new nfec.RecepcaoEvento.nfeCabecMsg();
            cabec.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
            // The header version comes from VerProc, not from VerProcEvento as in NfeEvento's
            // header-based branch.
            cabec.versaoDados = key.GetValue("VerProc").ToString();
            sefazNfeCCeNF2.Url = hostWS;
            sefazNfeCCeNF2.nfeCabecMsgValue = cabec;


            // Same proxy subkey and the same rule that user and password must both be set.
            RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

            string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
            string userProxy = keyProxy.GetValue("Usuario").ToString();
            string pwdProxy = keyProxy.GetValue("Senha").ToString();
            keyProxy.Close();


            if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
            {
                if (trace)
                    MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                WebProxy proxy = new WebProxy();
                Uri uri = new Uri(uriProxy);
                NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                proxy.Address = uri;
                proxy.Credentials = credential;
                sefazNfeCCeNF2.Proxy = proxy;
            }

            // The client certificate is attached before the request is loaded and sent.
            sefazNfeCCeNF2.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

            XmlDocument xmlCabec = new XmlDocument();
            xmlCabec.XmlResolver = null;
            // The request file is loaded without resolving external references and sent unchanged.
            xmlCabec.Load(pathXML);

            if (trace)
                MessageBox.Show(xmlCabec.DocumentElement.InnerXml, "Envio de Msg - NfeCancelamento2");

            // The reply is saved below exactly as its inner XML, without a wrapper element.
            XmlNode retorno = sefazNfeCCeNF2.nfeRecepcaoEvento(xmlCabec.DocumentElement);

            if (trace)
                MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NfeCancelamento2");

            string retorno2 = retorno.InnerXml;

            StreamWriter sw2 = new StreamWriter((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\retornos\110110-" + RetornaValorTag(xmlCabec.DocumentElement.InnerXml, "chNFe") + "-retEvento.xml");
            sw2.WriteLine(retorno2);
            sw2.Close();

            sefazNfeCCeNF2.Dispose();
            key.Close();

            // For reason "R" and protocol "P" the result is "R#P"; without a protocol it is just
            // "R".
            string nProt = RetornaValorTag(retorno2, "nProt");
            retorno2 = RetornaValorTag(retorno2, "xMotivo") + (nProt == string.Empty ? string.Empty : "#" + nProt);

            return (retorno2 == string.Empty ? retorno.InnerText : retorno2);

        }

        #endregion



        /// <summary>
        /// Asks for the status of one invoice by its access key through a separate client, without
        /// saving the reply, and returns the reason and receipt time followed by "#" and the
        /// protocol when present.
        /// </summary>
        public string NfeConsultaBA(string tpAmb, string noSerieCert, string hostWS, string chNFe, bool trace)
        {
            // The key is opened writable as in the other methods, though only values are read
            // here.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            Certificado certificado = new Certificado();

            nfec.NFeConsulta2BA.NfeConsulta2 sefazNFeConsulta2 = new nfec.NFeConsulta2BA.NfeConsulta2();
            nfec.NFeConsulta2BA.nfeCabecMsg cabec = new nfec.NFeConsulta2BA.nfeCabecMsg();
            // The header carries cUF from UnidadeFederada and the version from VerProc.
            cabec.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
            cabec.versaoDados = key.GetValue("VerProc").ToString();
            sefazNFeConsulta2.Url = hostWS;
            sefazNFeConsulta2.nfeCabecMsgValue = cabec;

            // Unlike the other methods, the proxy settings come from ProxyHost, ProxyPorta,
            // ProxyUsuario and ProxySenha on the main key, not from the proxy subkey.
            string uriProxy = "http://" + key.GetValue("ProxyHost").ToString() + ":" + key.GetValue("ProxyPorta").ToString();

            string userProxy = key.GetValue("ProxyUsuario").ToString();
            string pwdProxy = key.GetValue("ProxySenha").ToString();

            // The proxy is used only when user and password are set, as elsewhere.
            if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
            {
                if (trace)
                    MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                WebProxy proxy = new WebProxy();
                Uri uri = new Uri(uriProxy);
                NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                proxy.Address = uri;
                proxy.Credentials = credential;
                sefazNFeConsulta2.Proxy = proxy;
            }

            sefazNFeConsulta2.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));


            // This message has no namespace declaration and takes its version from the header;
            // tpAmb and chNFe are inserted unescaped.
            string vm = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
            "<consSitNFe versao=\"" + cabec.versaoDados + "\"><tpAmb>" + tpAmb + "</tpAmb>" +
            "<xServ>CONSULTAR</xServ><chNFe>" + chNFe + "</chNFe></consSitNFe>";

            XmlDocument xmlCabec = new XmlDocument();
            xmlCabec.LoadXml(vm);

            if (trace)
                MessageBox.Show(xmlCabec.DocumentElement.InnerXml, "Envio de Msg - NfeConsulta2");

            // The reply node is read after the call; the client is disposed below.
            XmlNode retorno = sefazNFeConsulta2.nfeConsultaNF2(xmlCabec.DocumentElement);
            if (trace)
                MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NfeConsulta2");

            sefazNFeConsulta2.Dispose();
            key.Close();

            // No file is written for this query; only the returned text remains.
            string retorno2 = retorno.InnerXml;
            string protocolo = RetornaValorTag(retorno2, "nProt");

            // Reason and receipt time are joined by a space and trimmed, so a missing time leaves
            // just the reason; only the namespaced xMotivo opening tag is removed here.
            retorno2 = (RetornaValorTag(retorno2, "xMotivo") + " " + RetornaValorTag(retorno2, "dhRecbto")).Trim().Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty) + (protocolo == string.Empty ? string.Empty : "#" + protocolo);

            return (retorno2 == string.Empty ? retorno.InnerText : retorno2);

        }

        /// <summary>
        /// Consulta do Status da NF-e.
        /// </summary>
        public string NfeConsulta(string tpAmb, string noSerieCert, string hostWS, string chNFe, bool trace)
        {
            // Asks for the status of one invoice by access key, chooses the client from the URL
            // and returns "reason time#protocol"; only the oldest client saves the reply to a
            // file.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            Certificado certificado = new Certificado();

            // verProcCons supplies the version for the query and must parse as an
            // invariant-culture number.
            string verProcConsulta = key.GetValue("verProcCons").ToString();

            float f = float.Parse(verProcConsulta, CultureInfo.InvariantCulture.NumberFormat);

            // Both version-4 service names are accepted, matched case-insensitively.
            if (hostWS.ToLower().IndexOf("nfeconsulta4") > 0 || hostWS.ToLower().IndexOf("nfeconsultaprotocolo4") > 0)
            {
                XmlNode retorno;

                // The host name chooses between two version-4 clients with the same calling
                // pattern.
                if (hostWS.ToLower().IndexOf("nfe.fazenda.sp.gov.br") >= 0)
                {
                    nfec.NfeConsulta4sp.NFeConsultaProtocolo4 nfeConsulta4 = new nfec.NfeConsulta4sp.NFeConsultaProtocolo4();

                    nfeConsulta4.Url = hostWS;

                    // Proxy from the proxy subkey, applied only with user and password set.
                    RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                    string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                    string userProxy = keyProxy.GetValue("Usuario").ToString();
                    string pwdProxy = keyProxy.GetValue("Senha").ToString();
                    keyProxy.Close();


                    if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                    {
                        if (trace)
                            MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        WebProxy proxy = new WebProxy();
                        Uri uri = new Uri(uriProxy);
                        NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                        proxy.Address = uri;
                        proxy.Credentials = credential;
                        nfeConsulta4.Proxy = proxy;
                    }

                    nfeConsulta4.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                    // The message carries the namespace and the verProcCons version; tpAmb and
                    // chNFe are inserted unescaped.
                    string vm = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    vm = vm + "<consSitNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + verProcConsulta + "\">";
                    vm = vm + "<tpAmb>" + tpAmb + "</tpAmb><xServ>CONSULTAR</xServ><chNFe>" + chNFe + "</chNFe></consSitNFe>";

                    XmlDocument xmlCabec = new XmlDocument();
                    xmlCabec.LoadXml(vm);

                    if (trace)
                        MessageBox.Show(xmlCabec.DocumentElement.InnerXml, "Envio de Msg - NfeConsulta2");

                    // The reply node is stored in the shared variable for the handling below.
                    retorno = nfeConsulta4.nfeConsultaNF(xmlCabec.DocumentElement);
                    nfeConsulta4.Dispose();
                }
                else
                {
                    // Version-4 client for every other host.
                    nfec.NfeConsulta4.NfeConsulta4 nfeConsulta4 = new nfec.NfeConsulta4.NfeConsulta4();

                    nfeConsulta4.Url = hostWS;

                    // Same proxy rule as the branch above.
                    RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                    string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                    string userProxy = keyProxy.GetValue("Usuario").ToString();
                    string pwdProxy = keyProxy.GetValue("Senha").ToString();
                    keyProxy.Close();


                    if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                    {
                        if (trace)
                            MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        WebProxy proxy = new WebProxy();
                        Uri uri = new Uri(uriProxy);
                        NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                        proxy.Address = uri;
                        proxy.Credentials = credential;
                        nfeConsulta4.Proxy = proxy;
                    }

                    nfeConsulta4.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                    string vm = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                    vm = vm + "<consSitNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + verProcConsulta + "\">";
                    vm = vm + "<tpAmb>" + tpAmb + "</tpAmb><xServ>CONSULTAR</xServ><chNFe>" + chNFe + "</chNFe></consSitNFe>";

                    XmlDocument xmlCabec = new XmlDocument();
                    xmlCabec.LoadXml(vm);

                    if (trace)
                        MessageBox.Show(xmlCabec.DocumentElement.InnerXml, "Envio de Msg - NfeConsulta2");

                    // Reply is stored in the shared retorno variable.
                    retorno = nfeConsulta4.nfeConsultaNF(xmlCabec.DocumentElement);
                    nfeConsulta4.Dispose();
                }



                if (trace)
                    MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NfeConsulta2");

                // No file is written in the version-4 path.
                key.Close();

                string retorno2 = retorno.InnerXml;
                string protocolo = RetornaValorTag(retorno2, "nProt");

                // For reason "M", time "D" and protocol "P" the result is "M D#P"; without a
                // protocol it is "M D". The namespaced opening tags of both xMotivo and dhRecbto
                // are removed.
                retorno2 = (RetornaValorTag(retorno2, "xMotivo") + " " + RetornaValorTag(retorno2, "dhRecbto")).Trim().Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty).Replace("<dhRecbto xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty) + (protocolo == string.Empty ? string.Empty : "#" + protocolo);

                return (retorno2 == string.Empty ? retorno.InnerText : retorno2);

            }
            else if (hostWS.IndexOf("2") > 0)
            {
                // Header-based client for URLs containing "2": header and message version come
                // from VerProcCons.
                nfec.NFeConsulta2.NfeConsulta2 sefazNFeConsulta2 = new nfec.NFeConsulta2.NfeConsulta2();
                nfec.NFeConsulta2.nfeCabecMsg cabec = new nfec.NFeConsulta2.nfeCabecMsg();
                cabec.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
                cabec.versaoDados = key.GetValue("VerProcCons").ToString();
                sefazNFeConsulta2.Url = hostWS;
                sefazNFeConsulta2.nfeCabecMsgValue = cabec;


                // Same proxy rule as the version-4 clients.
                RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                string userProxy = keyProxy.GetValue("Usuario").ToString();
                string pwdProxy = keyProxy.GetValue("Senha").ToString();
                keyProxy.Close();


                if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                {
                    if (trace)
                        MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    WebProxy proxy = new WebProxy();
                    Uri uri = new Uri(uriProxy);
                    NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                    proxy.Address = uri;
                    proxy.Credentials = credential;
                    sefazNFeConsulta2.Proxy = proxy;
                }

                sefazNFeConsulta2.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));


                // The message version is taken from the header so both match.
                string vm = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                vm = vm + "<consSitNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + cabec.versaoDados + "\">";
                vm = vm + "<tpAmb>" + tpAmb + "</tpAmb><xServ>CONSULTAR</xServ><chNFe>" + chNFe + "</chNFe></consSitNFe>";

                XmlDocument xmlCabec = new XmlDocument();
                xmlCabec.LoadXml(vm);

                if (trace)
                    MessageBox.Show(xmlCabec.DocumentElement.InnerXml, "Envio de Msg - NfeConsulta2");

                // The reply is read before the client is disposed.
                XmlNode retorno = sefazNFeConsulta2.nfeConsultaNF2(xmlCabec.DocumentElement);
                if (trace)
                    MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NfeConsulta2");

                sefazNFeConsulta2.Dispose();
                key.Close();

                string retorno2 = retorno.InnerXml;
                string protocolo = RetornaValorTag(retorno2, "nProt");

                // Same "reason time#protocol" layout as the version-4 branch.
                retorno2 = (RetornaValorTag(retorno2, "xMotivo") + " " + RetornaValorTag(retorno2, "dhRecbto")).Trim().Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty).Replace("<dhRecbto xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty) + (protocolo == string.Empty ? string.Empty : "#" + protocolo);

                return (retorno2 == string.Empty ? retorno.InnerText : retorno2);

            }
            else
            {
                // Oldest client, with no proxy; it is the only path in this method that saves the
                // reply.
                nfec.sefazNfeConsulta.NfeConsulta sefazNFeConsulta = new nfec.sefazNfeConsulta.NfeConsulta();
                sefazNFeConsulta.Url = hostWS;
                sefazNFeConsulta.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));


                // Header and message use fixed version numbers rather than the registry values.
                string cabec = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecMsg xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.02\"><versaoDados>1.07</versaoDados></cabecMsg>";
                string vm = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consSitNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.07\"><tpAmb>" + tpAmb + "</tpAmb><xServ>CONSULTAR</xServ><chNFe>" + chNFe + "</chNFe></consSitNFe>";


                if (trace)
                    MessageBox.Show("Cabeçalho: " + cabec + "\r\nCorpo Mensagem: " + vm, "Envio de Msg - NfeConsulta");

                string retorno = sefazNFeConsulta.nfeConsultaNF(cabec, vm);
                sefazNFeConsulta.Dispose();

                if (trace)
                    MessageBox.Show(retorno, "Retorno de Msg - NfeConsulta");

                // The file name comes from the chNFe in the reply, giving <chNFe>-sit.xml under
                // retornos.
                StreamWriter sw = new StreamWriter((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\retornos\" + RetornaValorTag(retorno, "chNFe") + "-sit.xml");
                sw.WriteLine(retorno);
                sw.Close();

                string protocolo = RetornaValorTag(retorno, "nProt");
                key.Close();

                // The reply is plain text here, so no namespaced tags are removed before joining
                // reason, time and protocol.
                return (RetornaValorTag(retorno, "xMotivo") + " " + RetornaValorTag(retorno, "dhRecbto")).Trim() + (protocolo == string.Empty ? string.Empty : "#" + protocolo);
            }
        }

        /// <summary>
        /// Consultar o Status da NF-e.
        /// </summary>
        public string NfeStatusServico(string cUF, string tpAmb, string noSerieCert, string hostWS, bool trace)
        {
            // Asks whether the service is running and returns its reason text.
            Certificado certificado = new Certificado();
            RegistryKey key = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);


            // URLs with "2" after the first character use the header-based client; any other URL
            // uses the oldest one.
            if (hostWS.IndexOf("2") > 0)
            {
                nfec.NFeStatusServico2.NfeStatusServico2 nfeStatServ = new nfec.NFeStatusServico2.NfeStatusServico2();
                nfec.NFeStatusServico2.nfeCabecMsg cabec = new nfec.NFeStatusServico2.nfeCabecMsg();
                // The header's cUF comes from the registry, while the message body uses the cUF
                // parameter as given.
                cabec.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
                cabec.versaoDados = key.GetValue("VerProc").ToString();
                nfeStatServ.Url = hostWS;
                nfeStatServ.nfeCabecMsgValue = cabec;

                // Proxy from the proxy subkey, applied only with user and password set.
                RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                string userProxy = keyProxy.GetValue("Usuario").ToString();
                string pwdProxy = keyProxy.GetValue("Senha").ToString();
                keyProxy.Close();


                if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                {
                    if (trace)
                        MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    WebProxy proxy = new WebProxy();
                    Uri uri = new Uri(uriProxy);
                    NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                    proxy.Address = uri;
                    proxy.Credentials = credential;
                    nfeStatServ.Proxy = proxy;
                }

                nfeStatServ.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));


                // The message version is taken from the header, which reads VerProc.
                string vm = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consStatServ  xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + cabec.versaoDados + "\">";
                vm = vm + "<tpAmb>" + tpAmb + "</tpAmb><cUF>" + cUF + "</cUF><xServ>STATUS</xServ></consStatServ>";

                XmlDocument xmlCabec = new XmlDocument();
                xmlCabec.LoadXml(vm);

                if (trace)
                    MessageBox.Show(xmlCabec.DocumentElement.InnerXml, "Envio de Msg - NfeStatusServico2");

                // The reply node is read before the client is disposed.
                XmlNode retorno = nfeStatServ.nfeStatusServicoNF2(xmlCabec.DocumentElement);
                nfeStatServ.Dispose();

                if (trace)
                    MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NfeStatusServico2");

                string retorno2 = retorno.InnerXml;
                // Only the reason is returned; its namespaced opening tag is removed.
                retorno2 = RetornaValorTag(retorno2, "xMotivo").Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
                key.Close();
                return (retorno2 == string.Empty ? retorno.InnerText : retorno2);
            }
            else
            {
                // Oldest client, with no proxy.
                nfec.sefazNfeStatusServico.NfeStatusServico sefazNfeStatusSVC = new nfec.sefazNfeStatusServico.NfeStatusServico();
                sefazNfeStatusSVC.Url = hostWS;
                sefazNfeStatusSVC.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                string cabec = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecMsg xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.02\"><versaoDados>1.07</versaoDados></cabecMsg>";
                // Here cUF in the message comes from the registry and the cUF parameter is not
                // used.
                string vm = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consStatServ xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + key.GetValue("VerProc").ToString() + "\"><tpAmb>" + tpAmb + "</tpAmb><cUF>" + CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString() + "</cUF><xServ>STATUS</xServ></consStatServ>";

                if (trace)
                    MessageBox.Show("Cabeçalho: " + cabec + "\r\nCorpo Mensagem: " + vm, "Envio de Msg - NfeStatusServico");

                string retorno = sefazNfeStatusSVC.nfeStatusServicoNF(cabec, vm);
                sefazNfeStatusSVC.Dispose();

                key.Close();

                if (trace)
                    MessageBox.Show(retorno, "Envio de Msg - NfeStatusServico");

                // The reply text is not saved; only the reason is returned.
                return RetornaValorTag(retorno, "xMotivo");

            }
        }

        /// <summary>
        /// Recepção da NF-e.
        /// </summary>
        public string NfeRecepcao(string noSerieCert, string hostWS, string pathLoteXML, bool trace)
        {
            // Submits a lot file for authorization, saves the reply as <nRec>-rec.xml, moves the
            // lot into lotes\transmitidos when the reply contains "sucesso" and returns
            // "reason#receipt".
            RegistryKey key = Registry.CurrentUser.OpenSubKey(ChaveRegistro, true);

            Certificado certificado = new Certificado();
            // verProc must parse as an invariant-culture number, or FormatException is thrown
            // before the lot is read.
            string versao = key.GetValue("verProc").ToString();
            float f = float.Parse(versao, CultureInfo.InvariantCulture.NumberFormat);

            // Version-4 URLs are matched case-insensitively, then "Autorizacao", then "2", and any
            // other URL uses the oldest client.
            if (hostWS.ToLower().IndexOf("nfeautorizacao4") > 0)
            {
                XmlNode retorno;

                // The host name chooses between two version-4 clients that share the request and
                // reply handling.
                if (hostWS.ToLower().IndexOf("nfe.fazenda.sp.gov.br") >= 0)
                {
                    nfec.NFeAutorizacao4sp.NFeAutorizacao4 nfeRecepcao2 = new nfec.NFeAutorizacao4sp.NFeAutorizacao4();

                    nfeRecepcao2.Url = hostWS;

                    // Proxy from the proxy subkey, applied only with user and password set.
                    RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                    string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                    string userProxy = keyProxy.GetValue("Usuario").ToString();
                    string pwdProxy = keyProxy.GetValue("Senha").ToString();
                    keyProxy.Close();


                    if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                    {
                        if (trace)
                            MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        WebProxy proxy = new WebProxy();
                        Uri uri = new Uri(uriProxy);
                        NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                        proxy.Address = uri;
                        proxy.Credentials = credential;
                        nfeRecepcao2.Proxy = proxy;
                    }

                    nfeRecepcao2.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                    string loteNf = string.Empty;
                    // Lines of the lot file are joined with nothing between them before parsing.
                    StreamReader sr = new StreamReader(pathLoteXML);
                    while (sr.Peek() >= 0)
                        loteNf = loteNf + sr.ReadLine();
                    sr.Close();
                    
                    XmlDocument xmlCabec2 = new XmlDocument();
                    xmlCabec2.XmlResolver = null;
                    // LoadXml with XmlResolver null parses the text without resolving external
                    // references; malformed text throws before sending.
                    xmlCabec2.LoadXml(loteNf);

                    if (trace)
                        MessageBox.Show(xmlCabec2.DocumentElement.InnerXml, "Envio de Msg - NFeRecepcao2");

                    // The lot's root element is sent; the reply is kept in the shared variable.
                    retorno = nfeRecepcao2.nfeAutorizacaoLote(xmlCabec2.DocumentElement);
                    nfeRecepcao2.Dispose();
                }
                else
                {
                    // Version-4 client for every other host.
                    nfec.NFeAutorizacao4.NfeAutorizacao4 nfeRecepcao2 = new nfec.NFeAutorizacao4.NfeAutorizacao4();

                    nfeRecepcao2.Url = hostWS;

                    // Same proxy rule as the branch above.
                    RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                    string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                    string userProxy = keyProxy.GetValue("Usuario").ToString();
                    string pwdProxy = keyProxy.GetValue("Senha").ToString();
                    keyProxy.Close();


                    if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                    {
                        if (trace)
                            MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                        WebProxy proxy = new WebProxy();
                        Uri uri = new Uri(uriProxy);
                        NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                        proxy.Address = uri;
                        proxy.Credentials = credential;
                        nfeRecepcao2.Proxy = proxy;
                    }

                    nfeRecepcao2.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                    string loteNf = string.Empty;
                    StreamReader sr = new StreamReader(pathLoteXML);
                    while (sr.Peek() >= 0)
                        loteNf = loteNf + sr.ReadLine();
                    sr.Close();


                    XmlDocument xmlCabec2 = new XmlDocument();
                    xmlCabec2.XmlResolver = null;
                    // The lot is parsed the same way as in the branch above.
                    xmlCabec2.LoadXml(loteNf);

                    if (trace)
                        MessageBox.Show(xmlCabec2.DocumentElement.InnerXml, "Envio de Msg - NFeRecepcao2");

                    retorno = nfeRecepcao2.nfeAutorizacaoLote(xmlCabec2.DocumentElement);
                    nfeRecepcao2.Dispose();
                }

                // From here the handling is shared by both version-4 clients.
                string retorno2 = retorno.InnerXml;

                if (trace)
                    MessageBox.Show(retorno.InnerText, "Retorno de Msg - NFeRecepcao2");

                // The reply is wrapped in retEnviNFe with the VerProc version and saved under the
                // receipt number taken from the reply.
                StreamWriter sw = new StreamWriter((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\retornos\" + RetornaValorTag(retorno2, "nRec") + "-rec.xml");
                sw.WriteLine("<retEnviNFe versao=\"" + key.GetValue("VerProc").ToString() + "\">" + retorno2 + "</retEnviNFe>");
                sw.Close();

                // The search is case-sensitive and needs the word after the first character; any
                // other reply leaves the lot file where it was.
                if (retorno2.IndexOf("sucesso") > 0)
                {

                    // Takes exactly 20 characters after the last backslash: for
                    // "...\\ABCDEFGHIJKLMNOPQRST-lote.xml" it is "ABCDEFGHIJKLMNOPQRST". A shorter
                    // file name makes Substring throw after the reply has been saved.
                    string loteAlt = pathLoteXML.Substring(pathLoteXML.LastIndexOf("\\") + 1, 20);

                    // The transmitidos folder must exist, and File.Move throws if a file with the
                    // target name is already there.
                    File.Move(pathLoteXML, (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\lotes\transmitidos\" + loteAlt + "-nRec" + RetornaValorTag(retorno2, "nRec") + ".xml");
                }

                key.Close();

                // For reason "R" and receipt "N" the result is "R#N"; the separator is always
                // present.
                retorno2 = RetornaValorTag(retorno2, "xMotivo") + "#" + RetornaValorTag(retorno2, "nRec");
                retorno2 = retorno2.Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);

                return (retorno2 == string.Empty ? retorno.InnerText : retorno2);
            }
            else if (hostWS.IndexOf("Autorizacao") > 0)
            {
                // Header-based client: cUF from UnidadeFederada and versaoDados from verProc.
                nfec.NfeAutorizacao.NfeAutorizacao nfeRecep = new nfec.NfeAutorizacao.NfeAutorizacao();
                nfec.NfeAutorizacao.nfeCabecMsg cabec = new nfec.NfeAutorizacao.nfeCabecMsg();
                cabec.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
                cabec.versaoDados = versao;
                nfeRecep.Url = hostWS;
                nfeRecep.nfeCabecMsgValue = cabec;


                // Same proxy rule as the version-4 clients.
                RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                string userProxy = keyProxy.GetValue("Usuario").ToString();
                string pwdProxy = keyProxy.GetValue("Senha").ToString();
                keyProxy.Close();


                if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                {
                    if (trace)
                        MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    WebProxy proxy = new WebProxy();
                    Uri uri = new Uri(uriProxy);
                    NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                    proxy.Address = uri;
                    proxy.Credentials = credential;
                    nfeRecep.Proxy = proxy;
                }


                nfeRecep.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                // The lot file is read and parsed as in the version-4 branch.
                string loteNf = string.Empty;
                StreamReader sr = new StreamReader(pathLoteXML);
                while (sr.Peek() >= 0)
                    loteNf = loteNf + sr.ReadLine();
                sr.Close();


                XmlDocument xmlCabec2 = new XmlDocument();
                xmlCabec2.XmlResolver = null;
                xmlCabec2.LoadXml(loteNf);

                if (trace)
                    MessageBox.Show(xmlCabec2.DocumentElement.InnerXml, "Envio de Msg - NFeRecepcao2");

                // InnerXml is taken before the client is disposed.
                XmlNode retorno = nfeRecep.nfeAutorizacaoLote(xmlCabec2.DocumentElement);
                string retorno2 = retorno.InnerXml;
                nfeRecep.Dispose();

                if (trace)
                    MessageBox.Show(retorno.InnerText, "Retorno de Msg - NFeRecepcao2");

                // Same file naming and retEnviNFe wrapper as the version-4 branch.
                StreamWriter sw = new StreamWriter((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\retornos\" + RetornaValorTag(retorno2, "nRec") + "-rec.xml");
                sw.WriteLine("<retEnviNFe versao=\"" + key.GetValue("VerProc").ToString() + "\">" + retorno2 + "</retEnviNFe>");
                sw.Close();

                // Same "sucesso" test and 20-character lot name rule as above.
                if (retorno2.IndexOf("sucesso") > 0)
                {

                    string loteAlt = pathLoteXML.Substring(pathLoteXML.LastIndexOf("\\") + 1, 20);

                    File.Move(pathLoteXML, (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\lotes\transmitidos\" + loteAlt + "-nRec" + RetornaValorTag(retorno2, "nRec") + ".xml");
                }

                key.Close();

                // Same "reason#receipt" layout as above.
                retorno2 = RetornaValorTag(retorno2, "xMotivo") + "#" + RetornaValorTag(retorno2, "nRec");
                retorno2 = retorno2.Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);

                return (retorno2 == string.Empty ? retorno.InnerText : retorno2);
            }
            else if (hostWS.IndexOf("2") > 0)
            {
                // Older client for URLs containing "2": the header version comes from VerProc and
                // is reused for the saved wrapper.
                nfec.NFeRecepcao2.NfeRecepcao2 nfeRecep = new nfec.NFeRecepcao2.NfeRecepcao2();
                nfec.NFeRecepcao2.nfeCabecMsg cabec = new nfec.NFeRecepcao2.nfeCabecMsg();
                cabec.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
                cabec.versaoDados = key.GetValue("VerProc").ToString();
                nfeRecep.Url = hostWS;
                nfeRecep.nfeCabecMsgValue = cabec;


                // Same proxy rule as the other clients.
                RegistryKey keyProxy = Registry.CurrentUser.OpenSubKey(ChaveRegistro + @"\proxy");

                string uriProxy = "http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
                string userProxy = keyProxy.GetValue("Usuario").ToString();
                string pwdProxy = keyProxy.GetValue("Senha").ToString();
                keyProxy.Close();


                if (uriProxy != string.Empty && userProxy != string.Empty && pwdProxy != string.Empty)
                {
                    if (trace)
                        MessageBox.Show("uri: " + uriProxy + "\r\nUsuario: " + userProxy + "\r\nSenha: " + pwdProxy, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    WebProxy proxy = new WebProxy();
                    Uri uri = new Uri(uriProxy);
                    NetworkCredential credential = new NetworkCredential(userProxy, pwdProxy);
                    proxy.Address = uri;
                    proxy.Credentials = credential;
                    nfeRecep.Proxy = proxy;
                }


                nfeRecep.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                // The lot is read and parsed as in the other branches.
                string loteNf = string.Empty;
                StreamReader sr = new StreamReader(pathLoteXML);
                while (sr.Peek() >= 0)
                    loteNf = loteNf + sr.ReadLine();
                sr.Close();


                XmlDocument xmlCabec2 = new XmlDocument();
                xmlCabec2.XmlResolver = null;
                xmlCabec2.LoadXml(loteNf);

                if (trace)
                    MessageBox.Show(xmlCabec2.DocumentElement.InnerXml, "Envio de Msg - NFeRecepcao2");

                // This client's operation is nfeRecepcaoLote2.
                XmlNode retorno = nfeRecep.nfeRecepcaoLote2(xmlCabec2.DocumentElement);
                string retorno2 = retorno.InnerXml;
                nfeRecep.Dispose();

                if (trace)
                    MessageBox.Show(retorno.InnerText, "Retorno de Msg - NFeRecepcao2");

                // The wrapper version comes from the header.
                StreamWriter sw = new StreamWriter((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\retornos\" + RetornaValorTag(retorno2, "nRec") + "-rec.xml");
                sw.WriteLine("<retEnviNFe versao=\"" + cabec.versaoDados + "\">" + retorno2 + "</retEnviNFe>");
                sw.Close();

                // Same "sucesso" test and lot move as in the other branches.
                if (retorno2.IndexOf("sucesso") > 0)
                {

                    string loteAlt = pathLoteXML.Substring(pathLoteXML.LastIndexOf("\\") + 1, 20);

                    File.Move(pathLoteXML, (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\lotes\transmitidos\" + loteAlt + "-nRec" + RetornaValorTag(retorno2, "nRec") + ".xml");
                }

                key.Close();

                // Same "reason#receipt" layout as above.
                retorno2 = RetornaValorTag(retorno2, "xMotivo") + "#" + RetornaValorTag(retorno2, "nRec");
                retorno2 = retorno2.Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);

                return (retorno2 == string.Empty ? retorno.InnerText : retorno2);
            }
            else
            {

                // Oldest client: no proxy, fixed header version, lot passed as text.
                nfec.sefazNfeRecepcao.NfeRecepcao rec2 = new nfec.sefazNfeRecepcao.NfeRecepcao();

                rec2.Url = hostWS;
                rec2.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert));

                string cabec = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecMsg xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.02\"><versaoDados>1.10</versaoDados></cabecMsg>";

                string vm2 = string.Empty;
                // Lines are joined without line breaks and the text is sent unparsed.
                StreamReader sr = new StreamReader(pathLoteXML);
                while (sr.Peek() >= 0)
                    vm2 = vm2 + sr.ReadLine();
                sr.Close();

                if (trace)
                    MessageBox.Show("Cabeçalho: " + cabec + "\r\nCorpo Mensagem: " + vm2, "Envio de Msg - NfeRecepcao");

                // Header and lot go as strings; the reply comes back as a string.
                string retorno = rec2.nfeRecepcaoLote(cabec, vm2);
                rec2.Dispose();

                if (trace)
                    MessageBox.Show(retorno, "Retorno de Msg - NfeRecepcao");


                // The reply is saved as received, without a wrapper, under the receipt number.
                StreamWriter sw = new StreamWriter((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\retornos\" + RetornaValorTag(retorno, "nRec") + "-rec.xml");
                sw.WriteLine(retorno);
                sw.Close();

                // Same "sucesso" test and 20-character lot name rule as above.
                if (retorno.IndexOf("sucesso") > 0)
                {

                    string loteAlt = pathLoteXML.Substring(pathLoteXML.LastIndexOf("\\") + 1, 20);

                    File.Move(pathLoteXML, (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveRegistro + @"\lotes\transmitidos\" + loteAlt + "-nRec" + RetornaValorTag(retorno, "nRec") + ".xml");

                }

                key.Close();

                // The reply is plain text, so nothing is stripped before joining reason and
                // receipt.
                return RetornaValorTag(retorno, "xMotivo") + "#" + RetornaValorTag(retorno, "nRec");
            }
        }

        /// <summary>
        /// Returns the expiry of the certificate found by serial number as text.
        /// </summary>
        public string DataValidadeCertificado(string noSerieCert)
        {
            try
            {
                X509Certificate2 x509Cert = new X509Certificate2();
                Certificado certificado = new Certificado();
                // The serial "xxx" is replaced with an empty string before the lookup.
                x509Cert = certificado.BuscaNroSerie((noSerieCert == "xxx" ? string.Empty : noSerieCert));

                // GetExpirationDateString gives the expiry in local time, formatted by the current
                // culture.
                return x509Cert.GetExpirationDateString().ToString();
            }
            catch (Exception)
            {
                // Any failure, including no certificate found, returns this fixed string instead
                // of throwing.
                return "01/01/1900";
            }
        }

        /// <summary>
        /// Signs the XML file at pathArquivo with the certificate found by serial, writes the
        /// signed copy to an assinado folder, moves the original to a gerados folder and returns
        /// the signer's result message.
        /// </summary>
        public string AssinarXML(string pathArquivo, string noSerieCert, string tagUri)
        {
            // A missing file gives a message instead of an exception; the caller tells the cases
            // apart by the text.
            if (!File.Exists(pathArquivo))
                return "Arquivo inexistente!\r\n" + pathArquivo;

            StreamReader sr = File.OpenText(pathArquivo);
            string xmlInput = sr.ReadToEnd(); // Tudo pode ser lido de uma vez
            sr.Close();

            AssinaturaDigital assinaturaDigital = new AssinaturaDigital();
            X509Certificate2 x509Cert = new X509Certificate2();
            Certificado certificado = new Certificado();
            // As in DataValidadeCertificado, "xxx" becomes an empty serial.
            x509Cert = certificado.BuscaNroSerie((noSerieCert == "xxx" ? string.Empty : noSerieCert));

            // This local ret hides the static field of the same name; validation results are not
            // touched here.
            int ret = assinaturaDigital.Assinar(xmlInput, tagUri, x509Cert);

            // Only a return of 0 writes output; any other value leaves the file in place and only
            // the message is returned.
            if (ret == 0)
            {
                StreamWriter sw;
                // Splits the path at the last backslash and drops four characters for the
                // extension: "d\lote.xml" gives folder "d\" and name "lote". A path without a
                // backslash gives an empty folder, so the output lands in relative folders.
                string path = pathArquivo.Substring(0, pathArquivo.LastIndexOf(@"\") + 1).Trim();
                string fil = pathArquivo.Substring((pathArquivo.LastIndexOf(@"\") + 1), pathArquivo.Length - 4 - (pathArquivo.LastIndexOf(@"\") + 1)).Trim();

                // Any earlier signed copy is removed first; the assinado folder must already
                // exist.
                if (File.Exists(path + "assinado\\" + fil + "-assinado.xml"))
                    File.Delete(path + "assinado\\" + fil + "-assinado.xml");

                sw = File.CreateText(path + "assinado\\" + fil + "-assinado.xml");
                sw.Write(assinaturaDigital.XMLStringAssinado);
                sw.Close();
                sw.Dispose();

                // The folder text already ends in a backslash, so this path holds a doubled
                // separator, which Windows path handling accepts.
                if (File.Exists(path + "\\gerados\\" + fil + ".xml"))
                    File.Delete(path + "\\gerados\\" + fil + ".xml");

                // The original is moved, so after success it exists only under gerados; the
                // gerados folder must exist.
                File.Move(pathArquivo, path + "\\gerados\\" + fil + ".xml");
            }

            // The signer's message is returned whether or not signing succeeded.
            return assinaturaDigital.mensagemResultado;

        }

        /// <summary>
        /// Validates an XML file against one schema, appends each error to retValidacao.txt and
        /// returns true only when no error was reported.
        /// </summary>
        public bool ValidarXML(string pathXML, string pathSchema)
        {
            // Reset first, because the static field may hold false from an earlier run; only the
            // handler sets it back to false.
            ret = true;
            // Copies this instance's key name into the static field so the static handler logs to
            // this instance's folder.
            ChaveDeRegistro = ChaveRegistro;
            XmlValidatingReader reader = new XmlValidatingReader(new XmlTextReader(new StreamReader(pathXML)));
            System.Xml.Schema.XmlSchemaCollection myschema = new System.Xml.Schema.XmlSchemaCollection();
            // The schema is registered for the NF-e namespace, so only elements in that namespace
            // are checked against it.
            myschema.Add("http://www.portalfiscal.inf.br/nfe", pathSchema);
            reader.Schemas.Add(myschema);
            // With a handler attached, validation errors are reported to it instead of thrown, so
            // reading continues and every error is logged.
            reader.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(reader_ValidationEventHandler);
            try
            {
                // Reading to the end is what drives validation; the loop body is empty.
                while (reader.Read()) { }
            }
            finally
            {
                // The reader and its file are closed even when Read throws, for example on XML
                // that is not well formed, and that exception still reaches the caller.
                reader.Close();
            }
            // True only when the handler never ran during this call.
            return ret;
        }

        static void reader_ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            // Uses the key name copied by ValidarXML, since a static method cannot see the
            // instance's ChaveRegistro.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(ChaveDeRegistro, true);

            // Base folder is PathPrincipal, or the program folder when that is empty, plus the key
            // name and retornos.
            string path = (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\" + ChaveDeRegistro + @"\retornos\retValidacao.txt";

            // Marks the validation as failed; ValidarXML returns this value.
            ret = false;
            // Opened in append mode, so messages from earlier validations stay in the file unless
            // something else clears it.
            StreamWriter file = new StreamWriter(path, true);
            // Each error takes three lines: message without accents, column position and line
            // number.
            file.WriteLine("* " + TirarAcentos(e.Exception.Message));
            file.WriteLine("Posicao: " + e.Exception.LinePosition.ToString());
            file.WriteLine("Linha: " + e.Exception.LineNumber.ToString());
            file.Close();

            // The key is opened and closed once per reported error.
            key.Close();
        }

        /// <summary>
        /// Copies the text character by character, replacing the listed accented letters with plain
        /// ones; all other characters are kept.
        /// </summary>
        public static string TirarAcentos(string texto)
        {
            string NovoTexto = "";
            for (int i = 0; i < texto.Length; i++)
            {
                // Covers fewer letters than retiraAcentos: î, ô, û, Î, Ô, Û and Å are not listed,
                // so "ô" stays as is here.
                if (texto[i].ToString() == "ã") { NovoTexto = NovoTexto + "a"; }
                else if (texto[i].ToString() == "á") { NovoTexto = NovoTexto + "a"; }
                else if (texto[i].ToString() == "à") { NovoTexto = NovoTexto + "a"; }
                else if (texto[i].ToString() == "â") { NovoTexto = NovoTexto + "a"; }
                else if (texto[i].ToString() == "ä") { NovoTexto = NovoTexto + "a"; }
                else if (texto[i].ToString() == "é") { NovoTexto = NovoTexto + "e"; }
                else if (texto[i].ToString() == "è") { NovoTexto = NovoTexto + "e"; }
                else if (texto[i].ToString() == "ê") { NovoTexto = NovoTexto + "e"; }
                else if (texto[i].ToString() == "ë") { NovoTexto = NovoTexto + "e"; }
                else if (texto[i].ToString() == "í") { NovoTexto = NovoTexto + "i"; }
                else if (texto[i].ToString() == "ì") { NovoTexto = NovoTexto + "i"; }
                else if (texto[i].ToString() == "ï") { NovoTexto = NovoTexto + "i"; }
                else if (texto[i].ToString() == "õ") { NovoTexto = NovoTexto + "o"; }
                else if (texto[i].ToString() == "ó") { NovoTexto = NovoTexto + "o"; }
                else if (texto[i].ToString() == "ò") { NovoTexto = NovoTexto + "o"; }
                else if (texto[i].ToString() == "ö") { NovoTexto = NovoTexto + "o"; }
                else if (texto[i].ToString() == "ú") { NovoTexto = NovoTexto + "u"; }
                else if (texto[i].ToString() == "ù") { NovoTexto = NovoTexto + "u"; }
                else if (texto[i].ToString() == "ü") { NovoTexto = NovoTexto + "u"; }
                else if (texto[i].ToString() == "ç") { NovoTexto = NovoTexto + "c"; }
                else if (texto[i].ToString() == "Ã") { NovoTexto = NovoTexto + "A"; }
                else if (texto[i].ToString() == "Á") { NovoTexto = NovoTexto + "A"; }
                else if (texto[i].ToString() == "À") { NovoTexto = NovoTexto + "A"; }
                else if (texto[i].ToString() == "Â") { NovoTexto = NovoTexto + "A"; }
                else if (texto[i].ToString() == "Ä") { NovoTexto = NovoTexto + "A"; }
                else if (texto[i].ToString() == "É") { NovoTexto = NovoTexto + "E"; }
                else if (texto[i].ToString() == "È") { NovoTexto = NovoTexto + "E"; }
                else if (texto[i].ToString() == "Ê") { NovoTexto = NovoTexto + "E"; }
                else if (texto[i].ToString() == "Ë") { NovoTexto = NovoTexto + "E"; }
                else if (texto[i].ToString() == "Í") { NovoTexto = NovoTexto + "I"; }
                else if (texto[i].ToString() == "Ì") { NovoTexto = NovoTexto + "I"; }
                else if (texto[i].ToString() == "Ï") { NovoTexto = NovoTexto + "I"; }
                else if (texto[i].ToString() == "Õ") { NovoTexto = NovoTexto + "O"; }
                else if (texto[i].ToString() == "Ó") { NovoTexto = NovoTexto + "O"; }
                else if (texto[i].ToString() == "Ò") { NovoTexto = NovoTexto + "O"; }
                else if (texto[i].ToString() == "Ö") { NovoTexto = NovoTexto + "O"; }
                else if (texto[i].ToString() == "Ú") { NovoTexto = NovoTexto + "U"; }
                else if (texto[i].ToString() == "Ù") { NovoTexto = NovoTexto + "U"; }
                else if (texto[i].ToString() == "Ü") { NovoTexto = NovoTexto + "U"; }
                else if (texto[i].ToString() == "Ç") { NovoTexto = NovoTexto + "C"; }
                else { NovoTexto = NovoTexto + texto[i].ToString(); }
            }
            // An empty string returns empty; null input throws when Length is read.
            return NovoTexto;
        }
    }
}
