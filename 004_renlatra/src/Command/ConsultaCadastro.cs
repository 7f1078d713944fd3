/*
 * Runs a taxpayer registry lookup against a SOAP web service and returns the answer as named
 * values. Prepare reads the document number in the form the command was called with, then the UF
 * and a required URL, and makes sure a global certificate is loaded. Execute builds the request
 * through GeraXml, sends it in EnviaConsulta with that certificate and copies fields of the
 * infCons reply into the output. Prepare must run before Execute, because the request uses the
 * properties that Prepare sets.
 */
using System;
using renlatra.IO;
using System.Security.Cryptography.X509Certificates;
using renlatra.Xml;
using System.Xml;
using renlatra.DB;
using renlatra.CadConsultaCadastroRS4;

namespace renlatra.Command
{
  internal class ConsultaCadastro : WebServiceCommand
  {
    /// <summary>
    /// GeraXml puts only one of Cnpj, Cpf and IE into the request, taking the first non-empty one
    /// in the order IE, Cnpj, Cpf.
    /// </summary>
    public string Cnpj { get; private set; } = String.Empty;
    public string Cpf { get; private set; } = String.Empty;
    public string IE { get; private set; } = String.Empty;
    /// <summary>
    /// Defaults used when no UF is given; Versao is written as the versao attribute of ConsCad.
    /// </summary>
    public string Uf { get; private set; } = "RS";
    public string Versao { get; private set; } = "2.00";
    public string Url { get; private set; } = String.Empty;

    public ConsultaCadastro() : base("ConsultaCadastro")
    {
    }

    public override ResponseFormat DefaultResponseFormat()
    {
      return new DictionaryResponseFormat();
    }

    protected override void Prepare(CommandLineArgs args)
    {
      base.Prepare(args);

      // The command name in args[0], compared without case, selects how the number is read: as a
      // -cnpj or -cpf option, or as the next positional value for the ConsultaCnpj and ConsultaCpf
      // forms.
      if (args[0].ToLower() == "consultacadastro")
      {
        // Both options are read before choosing, and the CNPJ wins when both are given.
        var cnpjParam = new CommandParam(args, "cnpj", 1);
        var cpfParam = new CommandParam(args, "cpf", 1);
        if (cnpjParam.Exists && cnpjParam.Values.Length != 0)
          Cnpj = cnpjParam.Values[0];
        else if (cpfParam.Exists && cpfParam.Values.Length != 0)
          Cpf = cpfParam.Values[0];
      }
      else if (args[0].ToLower() == "consultacnpj")
      {
        var param = new CommandParam(args, 1);
        if (param.Values.Length != 0)
          Cnpj = param.Values[0];
      }
      else if (args[0].ToLower() == "consultacpf")
      {
        var param = new CommandParam(args, 1);
        if (param.Values.Length != 0)
          Cpf = param.Values[0];
      }

      // The UF comes from -uf or, failing that, from the next positional value; if neither yields
      // a value, the RS default stays.
      var ufParam = new CommandParam(args, "uf", 1);
      if (!ufParam.Exists)
        ufParam = new CommandParam(args);
      if (ufParam.Exists && ufParam.Values.Length != 0)
        Uf = ufParam.Values[0];

      // The URL has no default, so a missing or empty -url stops Prepare before any request is
      // built.
      var paramUrl = new CommandParam(args, "url", 1);

      if (paramUrl.Exists && paramUrl.Values.Length != 0)
        Url = paramUrl.Values[0];
      else
        throw new Exception("missing -url param.");

      // A certificate is looked up only when none is loaded yet, because EnviaConsulta adds it to
      // the request without checking.
      if (Certificate.GlobalCertificate.Empty)
        Certificate.GlobalCertificate.FindManually();
    }

