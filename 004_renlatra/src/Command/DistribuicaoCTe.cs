/*
 * Sends the distribution request to the CT-e service instead of the NF-e one. Prepare and Execute
 * of DistribuicaoDFe run unchanged, but the request goes through a CT-e proxy and carries the CT-e
 * namespace with a default version of 1.00. Subclasses still supply the query fragment through
 * XmlTipoConsulta.
 */
using renlatra.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace renlatra.Command
{
  internal abstract class DistribuicaoCTe : DistribuicaoDFe
  {
    protected override XmlNodeWrapper EnviaWebService(string req)
    {
      var ws = new renlatra.CTeDistribuicaoDFe.CTeDistribuicaoDFe();
      ws.Url = Url.Values[0];

      // The certificate is attached only when one is loaded; Prepare in the base class has already
      // tried to find one.
      if (!Certificate.GlobalCertificate.Empty)
        ws.ClientCertificates.Add(Certificate.GlobalCertificate.X509);

      var doc = new XmlDocument();
      doc.PreserveWhitespace = false;
      doc.LoadXml(req);

      return new XmlNodeWrapper(ws.cteDistDFeInteresse(doc.DocumentElement));
    }

    protected override string GeraXml()
    {
      // The default here is 1.00, against 1.01 for NF-e; a -versao, -ver or -v value replaces it.
      var versao = "1.00";
      if (Versao.Exists)
        versao = Versao.Values[0];

      string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
        + "<distDFeInt xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\"" + versao + "\">"
        + "<tpAmb>" + Ambiente.Values[0] + "</tpAmb>"
        + "<cUFAutor>" + IBGE.CodigoUF(Uf.Values[0]) + "</cUFAutor>"
        + "<CNPJ>" + Cnpj.Values[0] + "</CNPJ>" + XmlTipoConsulta()
        + "</distDFeInt>";
      return xml;
    }
  }
}
