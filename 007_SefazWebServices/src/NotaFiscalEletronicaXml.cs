/*
 * Holds one retNFe entry of an NF-e download reply. The note arrives either as separate NFeZip and
 * protNFeZip parts inside procNFeGrupoZip, or as a ready nfeProc inside procNFe. The constructor
 * turns parts that are not already XML from base64 and gzip into text. The Xml property joins the
 * parts under a new nfeProc root, or else re-serializes the ready nfeProc.
 */
using System;
using System.Runtime.InteropServices;
using Sefaz.Extensions;
using Sefaz.Xml;

namespace Sefaz.WebServices
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Sefaz.NotaFiscalEletronicaXml")]
    [ComVisible(true)]
    public class NotaFiscalEletronicaXml
    {
        public string ChaveAcessoNFe { get; private set; }
        public string cStat { get; private set; }
        public string xMotivo { get; private set; }
        public string tagInfNFe { get; private set; }
        public string tagProtNFe { get; private set; }
        public string tagNfeProc { get; private set; }
        /// <summary>
        /// True only for cStat "140".
        /// </summary>
        public bool DownloadDisponibilizado { get { return cStat == "140"; } }

        public NotaFiscalEletronicaXml(System.Xml.XmlNode retNFe)
        {
            Sefaz.Xml.XmlFile responseFile = new Sefaz.Xml.XmlFile(retNFe);
            ChaveAcessoNFe = responseFile.getTagText("#chNFe");
            cStat = responseFile.getTagText("#cStat");
            xMotivo = responseFile.getTagText("#xMotivo");
            tagInfNFe = responseFile.getTagText("#procNFeGrupoZip/#NFeZip");
            if (tagInfNFe != string.Empty && tagInfNFe != null && !tagInfNFe.IsXml())
            {
                // Text that is already XML is kept as is. Anything else is base64-decoded and then
                // gunzipped into a string.
                tagInfNFe = tagInfNFe.DecodeBase64().DecompressGZipToString();
            }
            tagProtNFe = responseFile.getTagText("#procNFeGrupoZip/#protNFeZip");
            if (tagProtNFe != string.Empty && tagProtNFe != null && !tagProtNFe.IsXml())
            {
                tagProtNFe = tagProtNFe.DecodeBase64().DecompressGZipToString();
            }

            // tagNfeProc stays null when the reply has no procNFe/nfeProc.
            System.Xml.XmlNode tagNfeProcNode = responseFile.getTag("#procNFe/#nfeProc");
            if (tagNfeProcNode != null)
            {
                tagNfeProc = tagNfeProcNode.OuterXml;
            }
        }


        public string Xml
        {
            get
            {
                // The separate parts take precedence over a ready nfeProc. Once either part is
                // non-empty, both must pass IsXml, or an exception is thrown.
                if ((tagInfNFe != string.Empty && tagInfNFe != null) || (tagProtNFe != string.Empty && tagProtNFe != null))
                {
                    if (!tagInfNFe.IsXml() || !tagProtNFe.IsXml())
                    {
                        throw new Exception("Tag infNFe ou tag protNFe não é um elemento xml válido.");
                    }

                    Sefaz.Xml.XmlFile xmlInfNFe = new Sefaz.Xml.XmlFile(tagInfNFe);
                    // The versao attribute of NFe/infNFe is copied onto the new nfeProc root.
                    string versao = xmlInfNFe.getTagText("/#NFe/#infNFe/@versao");

                    System.Xml.XmlDocument xmlResult = new System.Xml.XmlDocument();
                    xmlResult.XmlResolver = null;
                    xmlResult.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><nfeProc versao=\"" + versao + "\"></nfeProc>");

                    System.Xml.XmlDocument xmlTagInfNFe = new System.Xml.XmlDocument();
                    xmlTagInfNFe.XmlResolver = null;
                    xmlTagInfNFe.LoadXml(tagInfNFe);
                    // FirstChild is the XML declaration, so its NextSibling is the nfeProc
                    // element. ImportNode with deep true copies the NFe into this document, and
                    // the protocol is appended after it.
                    xmlResult.FirstChild.NextSibling.AppendChild(xmlResult.ImportNode(xmlTagInfNFe.DocumentElement, true));

                    System.Xml.XmlDocument xmlTagProtNFe = new System.Xml.XmlDocument();
                    xmlTagProtNFe.XmlResolver = null;
                    xmlTagProtNFe.LoadXml(tagProtNFe);
                    xmlResult.FirstChild.NextSibling.AppendChild(xmlResult.ImportNode(xmlTagProtNFe.DocumentElement, true));

                    xmlResult.PreserveWhitespace = true;
                    // The result includes the XML declaration.
                    return xmlResult.OuterXml;
                }
                else if(tagNfeProc != string.Empty && tagNfeProc != null)
                {
                    if (!tagNfeProc.IsXml())
                    {
                        throw new Exception("Tag nfeProc não é um elemento xml válido.");
                    }

                    System.Xml.XmlDocument xmlTagNfeProc = new System.Xml.XmlDocument();
                    xmlTagNfeProc.XmlResolver = null;
                    xmlTagNfeProc.LoadXml(tagNfeProc);
                    // The stored nfeProc is parsed and serialized again, so the XML returned is
                    // well-formed.
                    return xmlTagNfeProc.OuterXml;
                }

                // Without any parts and without nfeProc, the result is an empty string instead of
                // an exception.
                return string.Empty;
            }
        }
    }
}
