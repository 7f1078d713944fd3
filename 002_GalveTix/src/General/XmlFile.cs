using System;
using System.Linq;
using System.Xml;
using System.Security.Cryptography.Xml;

namespace GalveTix.General
{
    /// <summary>
    /// Classe para manipulação de arquivos Xml
    /// </summary>
    public class XmlFile
    {
        /// <summary>
        /// Objeto contendo o documento Xml
        /// </summary>
        private XmlDocument _XmlDoc;
        /// <summary>
        /// Current node that queries are evaluated against; null means the cursor is past either
        /// end of the list.
        /// </summary>
        private XmlNode _XmlNode;
        private XmlNodeList _XmlNodeList;
        private XmlNamespaceManager _NamespaceManager;
        /// <summary>
        /// Position of _XmlNode within _XmlNodeList, used only when built from a node list.
        /// </summary>
        private int _XmlNodeIndex;

        /// <summary>
        /// Construtor vazio da classe
        /// </summary>
        public XmlFile()
        {
            _XmlDoc = new XmlDocument();
            // External entities and DTDs are not resolved when loading.
            _XmlDoc.XmlResolver = null;
            _XmlNode = _XmlDoc.DocumentElement;

            Initialize();
        }

        /// <summary>
        /// Construtor que recebe uma string com o documento Xml
        /// </summary>
        /// <param name="XmlString">String contendo o documento Xml</param>
        public XmlFile(string XmlString)
        {
            _XmlDoc = new XmlDocument();
            _XmlDoc.XmlResolver = null;
            _XmlDoc.LoadXml(XmlString);

            _XmlNode = _XmlDoc.DocumentElement;

            Initialize();
        }

        /// <summary>
        /// Construtor que recebe um objeto XmlDocument
        /// </summary>
        public XmlFile(XmlDocument XmlDoc)
        {
            _XmlDoc = XmlDoc;

            if (XmlDoc != null)
            {
                _XmlNode = _XmlDoc.DocumentElement;
            }

            Initialize();
        }

        /// <summary>
        /// Wraps a single node; queries are relative to it but use the namespace of its owner
        /// document's root.
        /// </summary>
        public XmlFile(XmlNode Node)
        {
            _XmlNode = Node;

            if (Node != null)
            {
                _XmlDoc = Node.OwnerDocument;
            }

            Initialize();
        }

        /// <summary>
        /// Starts the cursor at the first item; an empty list leaves _XmlNode null, so endOfFile is
        /// true immediately.
        /// </summary>
        public XmlFile(XmlNodeList NodeList)
        {
            _XmlNodeList = NodeList;
            _XmlNodeIndex = 0;

            if (_XmlNodeList != null)
            {
                _XmlNode = _XmlNodeList.Item(_XmlNodeIndex);

                if (_XmlNode != null)
                {
                    _XmlDoc = _XmlNode.OwnerDocument;
                }
            }

            Initialize();
        }

        /// <summary>
        /// Retorna o Xml como uma string
        /// </summary>
        public string getXmlString()
        {
            return this._XmlDoc.OuterXml;
        }

        /// <summary>
        /// Carrega o Xml a partir de uma string
        /// </summary>
        /// <param name="xml">String contendo o Xml</param>
        public void loadFromString(string xml)
        {
            // This throws if the object was built from a null document or node, because _XmlDoc is
            // then null.
            _XmlDoc.XmlResolver = null;
            _XmlDoc.LoadXml(xml);

            if (_XmlDoc != null)
            {
                _XmlNode = _XmlDoc.DocumentElement;
            }

            Initialize();
        }

        /// <summary>
        /// Carrega o Xml de um arquivo
        /// </summary>
        /// <param name="xmlFileName">Nome do Arquivo Xml</param>
        public void loadFromFile(string xmlFileName)
        {
            _XmlDoc.XmlResolver = null;
            _XmlDoc.Load(xmlFileName);

            if (_XmlDoc != null)
            {
                _XmlNode = _XmlDoc.DocumentElement;
            }

            Initialize();
        }