    protected override CommandResponseOutput Execute(CommandLineArgs args)
    {
      var req = new XmlNodeWrapper(EnviaConsulta());

      var output = new CommandResponseOutput(this);
      // The whole reply is kept under raw-xml, next to the parsed values.
      output.FormatValues["raw-xml"] = req.Root.OuterXml;

      // Paths are relative to the reply root; cStat and xMotivo are read from infCons before any
      // registry data.
      var cStat = req.SelectSingleNode("infCons/cStat");
      var xMotivo = req.SelectSingleNode("infCons/xMotivo");
      output.Values["cStat"] = cStat.InnerText;
      output.Values["xMotivo"] = xMotivo.InnerText;

      var infCad = new XmlNodeWrapper(req.SelectSingleNode("infCons/infCad"));
      // infCad is optional, and when it is absent only the status fields and the raw XML are
      // returned. Inside it, each field is copied only when its node exists.
      if (!infCad.Empty)
      {
        var CNPJ = infCad.SelectSingleNode("CNPJ");
        var IE = infCad.SelectSingleNode("IE");
        var UF = infCad.SelectSingleNode("UF");
        var cSit = infCad.SelectSingleNode("cSit");
        var xNome = infCad.SelectSingleNode("xNome");
        var xFant = infCad.SelectSingleNode("xFant");
        var CNAE = infCad.SelectSingleNode("CNAE");
        var dIniAtiv = infCad.SelectSingleNode("dIniAtiv");
        var dUltSit = infCad.SelectSingleNode("dUltSit");
        var dBaixa = infCad.SelectSingleNode("dBaixa");
        var entLogradouro = infCad.SelectSingleNode("ender/xLgr");
        var entNumero = infCad.SelectSingleNode("ender/nro");
        var entComplemento = infCad.SelectSingleNode("ender/xCpl");
        var entBairro = infCad.SelectSingleNode("ender/xBairro");
        var entCodigoMunicipio = infCad.SelectSingleNode("ender/cMun");
        var entNomeMunicipio = infCad.SelectSingleNode("ender/xMun");
        var entCEP = infCad.SelectSingleNode("ender/CEP");
        var credenciadoNFe = infCad.SelectSingleNode("indCredNFe");
        var credenciadoCTe = infCad.SelectSingleNode("indCredCTe");
        var regime = infCad.SelectSingleNode("xRegApur");
        var IEUnica = infCad.SelectSingleNode("IEUnica");
        var IEAtual = infCad.SelectSingleNode("IEAtual");

        if (CNPJ != null)
          output.Values["Cnpj"] = CNPJ.InnerText;
        if (IE != null)
          output.Values["IE"] = IE.InnerText;
        if (xNome != null)
          output.Values["RazaoSocial"] = xNome.InnerText;
        if (xFant != null)
          output.Values["Fantasia"] = xFant.InnerText;
        if (entLogradouro != null)
          output.Values["Logradouro"] = entLogradouro.InnerText;
        if (entNumero != null)
          output.Values["Numero"] = entNumero.InnerText;
        if (entComplemento != null)
          output.Values["Complemento"] = entComplemento.InnerText;
        if (entBairro != null)
          output.Values["Bairro"] = entBairro.InnerText;
        if (entCEP != null)
          output.Values["Cep"] = entCEP.InnerText;
        if (entCodigoMunicipio != null)
          output.Values["cMunicipio"] = entCodigoMunicipio.InnerText;
        if (entNomeMunicipio != null)
          output.Values["xMunicipio"] = entNomeMunicipio.InnerText;
        if (UF != null)
          output.Values["UF"] = UF.InnerText;
        if (regime != null)
          output.Values["Regime"] = regime.InnerText;
        if (cSit != null)
          output.Values["Situacao"] = cSit.InnerText;
        // dBaixa is reformatted as day/month/year with time. A value that TryParse rejects is left
        // out, and a string carrying an offset is converted to local time by TryParse.
        DateTime dtBaixa;
        if (dBaixa != null && DateTime.TryParse(dBaixa.InnerText, out dtBaixa))
          output.Values["DataBaixa"] = dtBaixa.ToString("dd/MM/yyyy HH:mm:ss");
      }

      return output;
    }

    public override bool Help(IO.BufferedOutput output)
    {
      output.WriteLine("Consulta cadastro do contribuinte.");
      output.WriteLine("Necessário informar parâmetro CNPJ ou CPF.");
      output.WriteLine();
      output.WriteLine("eg. ConsultaCadastro -cnpj xxxxxxxxxxxxxx");
      output.WriteLine("    ConsultaCnpj xxxxxxxxxxxxxx");
      output.WriteLine("    ConsultaCadastro -cpf xxxxxxxxxxx");
      output.WriteLine("    ConsultaCpf xxxxxxxxxxx");
      return true;
    }

    private string GeraXml()
    {
      // Example: Uf RS and Cnpj 123 give
      // <infCons><xServ>CONS-CAD</xServ><UF>RS</UF><CNPJ>123</CNPJ></infCons>. With no number set,
      // only xServ and UF are sent.
      string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>"
        + "<ConsCad xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + Versao + "\">"
        + "<infCons><xServ>CONS-CAD</xServ><UF>" + Uf + "</UF>";
      if (IE != String.Empty)
        xml += "<IE>" + IE + "</IE>";
      else if (Cnpj != String.Empty)
        xml += "<CNPJ>" + Cnpj + "</CNPJ>";
      else if (Cpf != String.Empty)
        xml += "<CPF>" + Cpf + "</CPF>";
      xml += "</infCons></ConsCad>";
      return xml;
    }

    private XmlNode EnviaConsulta()
    {
      // A new service proxy is made for each call, pointed at the -url value and carrying the
      // global certificate as its client certificate.
      var ws = new renlatra.CadConsultaCadastroRS4.CadConsultaCadastro4();
      ws.Url = Url;

      ws.ClientCertificates.Add(Certificate.GlobalCertificate.X509);

      // The request string is parsed into a document because the proxy takes an element;
      // PreserveWhitespace false drops whitespace-only text nodes.
      var doc = new System.Xml.XmlDocument();
      doc.PreserveWhitespace = false;
      doc.LoadXml(GeraXml());

      return ws.consultaCadastro(doc.DocumentElement);
    }
  }
}
