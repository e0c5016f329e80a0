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
		/// <summary> The end of the element, which a reader reports after the element's content. </summary>
		private readonly bool _end;

		internal XmlChainCash(XmlNode owner, bool end = false) { _owner = owner; _end = end; }

		/// <summary>
		/// A document is its own owner; other nodes use their OwnerDocument.
		/// </summary>
		protected internal sealed override XmlDocument GetOwnerDocument() { return _owner as XmlDocument ?? _owner.OwnerDocument; }

		protected internal sealed override XmlNode GetCurrentNode() { return _owner; }

		public sealed override IEnumerable<XmlChain> GetChildNodes()
		{
			if (_end) yield break;

			// As from a reader: every descendant in document order, each element with content
			// closed by its end. Each node is wrapped anew every time it is enumerated.
			foreach (var child in _owner.Children())
			{
				XmlChain chain = child;
				yield return chain;

				foreach (var sub in chain.GetChildNodes()) yield return sub;

				var element = child as XmlElement;
				if (element != null && !element.IsEmpty) yield return new XmlChainCash(child, true);
			}
		}

		public sealed override ReadOnlyCollection<XmlChain> Parents
		{
			// Skip(1) drops the first node ParentNodes returns, so that only ancestors are
			// counted; the document is left out, as a reader has no node for it.
			get { return _owner.ParentNodes().Skip(1).TakeWhile(node => !(node is XmlDocument)).Select(node => (XmlChain)node).ToArray().ToReadOnlyCollection(); }
		}

		public sealed override ReadOnlyCollection<XmlChain> Attributes
		{
			get
			{
				if (_end || _owner.Attributes == null) return __null_list;

				return Enumerable.Range(0, _owner.Attributes.Count)
					.Select(i => (XmlChain)_owner.Attributes[i])
					.ToArray().ToReadOnlyCollection();
			}
		}

		/// <summary>
		/// Names such as #text and #comment are empty, as a reader reports them.
		/// </summary>
		public sealed override bool IsEmptyElement { get { return !_end && _owner is XmlElement && ((XmlElement)_owner).IsEmpty; } }

		public sealed override string LocalName { get { return _owner.LocalName.StartsWith("#") ? "" : _owner.LocalName; } }

		public sealed override string Name { get { return _owner.Name.StartsWith("#") ? "" : _owner.Name; } }

		public sealed override string NamespaceURI { get { return _owner.NamespaceURI; } }

		public sealed override string Prefix { get { return _owner.Prefix; } }

		public sealed override string Value { get { return _end ? null : _owner.Value; } }

		/// <summary>
		/// DOM values are reported as strings; a node without a value has no value type.
		/// </summary>
		public sealed override Type ValueType { get { return this.Value == null ? null : typeof(string); } }

		public sealed override XmlNodeType NodeType { get { return _end ? XmlNodeType.EndElement : _owner.NodeType; } }
	}
}
