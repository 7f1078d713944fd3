/*
 * Reads a CT-e protocol node into read-only properties. The outer node supplies the versao
 * attribute, and its infProt child supplies the other fields; CTeAutorizada is derived from cStat.
 * The same node is also passed to the WebServiceResponse base constructor.
 */
using System;
using System.Runtime.InteropServices;
using Sefaz.Xml;

namespace Sefaz.WebServices
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Sefaz.AutorizacaoCTe")]
    [ComVisible(true)]
    public class AutorizacaoCTe : WebServiceResponse
    {
        public Ambiente tpAmb { get; private set; }
        public string verAplic { get; private set; }
        public string chCTe { get; private set; }
        public string dhRecbto { get; private set; }
        public string nProt { get; private set; }
        public string digVal { get; private set; }
        public string cStat { get; private set; }
        public string xMotivo { get; private set; }
        public string versao { get; private set; }

        /// <summary>
        /// True only when cStat is exactly the text "100". When infProt is absent, cStat stays
        /// null, so this is false.
        /// </summary>
        public bool CTeAutorizada { get { return cStat == "100"; } }

        public AutorizacaoCTe(System.Xml.XmlNode protCTe) : base(protCTe)
        {
            XmlFile protocoloCTe = new XmlFile(protCTe);
            XmlFile infProtCTe = new XmlFile(protocoloCTe.getTag("#infProt"));

            // Without an infProt child, every property keeps its default (null strings,
            // default(Ambiente)) and no exception is raised.
            if (!infProtCTe.endOfFile())
            {

                versao = protocoloCTe.getTagText("@versao");
                // If the tpAmb text is not an integer, Int32.Parse throws and the constructor
                // fails.
                tpAmb = (Ambiente)Int32.Parse(infProtCTe.getTagText("#tpAmb"));
                verAplic = infProtCTe.getTagText("#verAplic");
                chCTe = infProtCTe.getTagText("#chCTe");
                dhRecbto = infProtCTe.getTagDate("#dhRecbto");
                nProt = infProtCTe.getTagText("#nProt");
                digVal = infProtCTe.getTagText("#digVal");
                cStat = infProtCTe.getTagText("#cStat");
                xMotivo = infProtCTe.getTagText("#xMotivo");
            }
        }
    }
}