        /// <summary>
        /// Salva o Xml no nome de arquivo informado
        /// </summary>
        public void save(string fileName)
        {
            _XmlDoc.Save(fileName);
        }

        /// <summary>
        /// Binds the prefix "ns" to the root element's namespace, which is what the '#' shorthand
        /// expands to; documents whose elements use other namespaces cannot be reached with '#'.
        /// </summary>
        private void Initialize()
        {
            if (_XmlDoc != null)
            {
                _NamespaceManager = new XmlNamespaceManager(_XmlDoc.NameTable);
                if (_XmlDoc.DocumentElement != null) _NamespaceManager.AddNamespace("ns", _XmlDoc.DocumentElement.NamespaceURI);
            }
        }

        /// <summary>
        /// Retorna o texto da tag informada no parâmetro. A convenção adotada para identificar
        /// uma tag consiste em utilizar '#' antes do nome da tag. Exemplo: /#NFe/#infNFe/#Id
        /// </summary>
        /// <param name="xPath">Unique Xpath da tag no formato /#tag1/#tag2</param>
        public string getTagText(string xPath)
        {
            return this.getTagText(xPath, 0, 0);
        }

        /// <summary>
        /// Retorna o texto da tag informada no parâmetro xPath. A convenção adotada para identificar
        /// uma tag consiste em utilizar '#' antes do nome da tag. Exemplo: /#NFe/#infNFe/#Id
        /// Se for utilizado o parametro length, caso ele seja maior que a string na posição startIndex+length,
        /// será retornado o tamanho restante da string
        /// </summary>
        /// <param name="xPath">Unique Xpath da tag no formato /#tag1/#tag2</param>
        /// <param name="startIndex">Posição inicial da string de retorno</param>
        /// <param name="length">Tamanho da string retornada</param>
        public string getTagText(string xPath, int startIndex, int length)
        {
            if (_XmlNode != null)
            {
                // Every '#' is replaced, including any inside predicates or literal values in the
                // path.
                xPath = xPath.Replace("#", "ns:");

                XmlNode node = _XmlNode.SelectSingleNode(xPath, _NamespaceManager);

                if (node != null)
                {
                    if (length == 0)
                    {
                        return node.InnerText;
                    }
                    else
                    {
                        // Clamps the length to what remains after startIndex, e.g. text "ABCDEF",
                        // start 2, length 10 gives "CDEF"; a startIndex beyond the text still
                        // throws.
                        length = Math.Min(length, node.InnerText.Length - startIndex);
                        return node.InnerText.Substring(startIndex, length);
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Retorna o texto da tag informada no parâmetro xPath. A convenção adotada para identificar
        /// uma tag consiste em utilizar '#' antes do nome da tag. Exemplo: /#NFe/#infNFe/#Id
        /// O retorno é em formato double, com a vírgula no formato de reais.
        /// </summary>
        /// <param name="xPath">Unique Xpath da tag no formato /#tag1/#tag2</param>
        public double getTagNumeric(string xPath)
        {
            double value;
            string stringValue = this.getTagText(xPath);

            // Replacing '.' with ',' assumes a culture whose decimal separator is a comma; a
            // missing tag throws on the null string, and a failed parse returns 0.
            double.TryParse(stringValue.Replace(".", ","), out value);

            return value;
        }
        /// <summary>
        /// Retorna o texto da tag data informada no parâmetro xPath. A convenção adotada para identificar
        /// uma tag consiste em utilizar '#' antes do nome da tag. Exemplo: /#NFe/#infNFe/#Id
        /// O retorno é no formato dd/MM/yyyy HH:mm:ss.
        /// </summary>
        /// <param name="xPath">Unique Xpath da tag no formato /#tag1/#tag2</param>
        public string getTagDate(string xPath)
        {
            string strDate = this.getTagText(xPath);
            DateTime dt;

            // An absent tag gives null. A failed parse leaves DateTime.MinValue, so unreadable
            // dates come back as 01/01/0001.
            if (strDate == null)
                return null;
            DateTime.TryParse(strDate, out dt);

            return dt.ToString("dd/MM/yyyy HH:mm:ss");
        }
        /// <summary>
        /// Retorna um objeto XmlNode com a tag informada no parâmetro xPath. A convenção adotada para identificar
        /// uma tag consiste em utilizar '#' antes do nome da tag. Exemplo: /#NFe/#infNFe/#Id
        /// </summary>
        /// <param name="xPath">Unique Xpath da tag no formato /#tag1/#tag2</param>
        public XmlNode getTag(string xPath)
        {
            if (_XmlNode != null)
            {
                xPath = xPath.Replace("#", "ns:");

                return _XmlNode.SelectSingleNode(xPath, _NamespaceManager);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Retorna um objeto XmlNodeList com todas as ocorrências da tag informada no parâmetro xPath. 
        /// A convenção adotada para identificar
        /// uma tag consiste em utilizar '#' antes do nome da tag. Exemplo: /#NFe/#infNFe/#Id
        /// </summary>
        /// <param name="xPath">Unique Xpath da tag no formato /#tag1/#tag2</param>
        public XmlNodeList getAllTags(string xPath)
        {
            if (_XmlNode != null)
            {
                xPath = xPath.Replace("#", "ns:");

                return _XmlNode.SelectNodes(xPath, _NamespaceManager);
            }
            else
            {
                // No document loaded: no occurrences.
                return new XmlDocument().ChildNodes;
            }
        }

        /// <summary>
        /// Verifica se a tag informada no parâmetro xPath existe em _XmlNode.
        /// A convenção adotada para identificar
        /// uma tag consiste em utilizar '#' antes do nome da tag. Exemplo: /#NFe/#infNFe/#Id
        /// </summary>
        public bool tagExists(string xPath)
        {
            if (_XmlNode != null)
            {
                xPath = xPath.Replace("#", "ns:");

                XmlNode node = _XmlNode.SelectSingleNode(xPath, _NamespaceManager);

                return !(node == null);
            }
            return false;
        }

        /// <summary>
        /// Moving onto the last index yields Item(Count), which is null, so endOfFile becomes true;
        /// the index can reach Count.
        /// </summary>
        public int nextNode() {
            if (_XmlNodeList != null)
            {
                if (_XmlNodeIndex < getNodeCount())
                {
                    this._XmlNodeIndex++;
                    _XmlNode = _XmlNodeList.Item(_XmlNodeIndex);
                }
                else
                {
                    _XmlNode = null;
                }
            }
            return this._XmlNodeIndex;
        }

        /// <summary>
        /// At index 0 the cursor leaves the list and _XmlNode becomes null, while the index stays
        /// 0.
        /// </summary>
        public int previousNode()
        {
            if (_XmlNodeList != null)
            {
                if (_XmlNodeIndex > 0)
                {
                    this._XmlNodeIndex--;
                    _XmlNode = _XmlNodeList.Item(_XmlNodeIndex);
                }
                else
                {
                    _XmlNode = null;
                }
            }
            return this._XmlNodeIndex;
        }

        public bool endOfFile() {
            return (_XmlNode == null);
        }

        public int getNodeCount()
        {
            if (_XmlNodeList != null)
            {
                return _XmlNodeList.Count;
            }
            else
            {
                return 0;
            }
        }

        public XmlNode getNode()
        {
            return _XmlNode;
        }
    }

    /// <summary>
    /// SignedXml that also resolves references to elements carrying a plain "Id" attribute, which
    /// the base lookup may not match.
    /// </summary>
    public class SignedXmlWithId : SignedXml
    {
        public SignedXmlWithId(XmlDocument xml)
            : base(xml)
        {
        }

        public SignedXmlWithId(XmlElement xmlElement)
            : base(xmlElement)
        {
        }

        public override XmlElement GetIdElement(XmlDocument doc, string id)
        {
            // check to see if it's a standard ID reference
            XmlElement elem = base.GetIdElement(doc, id);

            if (elem == null)
            {
                XmlFile xmlFile = new XmlFile(doc);
                // The id is inserted into the XPath unescaped, so an id containing a double quote
                // breaks the expression.
                elem = xmlFile.getTag("//*[@Id=\"" + id + "\"]") as XmlElement;
            }

            return elem;
        }
    }
}
