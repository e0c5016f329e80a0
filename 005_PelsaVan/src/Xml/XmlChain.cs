/*
 * Builds and reads Xml through one chainable wrapper type. The building methods create elements,
 * text and attributes in the owner document and return the same wrapper, so calls can be strung
 * together; an inner callback receives the new child. Reading goes through GetChildNodes, which
 * yields every descendant in document order as a flat stream, with Parents giving the ancestors,
 * and ValueAs and ChildrenAs filter that stream by name and depth. An XmlNode converts implicitly
 * to a DOM-backed wrapper, LoadDocument returns a file-backed one, and equality compares node
 * facts and ancestors rather than references.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.IO;

namespace PelsaVan.Xml
{
	public abstract class XmlChain : ElementValue<XmlChain>
	{
		/// <summary>
		/// This empty read-only list is shared by all instances as the result when there are no
		/// parents, attributes or children.
		/// </summary>
		internal static ReadOnlyCollection<XmlChain> __null_list = new XmlChain[0].ToReadOnlyCollection();

		protected internal abstract XmlDocument GetOwnerDocument();

		protected internal abstract XmlNode GetCurrentNode();

		public abstract IEnumerable<XmlChain> GetChildNodes();

		/// <summary>
		/// Each conversion makes a new wrapper, so wrappers must be compared with Equals, never by
		/// reference.
		/// </summary>
		public static implicit operator XmlChain(XmlNode owner) { return new XmlChainCash(owner); }

		public static XmlChain NewDocument(Encoding encoding = null)
		{
			var newdoc = new XmlDocument();

			// The encoding is written as its upper-cased web name, for example UTF-8 for
			// Encoding.UTF8; with no encoding, the declaration leaves the encoding out.
			newdoc.AppendChild(newdoc.CreateXmlDeclaration("1.0", encoding == null ? null : encoding.WebName.ToUpper(), null));

			return newdoc;
		}

		public static XmlChain LoadDocument(FileInfo file)
		{
			return new XmlChainReader(file);
		}

		private XmlElement AddNodeCore(string name)
		{
			Checker.ArgumentNotNull(name, 2);

			var doc = GetOwnerDocument();
			var node = doc.CreateElement(name);

			GetCurrentNode().AppendChild(node);

			return node;
		}

		public XmlChain AddNode(string name, Action<XmlChain> innerFunction = null)
		{
			var node = AddNodeCore(name);

			// innerFunction receives the new child as a fresh wrapper, so nested builders write
			// under it, while returning this lets chained calls add siblings.
			if (innerFunction != null) innerFunction(node);
			
			return this;
		}
			
		public XmlChain AddNode(string name, string nameSub, Action<XmlChain> subInnerFunction = null)
		{
			// With only two string arguments, overload resolution picks the text overload below,
			// so this overload is reached only when a third argument is given, even null.
			AddNode(name, inner => inner.AddNode(nameSub, subInnerFunction));
			return this;
		}

		public XmlChain AddNode(string name, string text)
		{
			var node = AddNodeCore(name);

			node.AppendChild(GetOwnerDocument().CreateTextNode(text));

			return this;
		}

		public XmlChain AddNodes(IEnumerable<KeyValuePair<string, string>> textValues)
		{
			// A null sequence adds nothing, whereas AddNodes<T> rejects a null source.
			if (textValues != null)
			{
				foreach (var textValue in textValues)
				{
					AddNode(textValue.Key, textValue.Value);
				}
			}

			return this;
		}

		public XmlChain AddNodes<T>(IEnumerable<KeyValuePair<string, T>> source, Action<XmlChain, T> innerFunction = null)
		{
			Checker.ArgumentNotNull(source, 1);
			foreach (var item in source)
			{
				var node = AddNodeCore(item.Key);

				if (innerFunction != null) innerFunction(node, item.Value);
			}

			return this;
		}

		public XmlChain AddAttributes(IEnumerable<KeyValuePair<string, string>> attributes)
		{
			if (attributes != null)
			{
				foreach (var attr in attributes)
				{
					AddAttribute(attr.Key, attr.Value);
				}
			}

			return this;
		}

		public XmlChain AddAttribute(string name, string value)
		{
			Checker.ArgumentNotNull(name, 1);

			// A null value silently adds no attribute, so optional attributes can be passed
			// without checks.
			if (value == null) return this;

			var doc = GetOwnerDocument();
			var attr = doc.CreateAttribute(name);

			attr.Value = value;

			GetCurrentNode().Attributes.Append(attr);

			return this;
		}

		public void Save(FileInfo file = null)
		{
			var opt = FileOpenOptions.Backup;
			file = file ?? Files.Xml("Xml File").GetFile(opt);
			using (var stream = file.ToWritingStream(opt)) GetOwnerDocument().Save(stream);
		}

		public void Write(TextWriter writer)
		{
			GetOwnerDocument().Save(writer);
		}
	
		public bool HasValue { get { return this.Value != null && this.ValueType != null; } }

		public virtual ReadOnlyCollection<XmlChain> Parents { get { return __null_list; } }

		public virtual ReadOnlyCollection<XmlChain> Attributes { get { return __null_list; } }

		public virtual bool IsEmptyElement { get { return false; } }

		public virtual string LocalName { get { return ""; } }

		public virtual string Name { get { return ""; } }

		public virtual string NamespaceURI { get { return ""; } }

		public virtual string Prefix { get { return ""; } }

		public virtual string Value { get { return null; } }

		public virtual Type ValueType { get { return null; } }

		public virtual XmlNodeType NodeType { get { return XmlNodeType.None; } }

		public int Depth { get { return this.Parents.Count; } }

		public string GetAttribute(string name, string namespaceURI = null)
		{
			var value = this.Attributes.Where(att => att.Name == name && (namespaceURI == null || att.NamespaceURI == namespaceURI)).Select(att => att.Value).FirstOrDefault();

			return value;
		}

		public T ValueAs<T>(string name, T @default)
		{
			Checker.ArgumentNotNull(name, 1);

			// An attribute wins: the first attribute named name is converted and returned, and
			// child text is read only when no such attribute exists.
			var values = this.Attributes.Where(ch => ch.Name == name).Select(ch => ch.Value.To<T>(@default));

			foreach (var first in values) return first;

			var sb = new StringBuilder();
			var start = false;

			// Collects the text of every child element called name, in order; a self-closing one
			// holds none. With no match the empty string is converted, which may give default.
			foreach (var node in this.GetChildNodes())
			{
				switch (node.NodeType)
				{
					case XmlNodeType.Element:
						// For example, with children <n>1</n><n>2</n> and name n, the parts are
						// joined to 12 before conversion.
						if (node.Name == name) start = !node.IsEmptyElement;
						break;
					case XmlNodeType.Text:
						if (start) sb.Append(node.Value);
						break;
					case XmlNodeType.EndElement:
						// Any end element stops collecting, so <n>1<b>x</b>2</n> yields 1x,
						// because the end of b ends collection before 2.
						start = false;
						break;
				}
			}

			var result = sb.ToString().To<T>(@default);

			return result;
		}

		public IEnumerable<XmlChain> ChildrenAs(params string[] names)
		{
			if (names == null || names.Length == 0) return Enumerable.Empty<XmlChain>();

			// A node is kept when its ancestor chain, read from this node's depth outward to
			// inward, matches names in order, a null name matching any element; on a document,
			// names root and item keep every node inside a root/item nesting, text and end nodes
			// included.
			var base_parent_count = this.Parents.Count;
			var parent_count = base_parent_count + names.Length;
			var children = this.GetChildNodes()
				.ZipKey(sub_node => sub_node.Parents)
				.Where(pair => pair.Key.Count >= parent_count && pair.Key.Reverse().Skip(base_parent_count)
					.Zip(names, (n, name) => name == null || name == n.Name)
					.All())
				.SelectValue();

			return children;
		}

		public sealed override bool Equals(XmlChain obj)
		{
			if (object.ReferenceEquals(obj, null)) return false;

			// Values and the whole ancestor chain are compared, so a DOM wrapper and a reader
			// snapshot of the same node are equal; XmlChainReader relies on this to find DOM
			// nodes.
			var result = this.Name == obj.Name
				&& this.NodeType == obj.NodeType
				&& this.LocalName == obj.LocalName
				&& this.NamespaceURI == obj.NamespaceURI
				&& this.Prefix == obj.Prefix
				&& this.ValueType == obj.ValueType
				&& this.Value == obj.Value
				&& this.Parents.Count == obj.Parents.Count
				&& this.Parents.SequenceEqual(obj.Parents);

			return result;
		}

		public sealed override int GetHashCode()
		{
			// An element has no Value or ValueType; a missing one adds nothing to the code.
			var code = this.Name.GetHashCode() ^ this.NodeType.GetHashCode()
					^ this.LocalName.GetHashCode() ^ this.NamespaceURI.GetHashCode() ^ this.Prefix.GetHashCode()
					^ (this.ValueType == null ? 0 : this.ValueType.GetHashCode()) ^ (this.Value == null ? 0 : this.Value.GetHashCode());

			return code;
		}

		public sealed override string ToString()
		{
			// For example, element a gives a, attribute id with value 7 gives id=7, and a
			// whitespace-only text node gives its node type name.
			if (!string.IsNullOrWhiteSpace(this.Name)) return string.IsNullOrWhiteSpace(this.Value) ? this.Name : this.Name + "=" + this.Value;
			if (!string.IsNullOrWhiteSpace(this.Value)) return this.Value;
			return this.NodeType.ToString();

		}

	}

}
