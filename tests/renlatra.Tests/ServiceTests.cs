/*
 * Integration tests of renlatra's certificate, signing, validation, fiscal web service, mail,
 * database, CEP and HTTP commands. Each test runs a whole program session through ConsoleTests.Run
 * against services at fixed local addresses. Cert opens most sessions, so commands sign with the
 * test certificate picked by its serial. Most results use the map format and are read back with Vs
 * and V, which collect "key : value" lines in order. NewDoc gives every fixture copy a fresh
 * access key, so the server accepts it as a new document. The lazy Nfce authorises one NFC-e the
 * first time it is used, and tests that only need an authorised key share it. Many tests chain
 * runs: a receipt, protocol or NSU read from one output goes into the next command line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Linq;
using Xunit;

// The commands that sign, validate, send, query and mail, through the program (ConsoleTests.Run) against
// the local servers setup.sh starts: the SEFAZ/CEP stand-in on 127.0.0.1:8085, SMTP on 127.0.0.1:2525,
// MariaDB, and the test certificate in Mono's store. The chooser needs Xvfb and xdotool.
public class ServiceTests
{
    /// <summary>
    /// Base URL of the local web service endpoints; each command appends its .asmx name.
    /// </summary>
    const string Ws = "http://127.0.0.1:8085/ws/";
    const string Cnpj = "12345678000195";
    /// <summary>
    /// Repository root, found by walking up from the test output folder to the first folder that
    /// has a stubs subfolder.
    /// </summary>
    static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
    /// <summary>
    /// Serial written by the certificate setup. Trim drops surrounding whitespace such as a
    /// trailing newline, which would break the store search and the comparisons.
    /// </summary>
    static readonly string Serial = File.ReadAllText(Path.Combine(Root, "stubs/certificate/out/serial.txt")).Trim();
    /// <summary>
    /// First command of most sessions: it selects the test certificate by serial, so the commands
    /// after it in the same run use that certificate.
    /// </summary>
    static readonly string Cert = "certificate " + Serial + "\n";
    static readonly string Schemas = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schemas");
    // An authorised NFC-e that no test cancels: key, protocol, signed file.
    static readonly Lazy<string[]> Nfce = new Lazy<string[]>(AuthoriseNfce);

    static string FindRoot(string dir)
    {
        // TrimEnd('/') is needed because BaseDirectory ends with a separator.
        // GetDirectoryName("/r/t/bin/") would give "/r/t/bin" again, but after trimming it gives
        // "/r/t".
        return Directory.Exists(Path.Combine(dir, "stubs")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
    }

    static string Run(string input) { return ConsoleTests.Run(input); }

    /// <summary>Every value of a key in the dictionary format ("key : value"), in order.</summary>
    static string[] Vs(string output, string key)
    {
        // The key is inserted into the pattern as is, so it must hold no regex characters. The
        // optional ">> " covers a response's first line, which follows the prompt. For example,
        // ">> cStat : 103" and "cStat    : 103" both yield "103".
        return Regex.Matches(output, "^(?:>> )?" + key + " *: (.*)$", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
    }

    /// <summary>
    /// Returns null when the output has fewer than index+1 values for the key.
    /// </summary>
    static string V(string output, string key, int index = 0) { return Vs(output, key).ElementAtOrDefault(index); }

    static X509Certificate2 StoreCertificate()
    {
        X509Store store = new X509Store("My", StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadOnly);
        // Finds the test certificate in the current user's My store; [0] throws if no certificate
        // has that serial.
        return store.Certificates.Find(X509FindType.FindBySerialNumber, Serial, false)[0];
    }

    /// <summary>A copy of data/<paramref name="file"/> in the work folder under a new access key (new code
    /// and check digit), since the stand-in keeps what it authorised.</summary>
    static string NewDoc(string file, out string key)
    {
        string xml = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", file));
        // The 44 digits after the letters of the first Id attribute.
        string old = Regex.Match(xml, "Id=\"[A-Za-z]+([0-9]{44})\"").Groups[1].Value;
        // An eight-digit code from 10000000 to 99999999, so the key keeps its length.
        string code = (Math.Abs(Guid.NewGuid().GetHashCode()) % 90000000 + 10000000).ToString();
        // The first 35 digits are kept. The new code fills digits 35 to 42, and the check digit is
        // appended below.
        key = old.Substring(0, 35) + code;
        int sum = 0;
        // Weighted sum from digit 42 leftwards, with weights 2, 3, … 9 and then back to 2.
        for (int i = 42, w = 2; i >= 0; i--, w = w == 9 ? 2 : w + 1) sum += (key[i] - '0') * w;
        // Modulus 11 check digit: a remainder of 0 or 1 gives 0, otherwise 11 minus the remainder.
        // For example, a sum of 105 leaves 6 and gives digit 5, while a sum of 100 leaves 1 and
        // gives 0.
        key += sum % 11 < 2 ? 0 : 11 - sum % 11;
        // Replaces the old key everywhere, then the element that holds only the old eight-digit
        // code, then the cDV element holding the old check digit, so the fields agree with the new
        // key.
        xml = xml.Replace(old, key).Replace(">" + old.Substring(35, 8) + "<", ">" + code + "<").Replace("<cDV>" + old[43] + "<", "<cDV>" + key[43] + "<");
        Directory.CreateDirectory(ConsoleTests.Dir);
        // The code goes into the file name, so copies never overwrite each other: nfce.xml becomes
        // nfce-<code>.xml.
        string path = Path.Combine(ConsoleTests.Dir, file.Replace(".xml", "-" + code + ".xml"));
        File.WriteAllText(path, xml);
        return path;
    }

    static string Assina(string file)
    {
        return "assinanfce -xml " + file + " -qrcode http://127.0.0.1:8085/nfce/consulta 1 0123456789ABCDEF0123456789ABCDEF0123 -save " + file + ".signed.xml\n";
    }

    static string[] AuthoriseNfce()
    {
        string file = NewDoc("nfce.xml", out string key);
        // One session signs and transmits. Its nRec receipt is then used in a second session to
        // query the result.
        string sent = Run(Cert + Assina(file) + "transmitenfce -xml " + file + ".signed.xml -url " + Ws + "NFeAutorizacao4.asmx -fmt map\n");
        string result = Run(Cert + "consultanfce -xml " + file + ".signed.xml -amb 2 -url " + Ws + "NFeRetAutorizacao4.asmx -fmt map -recibo " + V(sent, "nRec") + "\n");
        Assert.Equal("1", V(result, "NFeAutorizada"));
        // Returns the access key, the protocol number and the signed file path, read through
        // Nfce.Value[0], [1] and [2].
        return new[] { key, V(result, "nProt"), file + ".signed.xml" };
    }

    [Fact]
    public void CertificateBySerialAndStatus()
    {
        // Status is asked before and after Cert. The first answer is Result 0, and the second, in
        // text format, is 1 and then the serial.
        string output = Run("certificate -status\n" + Cert + "certificate -status -fmt text\n");
        Assert.StartsWith("\n>> Result : 0\n", output);
        // Result index 1 is the second status, taken after the certificate was chosen.
        Assert.Equal(new[] { "1", Serial }, new[] { V(output, "Result", 1), V(output, "SerialNumber") });
        Assert.Contains(">> 1\n" + Serial + "\n", output);
    }

    [Fact]
    public void CertificateChooserPicksTheCertificateTheCommandsSignWith()
    {
        // The chooser is a window: xdotool presses Enter (its OK button) once it shows. It shows on an X display of
        // its own, since the choosers of other test hosts on the tests' display (GalveTix's) have the same title. With
        // -noreset, it does not reset when xdotool's search leaves as its last client, refusing renlatra meanwhile.
        Assert.True(File.Exists("/usr/bin/xdotool"), "xdotool (Debian package) answers the chooser");
        // -displayfd 1 makes Xvfb pick a free display and write its number to standard output,
        // which the next line reads.
        using (Process x = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -noreset -screen 0 1280x1024x24") { UseShellExecute = false, RedirectStandardOutput = true }))
        {
            string display = ":" + x.StandardOutput.ReadLine();
            try
            {
                // Polls up to 100 times, 200 ms apart: the sleep in the loop header also runs
                // after each continue, which gives about 20 s. Once the window exists, it waits
                // 500 ms and presses Return.
                Task.Run(() =>
                {
                    for (int i = 0; i < 100; i++, Thread.Sleep(200))
                    {
                        // xdotool lists the matching window ids one per line; an empty first line
                        // means the window is not shown yet.
                        string window = Sh(display, "search --name \"Certificados Digitais\"").Split('\n')[0];
                        if (window == "") continue;
                        Thread.Sleep(500);
                        Sh(display, "key --window " + window + " Return");
                        return;
                    }
                });
                // "certificate" with no serial opens the chooser. The signing that follows shows
                // which certificate was picked.
                string output = ConsoleTests.RunIn(null, display, "certificate\nassinamdfe -xml " + NewDoc("mdfe.xml", out _) + " -fmt map\n");
                Assert.Equal(Serial, V(output, "SerialNumber"));
                // The signature's X509Certificate must equal the store certificate's raw bytes in
                // base64, so the document was signed with the chosen certificate.
                Assert.Contains("<X509Certificate>" + Convert.ToBase64String(StoreCertificate().RawData) + "</X509Certificate>", V(output, "xml"));
            }
            finally { x.Kill(); }
        }
    }

    static string Sh(string display, string xdotoolArgs)
    {
        // Standard error is redirected so that xdotool's messages do not go to the test's console.
        ProcessStartInfo info = new ProcessStartInfo("xdotool", xdotoolArgs) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        info.EnvironmentVariables["DISPLAY"] = display;
        using (Process p = Process.Start(info))
        {
            // Reading to the end before WaitForExit keeps a full output pipe from blocking
            // xdotool.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output.Trim();
        }
    }

    [Fact]
    public void NFeStatusServicoReadsSefazXmlOfTheWorkingFolder()
    {
        // As README starts it: in 004's output folder, where its build puts Sefaz.xml.
        string output = ConsoleTests.RunIn(AppDomain.CurrentDomain.BaseDirectory.Replace("tests/renlatra.Tests", "004_renlatra"), null, "NFeStatusServico\n");
        Assert.Equal(new[] { "2", "43", "107", "Serviço em Operação" }, new[] { V(output, "tpAmb"), V(output, "cUF"), V(output, "cStat"), V(output, "xMotivo") });
    }

    [Fact]
    public void ConsultaCadastroCnpjAndCpf()
    {
        string url = " -url " + Ws + "CadConsultaCadastro4.asmx\n";
        // Three queries: CNPJ by -cnpj, CNPJ and UF given positionally, and CPF with -uf.
        string output = Run(Cert + "ConsultaCadastro -cnpj " + Cnpj + url + "ConsultaCnpj 11222333000181 SC" + url + "ConsultaCpf 12345678909 -uf RS" + url);
        Assert.Equal(new[] { "111", "111", "264" }, Vs(output, "cStat"));
        // Only two UF and name values are returned: the CPF query, answered with 264, has neither.
        Assert.Equal(new[] { "RS", "SC" }, Vs(output, "UF"));
        Assert.Equal(new[] { "EMPRESA TESTE LTDA", "CLIENTE DESTINO S.A." }, Vs(output, "RazaoSocial"));
    }

    [Fact]
    public void ManifestacaoMapsEachTypeByNameAndCode()
    {
        string common = " -cnpj " + Cnpj + " -chave " + Nfce.Value[0] + " -amb 2 -url " + Ws + "NFeRecepcaoEvento4.asmx -fmt map";
        // Types by name, with and without accents, then by numeric code with -seq 2.
        string output = Run(Cert + string.Concat(new[] { "confirmacao", "Ciência", "desconhecimento", "negação" }.Select(t => "Manifestacao -tipo " + t + common + "\n"))
            + string.Concat(new[] { "210200", "210210", "210220", "210240" }.Select(t => "Manifestar -seq 2 -tipo " + t + common + "\n"))
            + "Manifestar -seq 3 -tipo negacao -just \"Devolvida a Silva & Filhos\"" + common + "\nManifestar -tipo aceite" + common + "\n");
        // Names map to codes: confirmacao 210200, Ciência 210210, desconhecimento 210220, negação
        // and negacao 210240.
        Assert.Equal(new[] { "210200", "210210", "210220", "210240", "210200", "210210", "210220", "210240", "210240" }, Vs(output, "tpEvento"));
        Assert.Equal(Enumerable.Repeat("135", 9), Vs(output, "cStat"));
        Assert.Equal("Ciência da Operação", V(output, "xEvento", 1));
        // The invalid type gives only an error, so the nine successful events above are all the
        // results.
        Assert.EndsWith(">> error : Tipo manifestação inválida.\n\n>> ", output);
    }

    [Fact]
    public void DownloadNFeByKeyAndNsuAndLoteUnzipsTheDocuments()
    {
        string common = "DownloadNFe -cnpj " + Cnpj + " -uf RS -amb 2 -url " + Ws + "NFeDistribuicaoDFe.asmx";
        // The second command becomes DownloadDFe, because the Replace turns "DownloadNFe " into
        // "DownloadDFe ", and asks for a key the server does not know.
        string output = Run(Cert + common + " -chave " + Nfce.Value[0] + "\n" + common.Replace("NFe ", "DFe ") + " -chave 43261212345678000195650010000000091000000000\n");
        XElement lote = XElement.Parse(V(output, "resDocs"));
        string nsu = lote.Element("dfeDoc").Attribute("NSU").Value;
        XElement proc = lote.Element("dfeDoc").Elements().Single();
        Assert.Equal(new[] { "nfeProc", Nfce.Value[1] }, new[] { proc.Name.LocalName, proc.Descendants().First(e => e.Name.LocalName == "nProt").Value });
        // A found document gives 138 with one document; the unknown key gives 137 with none.
        Assert.Equal(new[] { "138", "137" }, Vs(output, "cStat"));
        Assert.Equal(new[] { "1", "0" }, Vs(output, "nDocs"));

        // Queries by the same NSU without leading zeros, then asks DownloadLoteDFe for the lot
        // after NSU-1, which must begin with that document.
        output = Run(Cert + common + " -nsu " + nsu.TrimStart('0') + "\n" + common.Replace("DownloadNFe", "DownloadLoteDFe") + " -nsu " + (long.Parse(nsu) - 1) + "\n");
        XElement[] lotes = Vs(output, "resDocs").Select(XElement.Parse).ToArray();
        Assert.Equal(lote.ToString(), lotes[0].ToString());
        Assert.Equal(nsu, lotes[1].Element("dfeDoc").Attribute("NSU").Value);
        // Each document in the lot carries a 44-character chNFe.
        Assert.All(lotes[1].Elements("dfeDoc"), d => Assert.Equal(Nfce.Value[0].Length, d.Descendants().First(e => e.Name.LocalName == "chNFe").Value.Length));
    }

    [Fact]
    public void DownloadCTeByKeyAndNsuAndLote()
    {
        // No command of the program sends a CT-e: the test signs one and posts it with xhr.
        XmlDocument cte = new XmlDocument();
        // The CT-e copy also gets a fresh key, which is later used to search for it.
        cte.Load(NewDoc("cte.xml", out string key));
        XmlElement inf = (XmlElement)cte.GetElementsByTagName("infCte")[0];
        X509Certificate2 cert = StoreCertificate();
        // SignedXml needs the private key, so the certificate must be installed in the store
        // together with its key.
        SignedXml signed = new SignedXml(cte) { SigningKey = cert.PrivateKey };
        signed.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
        // The reference points at infCte's Id. Enveloped and C14N transforms, with SHA-1 digest
        // and RSA-SHA1 signature, match the NFC-e signatures checked elsewhere in these tests.
        Reference reference = new Reference("#" + inf.GetAttribute("Id")) { DigestMethod = SignedXml.XmlDsigSHA1Url };
        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        reference.AddTransform(new XmlDsigC14NTransform());
        signed.AddReference(reference);
        signed.KeyInfo.AddClause(new KeyInfoX509Data(cert));
        signed.ComputeSignature();
        // The Signature element is appended as the last child of the CT-e root.
        cte.DocumentElement.AppendChild(cte.ImportNode(signed.GetXml(), true));
        // SOAP 1.2 envelope with lot 1 wrapping the signed CT-e.
        string envelope = "<soap12:Envelope xmlns:soap12='http://www.w3.org/2003/05/soap-envelope'><soap12:Body><cteDadosMsg xmlns='http://www.portalfiscal.inf.br/cte/wsdl/CteRecepcao'>"
            + "<enviCTe xmlns='http://www.portalfiscal.inf.br/cte' versao='3.00'><idLote>1</idLote>" + cte.DocumentElement.OuterXml + "</enviCTe></cteDadosMsg></soap12:Body></soap12:Envelope>";
        // Inner double quotes are escaped as \", so the whole envelope stays one -d value.
        string sent = Run("xhr -x POST " + Ws + "CteRecepcao.asmx -d \"" + envelope.Replace("\"", "\\\"") + "\" application/soap+xml -fmt map\n");
        // The server answers 103 to the posted lot.
        Assert.Contains("<cStat>103</cStat>", sent);

        string common = "DownloadCTe -cnpj 11222333000181 -uf RS -amb 2 -url " + Ws + "CTeDistribuicaoDFe.asmx";
        string output = Run(Cert + common + " -chave " + key + "\n");
        string nsu = XElement.Parse(V(output, "resDocs")).Element("dfeDoc").Attribute("NSU").Value;
        // Appending keeps the key query's output, so Vs below sees all three answers.
        output += Run(Cert + common + " -nsu " + nsu + "\n" + common.Replace("DownloadCTe", "DownloadLoteCTe") + " -nsu " + (long.Parse(nsu) - 1) + "\n");
        Assert.Equal(new[] { "138", "138", "138" }, Vs(output, "cStat"));
        // Each returned document, by key, by NSU or by lot, holds this CT-e's key.
        Assert.All(Vs(output, "resDocs"), r => Assert.Equal(key, XElement.Parse(r).Descendants().First(e => e.Name.LocalName == "chCTe").Value));
    }

    [Fact]
    public void NfceSignValidateSendQueryAndCancel()
    {
        // The schema string ends in a newline, so each command that uses it ends there.
        string file = NewDoc("nfce.xml", out string key), schema = " -schema " + Path.Combine(Schemas, "nfce.xsd") + "\n";
        // Validates the signed file and then the unsigned one, which lacks infNFeSupl, and then
        // transmits.
        string output = Run(Cert + Assina(file) + "validanfce -xml " + file + ".signed.xml" + schema + "validanfce -xml " + file + schema
            + "transmitenfce -xml " + file + ".signed.xml -url " + Ws + "NFeAutorizacao4.asmx -fmt map\n");
        XElement nfe = XElement.Load(file + ".signed.xml");
        XNamespace ns = nfe.Name.Namespace, ds = "http://www.w3.org/2000/09/xmldsig#";
        // The QR code supplement is inserted after infNFe and before Signature.
        Assert.Equal(new[] { "infNFe", "infNFeSupl", "Signature" }, nfe.Elements().Select(e => e.Name.LocalName));
        // The QR text starts with the base URL, "?p=", the new key and the fixed fields shown.
        Assert.StartsWith("http://127.0.0.1:8085/nfce/consulta?p=" + key + "|2|2|1|", nfe.Element(ns + "infNFeSupl").Element(ns + "qrCode").Value);
        Assert.Equal("http://www.w3.org/2000/09/xmldsig#rsa-sha1", nfe.Descendants(ds + "SignatureMethod").Single().Attribute("Algorithm").Value);
        Assert.Contains(">> XML válido.\n", output);
        Assert.Contains(">> XML inválido.The element 'NFe' in namespace 'http://www.portalfiscal.inf.br/nfe' has incomplete content. List of possible elements expected: 'infNFeSupl'", output);
        Assert.Equal(new[] { "103", "43" }, new[] { V(output, "cStat"), V(output, "cUf") });

        // The receipt from the transmit run drives the query, which saves the processed document.
        output = Run(Cert + "consultanfce -xml " + file + ".signed.xml -amb 2 -url " + Ws + "NFeRetAutorizacao4.asmx -save " + file + ".proc.xml -fmt map -recibo " + V(output, "nRec") + "\n");
        Assert.Equal(new[] { "104", "100", "1", key }, new[] { V(output, "cStatLote"), V(output, "cStat"), V(output, "NFeAutorizada"), V(output, "chNFe") });
        XElement proc = XElement.Load(file + ".proc.xml");
        Assert.Equal(new[] { "NFe", "protNFe" }, proc.Elements().Select(e => e.Name.LocalName));
        // The NFe inside the processed file must be identical to the signed file.
        Assert.Equal(nfe.ToString(), proc.Element(ns + "NFe").ToString());
        Assert.Equal(V(output, "nProt"), proc.Element(ns + "protNFe").Element(ns + "infProt").Element(ns + "nProt").Value);

        string cancel = "cancelanfce -cnpj " + Cnpj + " -chave " + key + " -prot " + V(output, "nProt") + " -just \"Cancelamento por erro de digitação & duplicidade\" -amb 2 -url " + Ws + "NFeRecepcaoEvento4.asmx\n";
        // The same cancellation is sent twice. The first is registered (135, EventoRegistrado 1);
        // the second is answered with 573 and is not registered.
        output = Run(Cert + cancel + cancel);
        Assert.Equal(new[] { "135", "573" }, Vs(output, "cStat"));
        Assert.Equal(new[] { "1", "0" }, Vs(output, "EventoRegistrado"));
    }

    [Fact]
    public void ConsultaNfceBuildsNfeProcOnlyWhenAuthorised()
    {
        string signed = Nfce.Value[2];
        // Sends the already-authorised shared NFC-e again.
        string sent = Run(Cert + "transmitenfce -xml " + signed + " -url " + Ws + "NFeAutorizacao4.asmx -fmt map\n");
        // Deleting first ensures the file read below was written by this run.
        File.Delete(signed + ".dup.xml");
        string output = Run(Cert + "consultanfce -xml " + signed + " -amb 2 -url " + Ws + "NFeRetAutorizacao4.asmx -save " + signed + ".dup.xml -fmt map -recibo " + V(sent, "nRec") + "\n");
        // The repeat is refused with 204, so NFeAutorizada is 0.
        Assert.Equal(new[] { "204", "0" }, new[] { V(output, "cStat"), V(output, "NFeAutorizada") });
        // Without an authorisation, the saved file is the query response, rooted at ConsultaNFCe,
        // not an nfeProc.
        Assert.Equal("ConsultaNFCe", XElement.Load(signed + ".dup.xml").Name.LocalName);
    }

    [Fact]
    public void InutilizacaoByModel()
    {
        // A random first number from 1000 to 900000999, so runs rarely repeat a range.
        long first = Math.Abs(Guid.NewGuid().GetHashCode()) % 900000000 + 1000;
        string range = " -cnpj " + Cnpj + " -i " + first + " -f " + (first + 2) + " -just \"Numeração pulada\" -amb 2 -url " + Ws + "NFeInutilizacao4.asmx\n";
        // inutnfce and inutilizarnfce use model 65 and inutilizanfe uses 55. The third repeats the
        // first range for model 65 and is answered with 256 and Resultado 0.
        string output = Run(Cert + "inutnfce" + range + "inutilizanfe" + range + "inutilizarnfce" + range.Replace("pulada", "pulada (< 1000)"));
        Assert.Equal(new[] { "102", "102", "256" }, Vs(output, "cStat"));
        Assert.Equal(new[] { "65", "55", "65" }, Vs(output, "mod"));
        Assert.Equal(new[] { "1", "1", "0" }, Vs(output, "Resultado"));
    }

    [Fact]
    public void MdfeSignValidateSendQueryCloseAndCancel()
    {
        // Two copies of the same MDF-e fixture with different keys.
        string a = NewDoc("mdfe.xml", out string keyA), b = NewDoc("mdfe.xml", out string keyB), schema = " -schema " + Path.Combine(Schemas, "mdfe.xsd") + "\n";
        string send = " -uf RS -v 3.00 -url " + Ws + "MDFeRecepcao.asmx -fmt map\n";
        // The first is signed, validated signed and unsigned, and transmitted; the second is
        // signed and transmitted. Both get 103.
        string output = Run(Cert + "assinamdfe -xml " + a + " -save " + a + ".signed.xml\nvalidamdfe -xml " + a + ".signed.xml" + schema + "validamdfe -xml " + a + schema
            + "transmitemdfe -xml " + a + ".signed.xml" + send + "assinamdfe -xml " + b + " -save " + b + ".signed.xml\ntransmitemdfe -xml " + b + ".signed.xml" + send);
        Assert.Contains(">> XML válido.\n", output);
        Assert.Contains(">> XML inválido.The element 'MDFe' in namespace 'http://www.portalfiscal.inf.br/mdfe' has incomplete content.", output);
        Assert.Equal(new[] { "103", "103" }, Vs(output, "cStat"));

        string query = " -amb 2 -v 3.00 -uf RS -fmt map -url " + Ws;
        // V takes the first nRec, the first document's receipt. The first is queried by receipt
        // and the second by key: lot status 104, then 100.
        output = Run(Cert + "consultamdfe -recibo " + V(output, "nRec") + query + "MDFeRetRecepcao.asmx\nconsultamdfe -chmdfe " + keyB + query + "MDFeConsulta.asmx\n");
        Assert.Equal(new[] { "104", "100" }, Vs(output, "cStatLote"));
        Assert.Equal(new[] { keyA, keyB }, Vs(output, "chMDFe"));

        string evento = " -seq 1 -v 3.00 -uf RS -amb 2 -url " + Ws + "MDFeRecepcaoEvento.asmx -fmt map";
        // nProt 0 belongs to the first document and nProt 1 to the second. The first is closed and
        // the second is cancelled.
        output = Run(Cert + "eventomdfe -e encerramento -ufenc SC -munenc 4205407 -chmdfe " + keyA + " -prot " + V(output, "nProt") + evento + "\n"
            + "eventomdfe -e cancelamento -just \"Manifesto emitido em duplicidade\" -chmdfe " + keyB + " -prot " + V(output, "nProt", 1) + evento + "\n"
            + "eventomdfe -e encerramento -ufenc SC -munenc 4205407 -chmdfe " + keyB + " -prot " + V(output, "nProt", 1) + evento.Replace("-seq 1", "-seq 2") + "\n");
        Assert.Equal(new[] { "110112", "110111", "110112" }, Vs(output, "tpEvento"));
        Assert.Equal(new[] { "135", "135", "580" }, Vs(output, "cStat"));
    }

    [Fact]
    public void EmailToTheLocalServer()
    {
        // A unique subject picks this message out of everything in the mail folder.
        string subject = "NFC-e " + Guid.NewGuid().ToString("N");
        string anexo = Path.Combine(ConsoleTests.Dir, "anexo.txt");
        Directory.CreateDirectory(ConsoleTests.Dir);
        File.WriteAllText(anexo, "anexo");
        // "email rem" configures the sender. envia names two recipients with ";" and two copies
        // with "; ", an HTML body, a read receipt, an existing and a missing attachment, and id 7,
        // which is echoed back.
        string output = Run("email rem -email nfe@empresa.com.br -senha x -smtp 127.0.0.1 -porta 2525 -ssl 0\n"
            + "email envia -rem NFE@empresa.com.br -dest \"a@cliente.com;b@cliente.com\" -cc \"c@cliente.com; d@cliente.com\" -assunto \"" + subject
            + "\" -msg \"<p>Segue a <b>nota</b></p>\" -html 1 -confirma 1 -anexos \"" + anexo + ";nada.txt\" -id 7\n"
            + "cep 90010-150 -save " + anexo + "\n");
        Assert.Contains(">> <Email><resultado>1</resultado><descricao>Envio realizado com sucesso.</descricao><destinatario>a@cliente.com;b@cliente.com</destinatario><id>7</id></Email>", output);
        // The "new" subfolder of the Maildir, from SMTP_MAILDIR or the default path.
        string maildir = Path.Combine(Environment.GetEnvironmentVariable("SMTP_MAILDIR") ?? "/tmp/enterprise-mail", "new");
        // Single fails if no message or more than one has this subject.
        string mail = Directory.GetFiles(maildir).Select(File.ReadAllText).Single(m => m.Contains("Subject: " + subject));
        // Recipients are joined with ", ". The read-receipt address appears in the lower case set
        // by "email rem", although envia named it NFE@.
        foreach (string line in new[] { "To: a@cliente.com, b@cliente.com", "Cc: c@cliente.com, d@cliente.com", "Disposition-Notification-To: nfe@empresa.com.br",
                                        "content-type: text/html", "<p>Segue a <b>nota</b></p>", "content-disposition: attachment; filename=anexo.txt" })
            Assert.Contains(line, mail);
        // The sent mail no longer holds the attached file, so a later command saves to it.
        Assert.Contains("Porto Alegre", File.ReadAllText(anexo));
    }

    [Fact]
    public void DbConnectExecAndQuery()
    {
        // The connection goes to MariaDB despite the SQLOLEDB provider name in the string.
        string output = Run("db -connect \"Provider=SQLOLEDB;Server=127.0.0.1;Database=renlatra;User ID=enterprise;Password=enterprise\"\n"
            + "db -exec \"DROP TABLE IF EXISTS renlatra_tests\"\ndb -exec \"CREATE TABLE renlatra_tests (id INT, nome VARCHAR(20))\"\n"
            + "db -exec \"INSERT INTO renlatra_tests VALUES (1, 'José'), (2, 'Ana')\"\ndb -query \"SELECT id, nome FROM renlatra_tests ORDER BY id\"\n"
            + "db -query \"SELECT * FROM renlatra_nada\"\n");
        Assert.Contains(">> <DB><success>1</success></DB>\n", output);
        Assert.Contains(">> <DB><affected>2</affected></DB>\n", output);
        // Query rows come back as XML with one element per column; the accented name keeps its
        // accent.
        Assert.Contains(">> <DB><query><result><row><id>1</id><nome>José</nome></row><row><id>2</id><nome>Ana</nome></row></result></query></DB>\n", output);
        // The error is the database's own message for the missing table.
        Assert.Contains(">> error : Table 'renlatra.renlatra_nada' doesn't exist\n", output);
    }

    [Fact]
    public void CepFromTheConfiguredService()
    {
        string json = Path.Combine(ConsoleTests.Dir, "cep.json");
        // Deleting first ensures the JSON read below was written by this run.
        File.Delete(json);
        string output = Run("cep 90010-150 -save " + json + "\ncep 99999999 -fmt map\n");
        // The saved JSON is a flat object whose values are all strings.
        var cep = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(File.ReadAllText(json));
        Assert.Equal(new[] { "1", "Porto Alegre", "4314902", "de 1 a 999 - lado ímpar" }, new[] { cep["Sucesso"], cep["Municipio"], cep["IBGE"], cep["Complemento"] });
        // An unknown CEP gives Sucesso 0 and the reason in map format.
        Assert.Equal(new[] { "0", "Cep não encontrado." }, new[] { V(output, "Sucesso"), V(output, "Motivo") });
    }

    [Fact]
    public async Task XhrGetAndPostWithHeadersAndBody()
    {
        // Two GETs, one with an Accept header, and one SOAP POST whose headers are given both as
        // Name=value and as "Name: value".
        string output = Run("xhr http://127.0.0.1:8085/ws/01001000/json/ -h \"Accept: application/json\" -fmt map\nxhr http://127.0.0.1:8085/ws/0100/xml/ -fmt map\n"
            + "xhr -x POST " + Ws + "NFeStatusServico4.asmx -h \"SOAPAction=http://www.portalfiscal.inf.br/nfe/wsdl/NFeStatusServico4/nfeStatusServicoNF\" \"X-Teste: 1\" -d \""
            + "<soap12:Envelope xmlns:soap12='http://www.w3.org/2003/05/soap-envelope'><soap12:Body><nfeDadosMsg xmlns='http://www.portalfiscal.inf.br/nfe/wsdl/NFeStatusServico4'>"
            + "<consStatServ xmlns='http://www.portalfiscal.inf.br/nfe' versao='4.00'><tpAmb>2</tpAmb><cUF>35</cUF><xServ>STATUS</xServ></consStatServ></nfeDadosMsg></soap12:Body></soap12:Envelope>"
            + "\" application/soap+xml -fmt map\n");
        Assert.Equal(new[] { "GET", "GET", "POST" }, Vs(output, "Method"));
        // The second GET, with a too-short CEP, is answered 400 and still reported.
        Assert.Equal(new[] { "200", "400", "200" }, Vs(output, "Status"));
        Assert.Contains("\"localidade\": \"São Paulo\",", output);
        Assert.Contains("<cStat>107</cStat><xMotivo>Serviço em Operação</xMotivo><cUF>35</cUF>", output);

        // A header value keeps its own '=' (a padded token): a listener here reads the header that arrives.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        string echo = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        using (HttpListener listener = new HttpListener { Prefixes = { echo } })
        {
            listener.Start();
            // Captures the first request's Authorization header and closes the response, so that
            // xhr's request completes.
            Task<string> auth = listener.GetContextAsync().ContinueWith(t => { string a = t.Result.Request.Headers["Authorization"]; t.Result.Response.Close(); return a; });
            // The header is given in the Name=value form, and its value itself ends in "="
            // characters.
            Run("xhr " + echo + " -h \"Authorization=Basic dXNlcjpwdw==\"\n");
            // Waits at most 5 s, so a request that never arrives fails the test instead of
            // hanging.
            Assert.Same(auth, await Task.WhenAny(auth, Task.Delay(5000)));
            Assert.Equal("Basic dXNlcjpwdw==", await auth);
        }
    }

    [Fact]
    public void MissingRequiredParametersEndInTheCommandsError()
    {
        // Each command lacks one required parameter. Cert comes first, so the errors come from the
        // checks, not from a missing certificate.
        string output = Run(Cert + "ConsultaCnpj " + Cnpj + "\nManifestar -cnpj 1 -chave 1 -amb 2 -url u\nDownloadDFe -cnpj 1 -uf RS -amb 2 -url u\nDownloadLoteCTe -cnpj 1 -uf RS -amb 2 -url u\n"
            + "assinanfce -xml x\ntransmitenfce -xml x\nconsultanfce -xml x -recibo 1 -url u\ncancelanfce -prot 1 -chave 1 -amb 2 -url u\ninutnfe -i 1 -f 1 -just j -amb 2 -url u\n"
            + "validamdfe -xml x\ntransmitemdfe -xml x -uf RS -url u\nconsultamdfe -amb 2 -v 3.00 -uf RS -url u\neventomdfe -e encerramento -ca 1 -prot 1 -seq 1 -v 3.00 -uf RS -amb 2 -url u\n"
            + "email envia -rem a@b.c -assunto s -msg m\n");
        // Collects every error message in order; the pattern is not anchored, so errors after a
        // prompt are caught too.
        string[] errors = Regex.Matches(output, "error : (.*)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        // Fourteen messages, one per command in the order sent. Some name the parameter by a
        // longer form than the command line uses.
        Assert.Equal(new[] { "missing -url param.", "missing -tipo param.", "Obrigatório informar parâmetros -chNFe ou -NSU.", "missing -nsu param.",
            "missing -qrcode param (base url, id token, token).", "missing -url param.", "missing -ambiente param.", "missing -justificativa param.", "missing -cnpj param.",
            "missing -schema param.", "missing -versao param.", "Recibo ou chave de acesso não informados", "Evento encerramento precisa informar UF e município encerramento",
            "missing -destinatario param." }, errors);
    }
}
