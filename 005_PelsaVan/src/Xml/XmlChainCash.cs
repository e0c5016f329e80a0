using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace PelsaVan.Xml
{
	internal class XmlChainCash : XmlChain
	{
		private readonly XmlNode _owner;

		internal XmlChainCash(XmlNode owner) { _owner = owner; }

		/// <summary>
		/// A document is its own owner; other nodes use their OwnerDocument.
		/// </summary>
		protected internal sealed override XmlDocument GetOwnerDocument() { return _owner as XmlDocument ?? _owner.OwnerDocument; }

		protected internal sealed override XmlNode GetCurrentNode() { return _owner; }

		public sealed override IEnumerable<XmlChain> GetChildNodes()
		{
			// Each child is wrapped anew every time it is enumerated.
			var nodes = Enumerable.Range(0, _owner.ChildNodes.Count).Select(i => (XmlChain)_owner.ChildNodes[i]);

			return nodes;
		}

		public sealed override ReadOnlyCollection<XmlChain> Parents
		{
			// Skip(1) drops the first node ParentNodes returns, so that only ancestors are
			// counted.
			get { return _owner.ParentNodes().Skip(1).Select(node => (XmlChain)node).ToArray().ToReadOnlyCollection(); }
		}

		public sealed override ReadOnlyCollection<XmlChain> Attributes
		{
			get
			{
				return Enumerable.Range(0, _owner.Attributes.Count)
					.Select(i => (XmlChain)_owner.Attributes[i])
					.ToArray().ToReadOnlyCollection();
			}
		}

		public sealed override string LocalName { get { return _owner.LocalName; } }

		public sealed override string Name { get { return _owner.Name; } }

		public sealed override string NamespaceURI { get { return _owner.NamespaceURI; } }

		public sealed override string Prefix { get { return _owner.Prefix; } }

		public sealed override string Value { get { return _owner.Value; } }

		/// <summary>
		/// DOM values are always reported as strings.
		/// </summary>
		public sealed override Type ValueType { get { return typeof(string); } }

		public sealed override XmlNodeType NodeType { get { return _owner.NodeType; } }
	}
}
