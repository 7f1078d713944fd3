using System.Security.Cryptography.Xml;
using System.Xml;

namespace renlatra
{   
    // Like other SignedXml classes that override parts of the core logic, this class also depends on certain
    // details/structure of the base implementation. Hence you may need to adjust these derived classes if you
    // are using a newer version of .Net, and there have been changes in the internal implementation of the base
    // class.
    internal class SignedXmlWithId : SignedXml
    {
        public SignedXmlWithId(XmlDocument xml)
            : base(xml)
        {
        }

        public SignedXmlWithId(XmlElement xmlElement)
            : base(xmlElement)
        {
        }

        /// <summary>
        /// When the base lookup finds nothing, searches the whole document for an element with an
        /// attribute named "Id". The first match in document order wins.
        /// </summary>
        public override XmlElement GetIdElement(XmlDocument doc, string id)
        {
            // check to see if it's a standard ID reference
            XmlElement idElem = base.GetIdElement(doc, id);

            if (idElem == null)
            {
                XmlNamespaceManager nsManager = new XmlNamespaceManager(doc.NameTable);
                nsManager.AddNamespace("ns", doc.DocumentElement.NamespaceURI);

                idElem = doc.SelectSingleNode("//*[@Id=\"" + id + "\"]", nsManager) as XmlElement;
            }
            return idElem;
        }
    }
}
