/*
 * Saves and loads XmlChain documents for a file kind given by name and extensions. Save writes the
 * chain's owner document, and Load ignores defaultValue and returns what XmlChain.LoadDocument
 * gives.
 */
using System.Collections.Generic;
using System.IO;
using PelsaVan.Xml;

namespace PelsaVan.IO
{
	internal class XmlIO : FileKind, IFileIO<XmlChain>
	{
		internal XmlIO(string name, IList<string> extensions) : base(name, extensions)
		{
		}



		public		void		Save(FileInfo fileInfo, XmlChain data, FileOpenOptions option=FileOpenOptions.Backup)
		{
			Checker.ArgumentNotNull(fileInfo, 1);
			Checker.ArgumentNotNull(data, 1);

			// Option defaults to Backup; the stream is closed once the document is written.
			using (var stream = fileInfo.ToWritingStream(option))
				data.GetOwnerDocument().Save(stream);
		}

		public		XmlChain	Load(FileInfo fileInfo, XmlChain defaultValue)
		{
			return	XmlChain.LoadDocument(fileInfo);
		}
	}
}
