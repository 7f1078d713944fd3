/*
 * Parses a service status response string into read-only fields. The base constructor receives the
 * same response first. The fields are then read one by one from the retConsStatServ element, with
 * dhRecbto and dhRetorno going through the date reader.
 */
using Sefaz.Xml;

namespace Sefaz.WebServices
{
    /// <summary>
    /// Resposta da consulta de status do serviço (retConsStatServ); absent tags give null.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("Sefaz.StatusServico")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class StatusServico : WebServiceResponse
    {
        public readonly string tpAmb;
        public readonly string verAplic;
        public readonly string cStat;
        public readonly string xMotivo;
        public readonly string cUF;
        public readonly string dhRecbto;
        public readonly string tMed;
        public readonly string dhRetorno;
        public readonly string xObs;

        public StatusServico(string resposta) : base(resposta)
        {
            XmlFile xml = new XmlFile(resposta);
            // Narrowing to retConsStatServ makes every following tag lookup relative to that
            // element, so tags with the same name elsewhere in the response are not read.
            XmlFile xmlRetorno = new XmlFile(xml.getTag("/#retConsStatServ"));

            tpAmb = xmlRetorno.getTagText("#tpAmb");
            verAplic = xmlRetorno.getTagText("#verAplic");
            cStat = xmlRetorno.getTagText("#cStat");
            xMotivo = xmlRetorno.getTagText("#xMotivo");
            cUF = xmlRetorno.getTagText("#cUF");
            dhRecbto = xmlRetorno.getTagDate("#dhRecbto");
            tMed = xmlRetorno.getTagText("#tMed");
            dhRetorno = xmlRetorno.getTagDate("#dhRetorno");
            xObs = xmlRetorno.getTagText("#xObs");
        }
    }
}
