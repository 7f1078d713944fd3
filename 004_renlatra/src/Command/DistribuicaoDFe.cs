/*
 * Base class of the document distribution commands. Prepare reads the shared parameters, GeraXml
 * builds the distDFeInt request around a fragment from the subclass's XmlTipoConsulta,
 * EnviaWebService sends it, and Execute turns the reply into named values. Subclasses call
 * base.Prepare first and then read their own options, so the shared options are taken from args
 * before theirs. Each compressed document in the reply is unpacked and gathered into one lote XML,
 * which is returned under resDocs.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using renlatra.IO;
using renlatra.NFeDistribuicaoDFe;
using renlatra.Xml;
using Sefaz.Extensions;

namespace renlatra.Command
{
  internal abstract class DistribuicaoDFe : WebServiceCommand
  {
    /// <summary>
    /// Filled by Prepare. Cnpj, Uf, Ambiente and Url are required there, so GeraXml can read
    /// Values[0] on them without checks.
    /// </summary>
    protected CommandParam Cnpj;
    protected CommandParam Uf;
    protected CommandParam Ambiente;
    protected CommandParam Url;
    protected CommandParam Versao;

    protected abstract string XmlTipoConsulta();

    public DistribuicaoDFe() : base("DistribuicaoDFe")
    {
    }

    public override ResponseFormat DefaultResponseFormat()
    {
      return new DictionaryResponseFormat();
    }

    protected override void Prepare(CommandLineArgs args)
    {
      base.Prepare(args);

      Cnpj = new CommandParam(args, "cnpj", 1, 1, true);
      Uf = new CommandParam(args, "uf", 1, 1, true);
      // Ambiente accepts -ambiente or -amb, and Versao accepts -versao, -ver or -v, with the first
      // alias found winning.
      Ambiente = new CommandParam(args, new string[] { "ambiente", "amb" }, 1, 1, true);
      Url = new CommandParam(args, "url", 1, 1, true);
      Versao = new CommandParam(args, new string[] { "versao", "ver", "v" }, 1, 1);

      if (Certificate.GlobalCertificate.Empty)
        Certificate.GlobalCertificate.FindManually();
    }

    protected virtual XmlNodeWrapper EnviaWebService(string req)
    {
      var ws = new renlatra.NFeDistribuicaoDFe.NFeDistribuicaoDFe();
      ws.Url = this.Url.Values[0];

      if (!Certificate.GlobalCertificate.Empty)
        ws.ClientCertificates.Add(Certificate.GlobalCertificate.X509);

      var doc = new XmlDocument();
      doc.PreserveWhitespace = false;
      doc.LoadXml(req);

      return new XmlNodeWrapper(ws.nfeDistDFeInteresse(doc.DocumentElement));
    }

    protected override CommandResponseOutput Execute(CommandLineArgs args)
    {
      var req = EnviaWebService(GeraXml());

      // Every header node is optional, and each is copied only when present.
      var nodeAmb = req.SelectSingleNode("tpAmb");
      var nodeCStat = req.SelectSingleNode("cStat");
      var nodeXMotivo = req.SelectSingleNode("xMotivo");
      var nodeDhResp = req.SelectSingleNode("dhResp");
      var nodeUltNSU = req.SelectSingleNode("ultNSU");
      var nodeMaxNSU = req.SelectSingleNode("maxNSU");

      var nodeLoteDistDFeInt = new XmlNodeWrapper(req.SelectSingleNode("loteDistDFeInt"));
      List<XmlNode> documents = null;
      if (!nodeLoteDistDFeInt.Empty)
        documents = nodeLoteDistDFeInt.SelectNodes("docZip");

      var output = new CommandResponseOutput(this);
      if (nodeCStat != null)
      {
        // A cStat of 138 sets DocumentoLocalizado to 1, and 137 sets DocumentoNaoLocalizado to 1;
        // any other code, or a missing cStat, leaves both at 0.
        output.Values["DocumentoLocalizado"] = nodeCStat.InnerText == "138" ? "1" : "0";
        output.Values["DocumentoNaoLocalizado"] = nodeCStat.InnerText == "137" ? "1" : "0";
      }
      else
      {
        output.Values["DocumentoLocalizado"] = "0";
        output.Values["DocumentoNaoLocalizado"] = "0";
      }
      if (nodeAmb != null)
        output.Values["tpAmb"] = nodeAmb.InnerText;
      if (nodeCStat != null)
        output.Values["cStat"] = nodeCStat.InnerText;
      if (nodeXMotivo != null)
        output.Values["xMotivo"] = nodeXMotivo.InnerText;
      DateTime dtHrServer;
      // dhResp is reformatted as day/month/year with time, and it is left out if TryParse rejects
      // it.
      if (nodeDhResp != null && DateTime.TryParse(nodeDhResp.InnerText, out dtHrServer))
        output.Values["dhResp"] = dtHrServer.ToString("dd/MM/yyyy HH:mm:ss");
      if (nodeUltNSU != null)
        output.Values["ultNSU"] = nodeUltNSU.InnerText;
      if (nodeMaxNSU != null)
        output.Values["maxNSU"] = nodeMaxNSU.InnerText;
      // nDocs counts the docZip nodes found, and it is 0 when the reply has no loteDistDFeInt.
      if (documents != null)
        output.Values["nDocs"] = documents.Count.ToString();
      else
        output.Values["nDocs"] = "0";

      if (documents != null)
      {
        var lote = new XmlDocument();
        var loteNode = lote.CreateElement("lote");
        foreach (var doc in documents)
        {
          var loteDoc = lote.CreateElement("dfeDoc");
          // After Base64 decoding and GZip decompression, the string holds the document's XML,
          // which is parsed below.
          var base64 = EncodeExtensions.DecompressGZipToString(EncodeExtensions.DecodeBase64(doc.InnerText));
          var NSU = doc.Attributes["NSU"].Value;

          var newdoc = new XmlDocument();
          newdoc.LoadXml(base64);
          loteDoc.SetAttribute("NSU", NSU);
          // ImportNode copies the parsed root into the lote document, because a node from another
          // XmlDocument cannot be appended directly. The NSU attribute of docZip is kept on the
          // wrapping dfeDoc.
          var importNode = lote.ImportNode(newdoc.DocumentElement, true);
          loteDoc.AppendChild(importNode);

          loteNode.AppendChild(loteDoc);
        }
        lote.AppendChild(loteNode);

        // The result has the shape <lote><dfeDoc NSU="...">document root</dfeDoc>...</lote>.
        output.Values["resDocs"] = lote.OuterXml;
      }

      return output;
    }

    protected virtual string GeraXml()
    {
      // The default version is 1.01 unless -versao, -ver or -v is given. tpAmb, the UF code from
      // IBGE.CodigoUF, the CNPJ and the subclass fragment follow in that order.
      var versao = "1.01";
      if (Versao.Exists)
        versao = Versao.Values[0];

      string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
        + "<distDFeInt xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + versao + "\">"
        + "<tpAmb>" + Ambiente.Values[0] + "</tpAmb>"
        + "<cUFAutor>" + IBGE.CodigoUF(Uf.Values[0]) + "</cUFAutor>"
        + "<CNPJ>" + Cnpj.Values[0] + "</CNPJ>" + XmlTipoConsulta()
        + "</distDFeInt>";
      return xml;
    }
  }
}
