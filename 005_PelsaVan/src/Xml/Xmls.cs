/*
 * Extension helpers for walking an XmlNode tree: Children lists direct children, ChildAs and
 * ValueAs search them by exact name, and ParentNodes climbs toward the root.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;

namespace PelsaVan.Xml
{
    public static class Xmls
    {
        /// <summary>
        /// Hidden from IntelliSense; simply forwards to object.Equals.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }

        public static IEnumerable<XmlNode> Children(this XmlNode node)
        {
            if (node == null || !node.HasChildNodes)
                return Enumerable.Empty<XmlNode>();

            // ChildNodes is indexed lazily, so it is read only when the result is enumerated.
            return Enumerable.Range(0, node.ChildNodes.Count).Select(i => node.ChildNodes[i]);
        }

        public static XmlNode ChildAs(this XmlNode node, string name)
        {
            Checker.ArgumentNotNull(name);

            return node.Children().Where().Where(ch => ch.Name == name).FirstOrDefault();
        }

        public static T ValueAs<T>(this XmlNode node, string name, T @default)
        {
            Checker.ArgumentNotNull(name);

            // Children come before attributes, so a matching child wins over a same-named
            // attribute; with no match, @default is returned.
            return node.Children().
                Concat(node.Attributes.Cast<XmlNode>()).
                Where().
                Where(ch => ch.Name == name).
                Select(ch => ch.InnerText.To<T>(@default)).FirstOrDefault(@default);
        }

        public static IEnumerable<XmlNode> ParentNodes(this XmlNode node)
        {
            while (node != null)
            {
                // The starting node comes first, then each ancestor until ParentNode is null.
                yield return node;
                node = node.ParentNode;
            }
        }
    }
}
