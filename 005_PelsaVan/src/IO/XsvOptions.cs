using System;

namespace PelsaVan.IO
{
	/// <summary>
	/// Xsvのオプションです。
	/// </summary>
	[Flags]
	public enum XsvOptions
	{
		/// 基本形です。
		Simple = 0,
		/// Encloseの代わりに<see cref="DataFormatCatcher"/>を用いて整形をします。
		Catcher = (int)TextWriterOptions.ValueCatcher,
		/// 複数行値の整形を行いません。
		MultiLine = (int)TextWriterOptions.ValueMultiLine,
		/// 拡張子を.txtにします。
		ExtensionIsTxt = (int)TextWriterOptions.XsvSeparatorSpace,
	}
}
