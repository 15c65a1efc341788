/*
 * Reads an XML property list and returns the strings listed under its SKAdNetworkItems key.
 * External resolution is turned off before loading. Within the first child of the root, key nodes
 * are held until the next non-key node, which is treated as their value.
 */
namespace UnityEngine.Advertisements.Editor {
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;

    internal class SkAdNetworkXmlParser : ISkAdNetworkParser {
        public string GetExtension() {
            return SkAdNetworkFileExtension.XML;
        }

        public HashSet<string> ParseSource(ISkAdNetworkSource source) {
            var plist = new XmlDocument();
            plist.XmlResolver = null;
            using (var fs = source.Open()) {
                plist.Load(fs);
            }

            var requiredIds = new HashSet<string>();
            var fetchIdNode = new List<XmlNode>();
            // If the root has no children, this indexing throws.
            foreach (XmlNode node in plist.DocumentElement.ChildNodes[0].ChildNodes) {
                if (node.Name == "key") {
                    fetchIdNode.Add(node);
                    continue;
                }

                // Only an array following a SKAdNetworkItems key counts; for example, that key
                // followed by an array of two dicts, each holding a key then a string, adds both
                // strings.
                foreach (XmlNode child in fetchIdNode) {
                    if (child.Name != "key" || child.InnerText != "SKAdNetworkItems")
                        continue;

                    if (node.Name == "array") {
                        foreach (XmlNode id in node.ChildNodes) {
                            // Each array item is a dict holding a key and a string; the string
                            // is the id.
                            requiredIds.Add(id.ChildNodes[1].InnerText);
                        }
                    }
                }

                // Clearing the held keys pairs each key with only the next value node.
                fetchIdNode.Clear();
            }

            return requiredIds;
        }
    }
}
