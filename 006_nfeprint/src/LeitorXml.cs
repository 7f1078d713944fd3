using System;
using System.Globalization;
using System.Xml;
using GalveTix.General;

namespace nfeprint
{
    /// <summary>
    /// XmlFile with the names the print classes use: a missing tag reads as "" or 0, and a locked
    /// cursor stays on its item until the item's description is used up.
    /// </summary>
    public class LeitorXml : XmlFile
    {
        private bool locked;

        public LeitorXml(String arquivo) : base()
        {
            loadFromFile(arquivo);
        }

        public LeitorXml(XmlNode node) : base(node) { }

        public LeitorXml(XmlNodeList nodeList) : base(nodeList) { }

        public XmlNode BuscaTag(String path)
        {
            return getTag(path);
        }

        public XmlNodeList BuscaTodasTags(String path)
        {
            return getAllTags(path);
        }

        public String BuscaTexto(String path)
        {
            return getTagText(path) ?? String.Empty;
        }

        /// <summary>
        /// The XML writes numbers with a '.' decimal point.
        /// </summary>
        public double BuscaNumero(String path)
        {
            double valor;
            double.TryParse(BuscaTexto(path), NumberStyles.Float, CultureInfo.InvariantCulture, out valor);
            return valor;
        }

        public String BuscaData(String path)
        {
            return DocumentoEletronico.ReadDateUTC(BuscaTexto(path));
        }

        public bool ExisteTag(String path)
        {
            return tagExists(path);
        }

        public bool FimDoArquivo()
        {
            return endOfFile();
        }

        public void Lock()
        {
            locked = true;
        }

        public void Unlock()
        {
            locked = false;
        }

        public bool IsLocked()
        {
            return locked;
        }

        public void AvancaNode()
        {
            if (!locked)
            {
                nextNode();
            }
        }
    }
}
