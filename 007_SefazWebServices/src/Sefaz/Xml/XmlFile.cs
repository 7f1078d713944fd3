using System.Xml;

namespace Sefaz.Xml
{
    /// <summary>
    /// The requests and responses read XML through GalveTix's XmlFile; this gives it the name they use.
    /// </summary>
    public class XmlFile : GalveTix.General.XmlFile
    {
        public XmlFile() : base() { }
        public XmlFile(string XmlString) : base(XmlString) { }
        public XmlFile(XmlNode Node) : base(Node) { }
    }
}
