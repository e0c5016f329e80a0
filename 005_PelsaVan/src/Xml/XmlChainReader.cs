/*
 * Reads an Xml file as a node stream without loading it whole, and loads it into an XmlDocument
 * only when DOM access is needed. Until then, GetChildNodes runs a single-pass XmlReader and
 * yields a snapshot per node, with its ancestors taken from a stack. Once GetOwnerDocument has
 * loaded the file, enumeration uses the DOM instead. A node that asks for its children while the
 * reader still rests on it makes the reader read ahead and cache them, and finding a DOM node
 * loads the document and matches it by equality.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using PelsaVan.IO;
using System.Xml;

namespace PelsaVan.Xml
{
	internal class XmlChainReader : XmlChain
	{
		private XmlNode _owner;
		private readonly FileInfo _file;

		internal XmlChainReader(FileInfo file)
		{ _file = file; }

		protected internal sealed override XmlDocument GetOwnerDocument()
		{
			// The file is loaded once; after that, _owner stays set and GetChildNodes switches to
			// the DOM.
			if (_owner == null)
			{
				XmlDocument doc = new XmlDocument();

				doc.Load(_file.FullName);
				_owner = doc;
			}

			return _owner as XmlDocument ?? _owner.OwnerDocument;
		}

		protected internal sealed override XmlNode GetCurrentNode()
		{
			XmlNode gotNode = GetCurrentNodeCore(this);

			return gotNode;
		}

		private XmlNode GetCurrentNodeCore(XmlChain self)
		{
			var doc = (XmlChain)GetOwnerDocument();

			if (self.Equals(doc))
			{
				return doc.GetCurrentNode();
			}
			else
			{
				// The match is by Equals, that is by name, type, value and ancestor chain, so of
				// two equal siblings the first in document order is used, and First throws when
				// nothing matches.
				var found = doc.GetChildNodes().Concat(doc.Attributes)
					.Where(child => self.Equals(child)).First();
				var node = found.GetCurrentNode();

				return node;
			}
		}

		public sealed override IEnumerable<XmlChain> GetChildNodes()
		{
			if (_owner != null)
			{
				var doc = (XmlChain)_owner;

				return doc.GetChildNodes();
			}

			// Before loading, each enumeration opens the file afresh with its own reader.
			return XmlChainReadCash.Reader.GetNodesCore(this);
		}

		/// <summary>
		/// Snapshots one reader position, copying every property at construction because the shared
		/// XmlReader moves on afterwards.
		/// </summary>
		private class XmlChainValueCash : XmlChain
		{
			protected readonly XmlChainReader _owner;
			private readonly ReadOnlyCollection<XmlChain> _parents;
			private readonly ReadOnlyCollection<XmlChain> _attributes;
			private readonly bool _IsEmptyElement;
			private readonly string _LocalName;
			private readonly string _Name;
			private readonly string _NamespaceURI;
			private readonly string _Prefix;
			private readonly string _Value;
			private readonly Type _ValueType;
			private readonly XmlNodeType _NodeType;

			protected XmlChainValueCash(XmlChainReader owner, XmlReader reader, ReadOnlyCollection<XmlChain> parents, bool addAttribute = true)
			{
				_owner = owner;
				// The parents are copied because callers pass the reader's live stack, which keeps
				// changing.
				_parents = parents.ToArray().ToReadOnlyCollection();

				_IsEmptyElement = reader.IsEmptyElement;
				_LocalName = reader.LocalName;
				_Name = reader.Name;
				_NamespaceURI = reader.NamespaceURI;
				_NodeType = reader.NodeType;
				_Prefix = reader.Prefix;
				_Value = reader.HasValue ? reader.Value : null;
				_ValueType = reader.HasValue ? reader.ValueType : null;

				if (addAttribute && reader.AttributeCount > 0)
				{
					var list = new List<XmlChain>(reader.AttributeCount);
					// Attributes count their element among their parents, so an attribute's Depth
					// is one more than its element's, as XmlReader reports.
					var aparents = parents.ConcatItem(this).ToArray().ToReadOnlyCollection();

					while (reader.MoveToNextAttribute())
					{
						if (reader.NodeType == XmlNodeType.Attribute)
							list.Add(new XmlChainValueCash(owner, reader, aparents, false));
					}

					_attributes = list.ToReadOnlyCollection();
				}
				else _attributes = base.Attributes;
			}

			public sealed override ReadOnlyCollection<XmlChain> Parents { get { return _parents; } }

			public sealed override ReadOnlyCollection<XmlChain> Attributes { get { return _attributes; } }

			public sealed override bool IsEmptyElement { get { return _IsEmptyElement; } }

			public sealed override string LocalName { get { return _LocalName; } }

			public sealed override string Name { get { return _Name; } }

			public sealed override string NamespaceURI { get { return _NamespaceURI; } }

			public sealed override string Prefix { get { return _Prefix; } }

			public sealed override string Value { get { return _Value; } }

			public sealed override Type ValueType { get { return _ValueType; } }

			public sealed override XmlNodeType NodeType { get { return _NodeType; } }

			public override IEnumerable<XmlChain> GetChildNodes()
			{
				return __null_list;
			}

			protected internal override XmlDocument GetOwnerDocument()
			{
				var node = _owner.GetOwnerDocument();

				return node;
			}

			protected internal sealed override XmlNode GetCurrentNode()
			{
				XmlNode gotNode = _owner.GetCurrentNodeCore(this);

				return gotNode;
			}
		}

		/// <summary>
		/// This snapshot is made on each Read, and while it is the reader's current node it keeps a
		/// link to the reader so it can pull its children in.
		/// </summary>
		private class XmlChainReadCash : XmlChainValueCash, IDisposable
		{
			private Reader _reader;
			private ReadOnlyCollection<XmlChain> _child_nodes;

			public sealed override IEnumerable<XmlChain> GetChildNodes()
			{
				if (_child_nodes != null) return _child_nodes;

				if (_reader != null && _reader.SetChildren(this)) return _child_nodes;

				// Once the reader has moved on, a fresh pass over the owner keeps every node whose
				// outermost ancestors are exactly this node and its ancestors, that is, all of its
				// descendants.
				var check = this.Parents.ConcatInFirst(this).ToArray();
				var child_nodes = _owner.GetChildNodes().Where(node => node.Parents.Skip(node.Parents.Count - check.Length).SequenceEqual(check));

				return child_nodes;
			}

			private XmlChainReadCash(XmlChainReader owner, XmlReader reader, IEnumerable<XmlChain> parents)
				: base(owner, reader, parents.ToArray().ToReadOnlyCollection())
			{ }

			void IDisposable.Dispose()
			{
				var reader = _reader;

				if (reader != null) reader.Dispose();
				_reader = null;
			}

			internal class Reader : IDisposable
			{
				public static IEnumerable<XmlChain> GetNodesCore(XmlChainReader owner)
				{
					using (var reader = new Reader(owner))
					{
						while (reader.MoveNext())
						{
							// When the consumer requested children while cash was out, SetChildren
							// has moved the reader, and _cash is now the node after those
							// children, so it is yielded without another Read; with no read-ahead,
							// break goes on to Read.
							for (var cash = reader._cash; !object.ReferenceEquals(cash, null); cash = reader._cash)
							{
								yield return cash;

								if (cash._child_nodes == null) break;

								// Children read ahead while cash was out come next, then the node the
								// read-ahead stopped on.
								foreach (var child in cash._child_nodes)
								{
									yield return child;
								}
							}
						}
					}
				}

				private readonly XmlChainReader _owner;
				private readonly XmlReader _reader;
				/// <summary>
				/// This stack holds the current node's ancestors with the nearest on top, so Count
				/// equals the current depth.
				/// </summary>
				private readonly Stack<XmlChain> _stack = new Stack<XmlChain>();
				private XmlChainReadCash _cash;

				private Reader(XmlChainReader owner)
				{
					_owner = owner;
					_reader = XmlReader.Create(owner._file.ToReadingStream(), new XmlReaderSettings { CloseInput = true });
				}

				private bool MoveNext()
				{
					if (!object.ReferenceEquals(_cash, null))
					{
						// The old node loses its reader link, so its GetChildNodes falls back to a
						// fresh pass, and it is pushed as a possible parent of the next node.
						_cash._reader = null;
						_stack.Push(_cash);
						_cash = null;
					}

					if (!_reader.Read()) return false;

					// Every node is pushed, even text, so the stack is trimmed to the new depth:
					// for example, reading </a> at depth 0 after <a><b/> pops b and a, leaving no
					// ancestors.
					while (_reader.Depth < _stack.Count)
					{
						_stack.Pop();
					}

					_cash = new XmlChainReadCash(_owner, _reader, _stack);
					_cash._reader = this;

					return true;
				}

				public void Dispose()
				{
					_reader.Close();

					_reader.ReturnAs<IDisposable>().Dispose();
				}

				public bool SetChildren(XmlChainReadCash cash)
				{
					if (!object.ReferenceEquals(_cash, cash)) return false;

					var queue = new Queue<XmlChain>();
					var cash_parents_count = _cash.Parents.Count;
					// This reads on while nodes lie deeper than cash: for <a><b>x</b></a> on a, it
					// gathers b, x and </b>, then stops at </a>, which stays as _cash.
					while (MoveNext() && cash_parents_count < _cash.Parents.Count)
					{
						queue.Enqueue(_cash);
					}
					cash._child_nodes = queue.ToArray().ToReadOnlyCollection();

					return true;
				}
			}
		}
	}
}
