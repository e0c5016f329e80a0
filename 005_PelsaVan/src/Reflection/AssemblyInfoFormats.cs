using System;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// アセンブリ情報として書き込む項目を表します。
    /// </summary>
    [Flags]
    public enum AssemblyInfoFormats
    {
        /// <summary>製品名とバージョン (メジャー.マイナー)。</summary>
        Default = 0,
        /// <summary>バージョンをすべての桁で書きます。</summary>
        VersionFull = 1,
        /// <summary>著作権表示を書きます。</summary>
        CopyRight = 2,
        /// <summary>会社名、説明、構成、ファイル名などすべての情報を書きます。</summary>
        AllInformation = 4,
        /// <summary>アセンブリの場所を書きます。</summary>
        Link = 8,
        /// <summary>項目ごとに改行します。</summary>
        LineInformations = 16,
    }
}
