using System.IO;

namespace PelsaVan.IO
{
    /// <summary>
    /// データファイルの保存や読み込みに関するオプションです。
    /// </summary>
    [System.Flags]
    public enum FileOpenOptions
    {
        //基本機能1.選択
        /// <summary>
        /// 選択機能です。
        /// </summary>
        Select = 0,
        //基本機能2.読込
        /// <summary>
        /// 読込機能です。
        /// </summary>
        Load = 0,
        //基本機能3.保存
        /// <summary>
        /// 保存機能です。
        /// </summary>
        Save = 0b01,
        //基本機能4.上書
        /// <summary>
        /// 上書保存機能です。
        /// </summary>
        Override = 0b11,
        //サブ機能1.新規
        /// <summary>
        /// 新規保存機能です。
        /// </summary>
        New = 0b101,
        //サブ機能2.追加
        /// <summary>
        /// 追記保存機能です。
        /// </summary>
        Add = 0b1001,
        //サブ機能3.名前変更
        /// <summary>
        /// 名前を変更して保存機能です。
        /// </summary>
        ChangeName = 0b1_0001,
        //サブ機能4.バックアップ
        /// <summary>
        /// ファイル名にバックアップ日付を付記して保存機能です。
        /// </summary>
        Backup = 0b10_0001,
        
        //前回アクセス
        /// <summary>
        /// 前回選択状態の再現機能です。
        /// </summary>
        SelectLastAccess = 0b1_0000_0000,
        /// <summary>
        /// 前回選択状態の再現機能です。
        /// </summary>
        SelectDefault = SelectLastAccess,
        /// <summary>
        /// バックアップファイルを標準で保存機能です。
        /// </summary>
        SaveDefault = Backup,
        /// <summary>
        /// バックアップファイルを標準で保存機能です。
        /// </summary>
        Backup2 = Backup,
        /// <summary>
        /// 基本機能 (選択・読込・保存・上書) を示すビットです。
        /// </summary>
        OperationDefault = 0b11,
        /// <summary>
        /// 書込機能 (保存・上書) を示すビットです。
        /// </summary>
        Write = OperationDefault,

        /// <summary>
        /// ファイルを探して選択する機能です。
        /// </summary>
        SearchFile = 0b10_0000_0000,
        /// <summary>
        /// 他のプロセスの書込を禁止する機能です。
        /// </summary>
        LockingOthers = 0b100_0000_0000,
        /// <summary>
        /// 完了まで開いたままにする機能です。
        /// </summary>
        KeepUntilDone = 0b1000_0000_0000,
        /// <summary>
        /// 新規ファイルの作成を許す機能です。
        /// </summary>
        AllowNewFile = 0b1_0000_0000_0000,
    }

    /// <summary>
    /// <see cref="byte"/>配列表現出来る型を示します。
    /// </summary>
    public interface IByteConvertible
    {
        /// <summary>
        /// <see cref="byte"/>配列に変換します。
        /// </summary>
        /// <param name="dataContainer">変換格納先。</param>
        void SaveData(PelsaVan.Collections.Generic.ISequenceSetter<byte> dataContainer);
        /// <summary>
        /// <see cref="byte"/>配列から変換します。
        /// </summary>
        /// <param name="dataContainer">変換元。</param>
        void LoadData(PelsaVan.Collections.Generic.ISequenceCollection<byte> dataContainer);
    }

    /// <summary>
    /// データファイルの保存や読み込みを実行します。
    /// </summary>
    /// <typeparam name="T">データの種類。</typeparam>
    public interface IFileIO<T> : IFileKind
    {
        /// <summary>
        /// ファイルにデータを保存します。
        /// </summary>
        /// <param name="fileInfo">保存先。</param>
        /// <param name="data">保存データ。</param>
        /// <param name="option">ファイルの保存方式。</param>
        void Save(FileInfo fileInfo, T data, FileOpenOptions option = FileOpenOptions.Backup);
        /// <summary>
        /// ファイルからデータを読み込みます。
        /// </summary>
        /// <param name="fileInfo">読込先。</param>
        /// <param name="defaultValue">読込失敗時の初期値。</param>
        /// <returns></returns>
        T Load(FileInfo fileInfo, T defaultValue = default(T));
    }

    /// <summary>
    /// データファイルの種類を示します。
    /// </summary>
    public interface IFileKind
    {
        /// <summary>
        /// ファイル名を取得します。
        /// </summary>
        string Name { get; }
        /// <summary>
        /// 標準拡張子を取得します。
        /// </summary>
        string DefaultExtension { get; }
        /// <summary>
        /// 使用可能拡張子群です。
        /// </summary>
        System.Collections.Generic.IEnumerable<string> Extensions { get; }
    }

    /// <summary>
    /// テキストファイルの種類を示します。
    /// </summary>
    public interface ITextIO : IFileIO<System.Collections.Generic.IEnumerable<string>>, IFileKind, PelsaVan.ComponentModel.IComposite<IFileIO<string>>
    {
        /// <summary>
        /// エンコードを取得または、設定します。
        /// </summary>
        System.Text.Encoding Encoding { get; set; }
    }
    /// <summary>
    /// テキストファイルにフォーマットされた値ファイルを示します。
    /// </summary>
    public interface ITextValueIO : IFileIO<System.Collections.Generic.IEnumerable<string[]>>, IFileKind, PelsaVan.ComponentModel.IComposite<ITextIO>
    {
        /// <summary>
        /// 保存される時の<see cref="TableWriter"/>を生成します。
        /// </summary>
        /// <param name="baseWriter">文字列を書き込む先。</param>
        /// <returns>初期化された<see cref="TableWriter"/>。</returns>
        TableWriter MakeWriter(System.IO.TextWriter baseWriter);
        /// <summary>
        /// <see cref="IEnumerable<string>"/>から<see cref="IEnumerable<string[]>"/>に分割します。
        /// </summary>
        /// <param name="lines">分割するデータ群。</param>
        /// <returns>分割致し値データ群。</returns>
        System.Collections.Generic.IEnumerable<string[]> Sprit(System.Collections.Generic.IEnumerable<string> lines);
    }
}
