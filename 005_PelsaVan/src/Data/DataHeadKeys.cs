using System;

using PelsaVan.Runtime.Serialization;
using PelsaVan.ComponentModel;
using PelsaVan.Text;

namespace PelsaVan.Data
{
    /// <summary>
    /// <see cref="IDataHead"/>に対して定められた値を示す特別なキーを表すクラスを示します。
    /// </summary>
    [Serializable]
    public class DataHeadKeys : StaticSerializableResource<DataHeadKeys>
    {
        /// <summary>
        /// 取得したヘッダー値は <see cref="IDataHead.Name"/> であることを示す定数を取得します。
        /// </summary>
        public readonly String Label = "LABEL";

        /// <summary>
        /// 取得したヘッダー値は <see cref="IDataValue&lt;System.String&gt;.Value"/>、あるいは同等の値へのSNSCCに基づくシンプルな式で算出された値であることを示す定数を取得します。スカラー値専用です。
        /// </summary>
        public readonly String Exception = "EXCEPTION VALUE";

        /// <summary>
        /// 取得したヘッダーこそ例外値を指定またはこのインスタンス解釈するヘッダー値であることを示す定数を取得します。
        /// </summary>
        public readonly String ExceptionText = "EXCEPTION TEXT";

        /// <summary>
        /// 取得したヘッダー値は、存在したことがその <see cref="IDataHead"/> を読み取り専用として扱い、さもなければ値の代入機能を有していることを示す定数を取得します。スカラー値に対しては使用できません。
        /// </summary>
        public readonly String ValueSetter = "VALUE SETTER";

        /// <summary>
        /// 取得したヘッダー値は、値の型を文字列で示していることを示す定数を取得します。ペアとして設定された場合、<see cref="IDataHead.ValueType"/>によって得られた値が、全て空白文字を赴き除いた空の場合にたのみ、破棄されます。
        /// </summary>
        public readonly String ValueType = "VALUE TYPE";

        /// <summary>
        /// 取得したヘッダー値は、値から文字列への変換方法を示していることを示す定数を取得します。
        /// </summary>
        public readonly String ValueConvertMode = "VALUE CONVERT MODE";

        /// <summary>
        /// 取得したヘッダー値は、値から<see cref="PelsaVan.ComponentModel.IVariableValueSource"/>の取得が可能であることを示す定数を取得します。スカラー値に対しては使用できません。
        /// </summary>
        public readonly String TextConvertMode = "TEXT CONVERT MODE";

        /// <summary>
        /// 取得したヘッダー値は、値の単位の文字列表現であることを示す定数を取得します。軸に対し使用できる場合表示に使用されます。
        /// </summary>
        public readonly String Unit = "UNIT";

        /// <summary>
        /// 取得したヘッダー値は、テキスト値から変数値を取得する際の既定の変換器の文字列表現であることを示す定数を取得します。<see cref="TextConvertMode"/>が存在する場合のみ取得されます。
        /// </summary>
        public readonly String Converter = "VALUE CONVERTER";

        /// <summary>
        /// 取得したヘッダー値は、軸の既定値一覧に存在しない整数値を含んだ場合の、新しく取得された値の項目の表示値の変数フォーマットです。
        /// </summary>
        public readonly String IntegerValue = "INTEGER VALUE*";

        /// <summary>
        /// 取得したヘッダー値は、軸の既定値一覧に存在しない実数値を含んだ場合の、新しく取得された値の項目の表示値の変数フォーマットです。
        /// </summary>
        public readonly String RealValue = "REAL VALUE*";

        /// <summary>
        /// 取得したヘッダー値は、描画領域内でのデータセットが取りうる最大値であることを示す値の変数フォーマットです。
        /// </summary>
        public readonly String AxialMaximumValue = "MAXIMUM VALUE";

        /// <summary>
        /// 取得したヘッダー値は、描画領域内でのデータセットが取りうる最小値であることを示す値の変数フォーマットです。
        /// </summary>
        public readonly String AxialMinimumValue = "MINIMUM VALUE";

        /// <summary>
        /// 取得したヘッダー値は、軸を印としてその縁に表示する値の、間隔をピクセルで示す値の変数フォーマットです。
        /// </summary>
        public readonly String AxialIntervalLabel = "LAVEL INTERVAL VALUE";

        /// <summary>
        /// 取得したヘッダー値は、軸での主要目盛りを決定する倍数、間隔をピクセルで示す値の変数フォーマットです。
        /// </summary>
        public readonly String AxialIntervalScale = "INTERVAL SCALE VALUE";

        /// <summary>
        /// 取得したヘッダー値は、グラフィック上での描画を省略する間隔をピクセルで示す値の変数フォーマットです。
        /// </summary>
        public readonly String AxialIntervalMain = "INTERVAL MAIN VALUE";

        /// <summary>
        /// 取得したヘッダー値は、軸に横線として等価な目印を引く際の等値の変数フォーマットでする。
        /// </summary>
        public readonly String AxialCross = "AXI CROSS";

        /// <summary>
        /// 取得したヘッダー値は、軸の動作基準を定める値の変数フォーマットです。
        /// </summary>
        public readonly String AxialOptions = "AXI OPTIONS";
    }
}
