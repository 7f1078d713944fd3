using System.Collections.Generic;
using System.Xml;

namespace BrateNia {
    /// <summary>
    /// XmlNodeWrapper - Xml library for simple use
    /// </summary>
    internal class XmlNodeWrapper {
        /// <summary>
        /// Root node
        /// </summary>
        public XmlNode Root { get; private set; }

        /// <summary>
        /// Current XML node
        /// </summary>
        public XmlNode Node { get; private set; }

        /// <summary>
        /// return true if current node is null
        /// </summary>
        public bool Empty {
            get { return (Node == null); }
        }

        /// <summary>
        /// Create XmlNodeWrapper from XmlNode
        /// </summary>
        /// <param name="node">Xml Node</param>
        public XmlNodeWrapper(XmlNode node) {
            if (node != null) {
                Node = node;
                // A document with content serves as Root for leading "/" paths, and otherwise the
                // node itself does.
                if (node.OwnerDocument != null && node.OwnerDocument.HasChildNodes) {
                    Root = node.OwnerDocument;
                } else {
                    Root = node;
                }
            } else {
                Root = null;
                Node = null;
            }
        }

        /// <summary>
        /// Select single node using Xpath
        /// </summary>
        /// <param name="xpath">Xpath route</param>
        /// <returns>Return a XmlNode or null</returns>
        public XmlNode SelectSingleNode(string xpath) {
            List<XmlNode> nodes = SelectNodes(xpath);
            if (nodes.Count > 0) return nodes[0];
            return null;
        }

        /// <summary>
        /// Select list of nodes using Xpath
        /// </summary>
        /// <param name="xpath">Xpath route</param>
        /// <returns>Return a List of XmlNode</returns>
        public List<XmlNode> SelectNodes(string xpath) {
            // Matching starts from Node, except that a leading "/" restarts from Root.
            return SelectNodes(Node, SplitXPath(xpath), new List<XmlNode>());
        }

        /// <summary>
        /// Select list of nodes using Xpath internally
        /// </summary>
        /// <param name="parent">Current node</param>
        /// <param name="splitPath">List os path's</param>
        /// <param name="nodes">Nodes that will return</param>
        /// <param name="index">Current node in iteration</param>
        /// <returns>Return a List of XmlNode</returns>
        private List<XmlNode> SelectNodes(XmlNode parent, List<string> splitPath, List<XmlNode> nodes, int index = 0) {
            string path = splitPath[index];
            if (path == "/") {
                // A "/" at the start jumps to Root, and later ones only separate steps and keep
                // the current node.
                XmlNode skip = (index == 0) ? Root : parent;
                if (index < splitPath.Count - 1) {
                    SelectNodes(skip, splitPath, nodes, index + 1);
                } else {
                    nodes.Add(skip);
                }
            } else if (path == "//") {
                // The rest of the path is tried here and again under each child at any depth. A
                // trailing "//" adds nothing.
                if (splitPath.Count - 1 > index) {
                    SelectNodes(parent, splitPath, nodes, index + 1);
                    foreach (XmlNode skip in parent.ChildNodes) {
                        SelectNodes(skip, splitPath, nodes, index);
                    }
                }
            } else if (path == "*") {
                // Every child node matches, text and comment nodes included.
                foreach (XmlNode child in parent.ChildNodes) {
                    if (index == splitPath.Count - 1) {
                        nodes.Add(child);
                    } else {
                        SelectNodes(child, splitPath, nodes, index + 1);
                    }
                }
            } else {
                foreach (XmlNode child in parent.ChildNodes) {
                    // Exact, case-sensitive name match, prefix included.
                    if (child.Name == splitPath[index]) {
                        if (index == splitPath.Count - 1) {
                            nodes.Add(child);
                        } else {
                            SelectNodes(child, splitPath, nodes, index + 1);
                        }
                    }
                }
            }
            return nodes;
        }

        /// <summary>
        /// Split Xpath for use the right iteration
        /// </summary>
        /// <param name="xpath">Xpath route</param>
        /// <returns>Return a List of string</returns>
        private static List<string> SplitXPath(string xpath) {
            List<string> splitPath = new List<string>();
            char transit = '\0';
            string str = string.Empty;
            foreach (char val in xpath) {
                if (val == '/') {
                    if (str != string.Empty) {
                        splitPath.Add(str);
                        str = string.Empty;
                    }
                    if (transit == '/') {
                        splitPath[splitPath.Count - 1] += "/";
                    } else {
                        splitPath.Add("/");
                    }
                } else if (val == '*') {
                    if (str != string.Empty) {
                        splitPath.Add(str);
                        str = string.Empty;
                    }
                    splitPath.Add("*");
                } else {
                    str += val.ToString();
                }
                transit = val;
            }
            if (str != string.Empty) splitPath.Add(str);
            return splitPath;
        }
    }
}
