/*
 * Evaluates a small subset of XPath by walking child nodes and comparing names, without using the
 * XPath engine. SplitXPath turns an expression into tokens of "/", "//", "*" and element names.
 * The recursive SelectNodes walks those tokens from Node, or from Root for a leading "/", and
 * collects matches into one list. Other XPath syntax, such as predicates or "@" attributes, stays
 * inside a name token and is compared as plain text.
 */
using System.Collections.Generic;
using System.Xml;

namespace renlatra.Xml
{
    /// <summary>
    /// Encapsulate functions to find a node in xml.
    /// </summary>
    internal class XmlNodeWrapper
    {
        /// <summary>
        /// The owner document when there is one with content, else the wrapped node itself; a
        /// leading "/" starts the search here.
        /// </summary>
        public XmlNode Root { get; private set; }
        public XmlNode Node { get; private set; }
        public bool Empty { get { return Node == null; } }

        /// <summary>
        /// Creates a new XmlNodeWrapper object.
        /// </summary>
        /// <param name="node"></param>
        public XmlNodeWrapper(XmlNode node)
        {
            // A null node gives an Empty wrapper with both Root and Node null.
            if (node != null)
            {
                Node = node;
                if (node.OwnerDocument != null && node.OwnerDocument.HasChildNodes)
                {
                    Root = node.OwnerDocument;
                }
                else
                {
                    Root = node;
                }
            }
            else
            {
                Root = null;
                Node = null;
            }
        }

        /// <summary>
        /// Gets a single child node that matches the specified xpath expression. If there are no nodes 
        /// that match the xpath expression, a null reference is returned.
        /// </summary>
        /// <param name="xpath">Xpath expression</param>
        /// <returns></returns>
        public XmlNode SelectSingleNode(string xpath)
        {
            // The whole tree is searched; the first match collected is returned, or null when
            // nothing matches.
            List<XmlNode> collection = SelectNodes(xpath);
            if (collection.Count > 0)
            {
                return collection[0];
            }
            return null;
        }

        /// <summary>
        /// Gets all the child nodes that matches the specified xpath expression.
        /// </summary>
        /// <param name="xpath">Xpath expression.</param>
        /// <returns></returns>
        public List<XmlNode> SelectNodes(string xpath)
        {
            // An empty xpath gives no tokens and fails on splitPath[0] with
            // ArgumentOutOfRangeException.
            return SelectNodes(Node, SplitXPath(xpath), new List<XmlNode>());
        }

        private List<XmlNode> SelectNodes(XmlNode parent, List<string> splitPath, List<XmlNode> nodes, int index = 0)
        {
            // index is the token being matched and parent the node it is matched against. Matches
            // go into the shared nodes list, which is also the return value.
            string node = splitPath[index];
            if (node == "/")
            {
                // A "/" at the start moves to Root; elsewhere it only separates steps and keeps
                // the current node. As the last token it selects that node, so "/" alone returns
                // Root.
                XmlNode next = (index == 0) ? Root : parent;
                if (index < splitPath.Count - 1)
                {
                    SelectNodes(next, splitPath, nodes, index + 1);
                }
                else
                {
                    nodes.Add(next);
                }
            }
            else if (node == "//")
            {
                // Matches the rest of the path at this node, then at each descendant by recursing
                // into every child with the same "//" token. For example, "a//b" finds b anywhere
                // below each a. A trailing "//" selects nothing.
                if (splitPath.Count - 1 > index)
                {
                    SelectNodes(parent, splitPath, nodes, index + 1);
                    foreach (XmlNode item in parent.ChildNodes)
                    {
                        SelectNodes(item, splitPath, nodes, index);
                    }
                }
            }
            else if (node == "*")
            {
                // Every child matches, including text and comment nodes, because ChildNodes is not
                // filtered by node type.
                foreach (XmlNode item in parent.ChildNodes)
                {
                    if (index == splitPath.Count - 1)
                    {
                        nodes.Add(item);
                    }
                    else
                    {
                        SelectNodes(item, splitPath, nodes, index + 1);
                    }
                }
            }
            else
            {
                foreach (XmlNode item in parent.ChildNodes)
                {
                    // XmlNode.Name includes any prefix and is compared case-sensitively, so
                    // "ns:tag" and "tag" are different names here.
                    if (item.Name == splitPath[index])
                    {
                        if (index == splitPath.Count - 1)
                        {
                            nodes.Add(item);
                        }
                        else
                        {
                            SelectNodes(item, splitPath, nodes, index + 1);
                        }
                    }
                }
            }

            return nodes;
        }

        private static List<string> SplitXPath(string xpath)
        {
            List<string> split = new List<string>();
            // old holds the previous character and is used to merge two consecutive slashes into
            // one "//" token.
            char old = '\0';
            string node = string.Empty;

            foreach (char c in xpath)
            {
                switch (c)
                {
                    case '/':
                        if (node != string.Empty)
                        {
                            split.Add(node);
                            node = string.Empty;
                        }
                        if (old == '/')
                        {
                            split[split.Count - 1] += "/";
                        }
                        else
                        {
                            split.Add("/");
                        }
                        break;
                    case '*':
                        if (node != string.Empty)
                        {
                            split.Add(node);
                            node = string.Empty;
                        }
                        // A "*" always becomes its own token, even inside a name, so "a*" gives
                        // "a" and "*".
                        split.Add("*");
                        break;
                    default:
                        node += c;
                        break;
                }
                old = c;
            }

            if (node != string.Empty)
            {
                split.Add(node);
            }

            return split;
        }        
    }
}
