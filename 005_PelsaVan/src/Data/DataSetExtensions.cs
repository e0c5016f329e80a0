using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

using PelsaVan.Text;
using PelsaVan.Reflection;
using PelsaVan.Linq.Expressions;

namespace PelsaVan.Data
{
    /// <summary>
    /// <see cref="Object"/>の型に依存する機能を拡張する拡張メソッドを集めたクラスを表します。
    /// </summary>
    public static class DataSetExtensions
    {
        /// <summary>
        /// Marker compared with an assembly's product configuration in TypeMatch. Under
        /// AllowNonExistsType, any type from an assembly carrying this value matches every target.
        /// </summary>
        internal const String __temp_asm_key = "TEMPORARY ASSEMBLY";

        /// <include file="Comments/EXTRACTED_COMMENT.xml" path='Ex1/*'/>
        /// <param name="objA">比較オブジェクトA。</param>
        /// <param name="objB">比較オブジェクトB。</param>
        /// <returns>オブジェクトA、Bが同じインスタンスを指していた場合は<see cref="Boolean.True"/>。 
        /// オブジェクトAがnull参照で、オブジェクトBがnull参照ではない場合は<see cref="Boolean.False"/>。 
        /// それ以外の場合、オブジェクトAの<see cref="Object.Equals(object)"/>メソッドの結果。</returns>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public static new Boolean Equals(Object objA, Object objB)
        {
            return Object.Equals(objA, objB);
        }

        /// <include file="Comments/EXTRACTED_COMMENT.xml" path='Ex2/*'/>
        /// <param name="objA">比較オブジェクトA。</param>
        /// <param name="objB">比較オブジェクトB。</param>
        /// <returns>オブジェクトA、Bが同じインスタンスを指していた場合は<see cref="Boolean.True"/>。でなければ <see cref="Boolean.False"/>。</returns>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public static new Boolean ReferenceEquals(Object objA, Object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }

        /// <summary>
        /// <see cref="DataHead"/>のコレクションから新しい <see cref="DataHeadSet"/> オブジェクトを初期化します。
        /// </summary>
        /// <param name="heads"><see cref="DataHead"/>の集合。</param>
        /// <returns><see cref="DataHeadSet"/>。</returns>
        /// <exception cref="T:System.ArgumentNullException">
        ///			<paramref name="heads"/>がnull参照です。
        ///</exception>
        public static DataHeadSet ToDataHeadSet(this IEnumerable<DataHead> heads)
        {
            return new DataHeadSet(heads);
        }

        /// <summary>
        /// <see cref="IDataHead"/>のコレクションから新しい <see cref="DataHeadSet&lt;T&gt;"/> オブジェクトを初期化します。
        /// </summary>
        /// <typeparam name="T"><paramref name="heads"/>の要素型。</typeparam>
        /// <param name="heads"><see cref="IDataHead"/>の集合。</param>
        /// <returns><see cref="DataHeadSet&lt;T&gt;"/>。</returns>
        /// <exception cref="T:System.ArgumentNullException">
        ///			<paramref name="heads"/>がnull参照です。
        ///</exception>
        public static DataHeadSet<T> ToDataHeadSet<T>(this IEnumerable<T> heads) where T : class, IDataHead
        {
            // When T is exactly DataHead, the set is built through the non-generic DataHeadSet,
            // which runs every element through ToDataHead. The casts go through Object because the
            // compiler cannot relate DataHeadSet to DataHeadSet<T> for an open T.
            if (typeof(T) == typeof(DataHead))
                return (DataHeadSet<T>)(Object)TypeInference.ReturnAs<DataHeadSetCore>(((IEnumerable<DataHead>)(Object)heads).ToDataHeadSet());
            // For every other T the elements are kept as they are, with no conversion.
            return new DataHeadSet<T>(heads);
        }

        /// <summary>
        /// 空白文字以外の文字を含まない半角英数文字に置換する文字列を取得します。
        /// </summary>
        /// <param name="word">単語。</param>
        /// <returns>半角英数文字に置換した結果。</returns>
        public static String ToCodeWord(String word)
        {
            // An empty word maps to "_" so the caller always gets a non-empty identifier. A null
            // word throws when Length is read.
            if (word.Length == 0)
                return "_";
            // A leading digit gets an "X" prefix so the result never starts with a digit. For
            // example, "3D" becomes "X3D" before Pascal conversion.
            if (Char.IsDigit(word[0]))
                word = "X" + word;
            return (word
                .ToPascalPhrase(
                StringCompareOptions.IgnoreBlank |
                StringCompareOptions.IgnoreCase |
                StringCompareOptions.IgnoreWidth |
                StringCompareOptions.IgnoreKatakana |
                StringCompareOptions.IgnoreCircled |
                StringCompareOptions.IgnoreNonAlphanumeric));
        }

        /// <summary>
        /// Returns true if any enabled rule matches, checked left to right with short-circuiting.
        /// Exact equality always matches, whatever the options. AllowText accepts a String
        /// candidate for any target. AllowNonExistsType accepts any candidate from an assembly
        /// tagged with __temp_asm_key. DownCastable tests candidate against target. UpCastable
        /// tests the reverse direction, target against candidate. DownConvertable and UpConvertable
        /// only widen the matching DownCastable or UpCastable test and have no effect on their own.
        /// </summary>
        public static Boolean TypeMatch(Type candicate, Type target, TypeMatchingOptions options)
        {
            return candicate == target ||
                ((options & TypeMatchingOptions.AllowText) != 0 && candicate == typeof(String)) ||
                ((options & TypeMatchingOptions.AllowNonExistsType) != 0 &&
                candicate.Assembly != null && candicate.Assembly.GetProductConfiguration() == __temp_asm_key) ||
                ((options & TypeMatchingOptions.DownCastable) != 0 && candicate.IsDownCastableTo(target, (options & TypeMatchingOptions.DownConvertable) != 0)) ||
                ((options & TypeMatchingOptions.UpCastable) != 0 && target.IsDownCastableTo(candicate, (options & TypeMatchingOptions.UpConvertable) != 0));
        }

        /// <summary>
        /// ヘッダー情報を指定して、ヘッダーに登録された文字列値を取得します。
        /// </summary>
        /// <param name="header">ヘッダー情報。</param>
        /// <param name="dataHeadKeys">ヘッダー情報のキー。</param>
        /// <returns><paramref name="dataHeadKeys"/>に関連する文字列値が登録されていなかった場合null参照。</returns>
        /// <exception cref="T:System.ArgumentNullException">
        ///			<paramref name="dataHeadKeys"/>がnull参照です。
        ///</exception>
        public static String GetHeaderValue(this IDataHead header, String dataHeadKeys)
        {
            // Both arguments are checked before any lookup, so a null header fails here rather
            // than inside GetOtherHeaders.
            Checker.NotNull(header);
            Checker.ArgumentNotNull(dataHeadKeys);

            // Label and ValueType are answered from the Name and ValueType properties. Pairs
            // stored under these two keys in the other headers are therefore never returned by
            // this method.
            if (dataHeadKeys == DataHead.Keys.Label)
                return header.Name;
            if (dataHeadKeys == DataHead.Keys.ValueType)
                return header.ValueType.ToTypeString(Reflection.TypeStringFormats.None);

            var otherHeaders = header.GetOtherHeaders();
            // If several pairs share the key, the first one wins. A missing key yields the default
            // pair, whose Value is null, so both "absent" and "no other headers" return null.
            if (otherHeaders != null)
                return otherHeaders.FirstOrDefault((pair) => pair.Key == dataHeadKeys).Value;
            return null;
        }

        /// <summary>
        /// ラベルの実体型から<see cref="DataHead"/>へのキャストを試みます。
        /// </summary>
        /// <param name="core">ラベル。</param>
        /// <returns>キャストできた場合はそのインスタンス。できなかった場合は新しい<see cref="DataHead"/>のインスタンス。</returns>
        /// <exception cref="T:System.ArgumentNullException">
        ///			<paramref name="core"/>がnull参照です。
        ///</exception>
        public static DataHead ToDataHead(this IDataHead core)
        {
            Checker.ArgumentNotNull(core);

            // An existing DataHead is returned as the same instance, so changes to the result
            // affect the argument. Any other IDataHead is wrapped in a new DataHead.
            DataHead result = (core as DataHead) ?? new DataHead(core);
            return result;
        }

        /// <summary>
        /// 名前とデータ型を指定して新しい<see cref="DataHead"/>オブジェクトを初期化します。
        /// </summary>
        /// <param name="name">名前。</param>
        /// <param name="type">値のデータ型。</param>
        /// <param name="dataHeadKeysPairs">ヘッダー情報。</param>
        /// <returns><see cref="DataHead"/>オブジェクト。</returns>
        /// <exception cref="T:System.ArgumentNullException">
        ///			<paramref name="dataHeadKeysPairs"/>と<paramref name="type"/>がnull参照です。
        ///</exception>
        ///<exception cref="T:System.ArgumentException">
        ///			<paramref name="dataHeadKeysPairs"/>の要素のキーの値が<see cref="String.Empty"/>または<see cref="String.Empty"/>と等価な値です。
        ///</exception>
        public static DataHead ToDataHead(this String name, Type type, params KeyValuePair<String, String>[] dataHeadKeysPairs)
        {
            return ToDataHead(name, type, dataHeadKeysPairs.AsEnumerable());
        }

        /// <summary>
        /// 名前とデータ型を指定して新しい<see cref="DataHead"/>オブジェクトを初期化します。
        /// </summary>
        /// <param name="name">名前。</param>
        /// <param name="type">値のデータ型。</param>
        /// <param name="dataHeadKeysPairs">ヘッダー情報。</param>
        /// <returns><see cref="DataHead"/>オブジェクト。</returns>
        /// <exception cref="T:System.ArgumentNullException">
        ///			<paramref name="dataHeadKeysPairs"/>と<paramref name="type"/>がnull参照です。
        ///</exception>
        ///<exception cref="T:System.ArgumentException">
        ///			<paramref name="dataHeadKeysPairs"/>の要素のキーの値が<see cref="String.Empty"/>または<see cref="String.Empty"/>と等価な値です。
        ///</exception>
        public static DataHead ToDataHead(this String name, Type type, IEnumerable<KeyValuePair<String, String>> dataHeadKeysPairs)
        {
            return new DataHead(name, type, dataHeadKeysPairs);
        }

        /// <summary>
        /// データセット値の実装型から <see cref="DataValue&lt;T&gt;"/> へのキャストを試みます。
        /// </summary>
        /// <typeparam name="T">キャスト後の型。</typeparam>
        /// <param name="core">キャスト前の値。</param>
        /// <returns>キャストできた場合はそのインスタンス。できなかった場合は新しい<see cref="DataValue&lt;T&gt;"/>のインスタンス。</returns>
        /// <exception cref="T:System.ArgumentNullException">
        ///			<paramref name="core"/>がnull参照です。
        ///</exception>
        public static DataValue<T> ToDataValueCast<T>(this IDataValue<T> core)
        {
            Checker.ArgumentNotNull(core);

            // Same rule as ToDataHead: an existing DataValue<T> is returned as is. Use ToDataValue
            // when a separate instance is required.
            DataValue<T> result = (core as DataValue<T>) ?? new DataValue<T>(core);
            return result;
        }

        /// <summary>
        /// 別のデータセット値のインスタンスからコピーを作成します。
        /// </summary>
        /// <typeparam name="T">値の型。</typeparam>
        /// <param name="copy">コピー元。</param>
        /// <returns>コピーされたインスタンス。</returns>
        /// <exception cref="T:System.ArgumentNullException">
        ///			<paramref name="copy"/>がnull参照です。
        ///</exception>
        public static DataValue<T> ToDataValue<T>(this IDataValue<T> copy)
        {
            Checker.ArgumentNotNull(copy);

            // Always builds a new instance, even when copy is already a DataValue<T>.
            DataValue<T> result = new DataValue<T>(copy);
            return result;
        }

        /// <summary>
        /// 名前と値を指定して新しい<see cref="DataValue&lt;T&gt;"/>オブジェクトを初期化します。単位は指定しません。
        /// </summary>
        /// <typeparam name="T">値の型。</typeparam>
        /// <param name="name">名前。<paramref name="dataHeadKeysPairs"/>に<see cref="DataHead.Keys.Label"/>の値がすでに指定されている場合この値は無視し上書きされます。</param>
        /// <param name="value">値。</param>
        /// <param name="dataHeadKeysPairs">ヘッダー情報。</param>
        /// <returns>新しく構築された<see cref="DataValue&lt;T&gt;"/>インスタンス。</returns>
        public static DataValue<T> ToDataValue<T>(this String name, T value = default(T), params KeyValuePair<String, String>[] dataHeadKeysPairs)
        {
            return ToDataValue(name, value, dataHeadKeysPairs.AsEnumerable());
        }

        /// <summary>
        /// 名前と値を指定して新しい<see cref="DataValue&lt;T&gt;"/>オブジェクトを初期化します。単位は指定しません。
        /// </summary>
        /// <typeparam name="T">値の型。</typeparam>
        /// <param name="name">名前。<paramref name="dataHeadKeysPairs"/>に<see cref="DataHead.Keys.Label"/>の値がすでに指定されている場合この値は無視し上書きされます。</param>
        /// <param name="value">値。</param>
        /// <param name="dataHeadKeysPairs">ヘッダー情報。</param>
        /// <returns>新しく構築された<see cref="DataValue&lt;T&gt;"/>インスタンス。</returns>
        public static DataValue<T> ToDataValue<T>(this String name, T value, IEnumerable<KeyValuePair<String, String>> dataHeadKeysPairs)
        {
            return new DataValue<T>(name, value, dataHeadKeysPairs);
        }

        /// <summary>
        /// データセットベクトル値の実装型から <see cref="DataVector&lt;T&gt;"/> へのキャストを試みます。
        /// </summary>
        /// <typeparam name="T">値の型。</typeparam>
        /// <param name="core">キャスト前の値。</param>
        /// <returns>キャストできた場合はそのインスタンス。できなかった場合は新しい<see cref="DataVector&lt;T&gt;"/>のインスタンス。</returns>
        /// <exception cref="T:System.ArgumentNullException">
        ///			<paramref name="core"/>がnull参照です。
        ///</exception>
        public static DataVector<T> ToDataVectorCast<T>(this IDataVector<T> core)
        {
            Checker.ArgumentNotNull(core);

            // An implementation that is not a DataVector<T> is turned into a DataVectorArray<T>,
            // not a referring vector.
            DataVector<T> result = (core as DataVector<T>) ?? new DataVectorArray<T>(core);
            return result;
        }

        /// <summary>
        /// 別のデータセットベクトル値のインスタンスから <see cref="DataVector&lt;T&gt;"/> のコピーを作成します。
        /// </summary>
        /// <typeparam name="T">値の型。</typeparam>
        /// <param name="copy">コピー元。</param>
        /// <returns>コピーに使用された新しい <see cref="DataVector&lt;T&gt;"/>。</returns>
        /// <exception cref="T:System.ArgumentNullException">
        ///			<paramref name="copy"/>がnull参照です。
        ///</exception>
        public static DataVector<T> ToDataVector<T>(this IDataVector<T> copy)
        {
            Checker.ArgumentNotNull(copy);

            // Name, values and other headers are taken from the source. The result is always a
            // DataVectorArray<T>, whatever the source's concrete type.
            var tmp = copy.ToArrayCast();
            DataVectorArray<T> result = new DataVectorArray<T>(copy.Name, tmp, copy.GetOtherHeaders());
            return result;
        }

        /// <summary>
        /// 次元数を指定して、初期化された新しい <see cref="DataVector&lt;T&gt;"/> のインスタンスを構築します。各要素は <typeparamref name="T"/> の既定値です。
        /// </summary>
        /// <typeparam name="T">値の型。</typeparam>
        /// <param name="dim">次元数。</param>
        /// <param name="name">ヘッダー情報の特別なキー <see cref="DataHead.Keys.Label"/> に関連付けられる値。</param>
        /// <param name="dataHeadKeysPairs">ヘッダー情報。</param>
        /// <returns>初期化された <see cref="DataVector&lt;T&gt;"/>。</returns>
        public static DataVector<T> ToDataVector<T>(this String name, Int32 dim, IEnumerable<KeyValuePair<String, String>> dataHeadKeysPairs = null)
        {
            // Every element starts as default(T). A dim of 0 gives an empty vector, and a negative
            // dim throws at array creation.
            return ToDataVector(new T[dim], name, dataHeadKeysPairs);
        }

        /// <summary>
        /// ベクトルの元となる一次元配列の値と、ヘッダー情報を指定して、初期化された新しい <see cref="DataVector&lt;T&gt;"/> のインスタンスを構築します。
        /// </summary>
        /// <typeparam name="T">値の型。</typeparam>
        /// <param name="values">ベクトルの元となる1次元配列。</param>
        /// <param name="name">ヘッダー情報の特別なキー <see cref="DataHead.Keys.Label"/> に関連付けられる値。</param>
        /// <param name="dataHeadKeysPairs">ヘッダー情報。</param>
        /// <returns>初期化された <see cref="DataVector&lt;T&gt;"/>。</returns>
        public static DataVector<T> ToDataVector<T>(this T[] values, String name, IEnumerable<KeyValuePair<String, String>> dataHeadKeysPairs = null)
        {
            Checker.ArgumentNotNull(values);

            // The array is passed straight to the new vector together with the name and headers.
            return new DataVectorArray<T>(name, values, dataHeadKeysPairs);
        }

        /// <summary>
        /// ベクトルの元となる配列などを表すインスタンスと、ヘッダー情報を指定して、初期化された新しい <see cref="DataVector&lt;T&gt;"/> のインスタンスを構築します。
        /// </summary>
        /// <typeparam name="T">値の型。</typeparam>
        /// <param name="vector">ベクトルの元のオブジェクト。</param>
        /// <param name="name">ヘッダー情報の特別なキー <see cref="DataHead.Keys.Label"/> に関連付けられる値。</param>
        /// <param name="dataHeadKeysPairs">ヘッダー情報。</param>
        /// <returns>初期化された <see cref="DataVector&lt;T&gt;"/>。</returns>
        public static DataVector<T> ToDataVector<T>(this IVector<T> vector, String name, IEnumerable<KeyValuePair<String, String>> dataHeadKeysPairs = null)
        {
            // A vector composed over a plain array goes down the array path. Only other vectors
            // are wrapped in a DataVectorRefered<T>, which refers to the vector rather than to an
            // array taken from it.
            var composite = vector as PelsaVan.ComponentModel.IComposite<T[]>;
            if (composite != null)
                return composite.Base.ToDataVector(name, dataHeadKeysPairs);
            DataVectorRefered<T> result = new DataVectorRefered<T>(name, vector, dataHeadKeysPairs);
            return result;
        }

        /// <summary>
        /// ベクトルの元となる配列などを表すインスタンスと<see cref="IDataHead"/>のインスタンスを指定して、初期化された新しい <see cref="DataVector&lt;T&gt;"/> のインスタンスを構築します。
        /// </summary>
        /// <typeparam name="T">値の型。</typeparam>
        /// <param name="head">ヘッダー情報の複製元。</param>
        /// <param name="values">ベクトルの元となる1次元配列。</param>
        /// <returns>初期化された <see cref="DataVector&lt;T&gt;"/>。</returns>
        /// <exception cref="T:System.ArgumentNullException">
        ///			<paramref name="head"/>または<paramref name="values"/>がnull参照です。
        ///</exception>
        public static DataVector<T> ToDataVector<T>(this IDataHead head, T[] values)
        {
            // Only the name and the other headers are taken from head. Its ValueType is not passed
            // on; the element type comes from T.
            Checker.ArgumentNotNull(head);
            Checker.ArgumentNotNull(values);

            return new DataVectorArray<T>(head.Name, values, head.GetOtherHeaders());
        }

        /// <summary>
        /// ベクトルの元となる配列などを表すインスタンスと<see cref="IDataHead"/>のインスタンスを指定して、初期化された新しい <see cref="DataValue&lt;T&gt;"/> のインスタンスを構築します。
        /// </summary>
        /// <typeparam name="T">値の型。</typeparam>
        /// <param name="head">ヘッダー情報の複製元。</param>
        /// <param name="value">スカラー値。</param>
        /// <returns>初期化された <see cref="DataValue&lt;T&gt;"/>。</returns>
        /// <exception cref="T:System.ArgumentNullException">
        ///			<paramref name="head"/>がnull参照です。
        ///</exception>
        public static DataValue<T> ToDataValue<T>(this IDataHead head, T value)
        {
            // Unlike the array overload, value is not checked, so a null or default value is
            // accepted.
            Checker.ArgumentNotNull(head);

            return ToDataValue(head.Name, value, head.GetOtherHeaders());
        }

        /// <summary>
        /// <see cref="IVector&lt;TOrigine&gt;"/>の各要素を<paramref name="converter"/>で変形し、得られる結果の<see cref="DataVector&lt;T&gt;"/>を返します。
        /// </summary>
        /// <typeparam name="TOrigine">クエリとなるベクトルの要素。</typeparam>
        /// <typeparam name="T">ターゲットとなるベクトルの要素。</typeparam>
        /// <param name="vector">変形する <see cref="IVector&lt;TOrigine&gt;"/>。</param>
        /// <param name="converter">変形方法。</param>
        /// <returns>変形された <see cref="DataVector&lt;T&gt;"/>。</returns>
        /// <exception cref="T:System.ArgumentNullException">
        ///			<paramref name="converter"/>がnull参照です。
        ///</exception>
        public static DataVector<T> SelectToDataVector<TOrigine, T>(this IVector<TOrigine> vector, System.Linq.Expressions.Expression<Func<TOrigine, Int32, T>> converter)
        {
            Checker.NotNull(vector);
            Checker.ArgumentNotNull(converter);
            // Only a vector that is also an IDataHead has its name used in the formula. Otherwise
            // the lambda's own parameter name stays.
            var source = vector as IDataHead;
            if(source != null)
            {
                // The first lambda parameter, the element, is replaced by a parameter of the same
                // type named after the source. The formula text built from the body then shows the
                // source's name instead of the lambda's parameter name.
                var param = converter.Parameters.First();
                converter = converter.Replace(param, System.Linq.Expressions.Expression.Parameter(param.Type, source.Name)) as System.Linq.Expressions.Expression<Func<TOrigine, Int32, T>>;
            }
            // The converter is compiled once, and no reverse conversion is passed (null), so the
            // result is computed one way only. The label comes from the body's formulation text,
            // and no other headers are set.
            DataVector<T> result = ((IVector<T>)PelsaVan.Numerics.Matrixs.SelectToVector(vector, converter.Compile(), (Func<T, Int32, TOrigine>)null))
                .ToDataVector(converter.Body.ToFormulationText(), (IEnumerable<KeyValuePair<String, String>>)null);
            return result;
        }

        /// <summary>
        /// Returns the items except every one equal to <paramref name="item"/>.
        /// </summary>
        internal static IEnumerable<T> Except<T>(this IEnumerable<T> items, T item)
        {
            return items.Where(each => !EqualityComparer<T>.Default.Equals(each, item));
        }

        /// <summary>
        /// Returns the public static field of <paramref name="type"/> that holds a value of the type
        /// itself, or null when it has none.
        /// </summary>
        internal static System.Reflection.FieldInfo GetFieldInfo(this Type type)
        {
            return type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).FirstOrDefault(field => field.FieldType == type);
        }

        /// <summary>
        /// 単位を示すキーと値の組を作成します。
        /// </summary>
        /// <typeparam name="T">値の型。</typeparam>
        /// <param name="key">ラベルの特別なキー。</param>
        /// <param name="value">値。</param>
        /// <returns>キーと値の組。</returns>
        public static KeyValuePair<String, T> Unit<T>(this DataHeadKeys key, T value)
        {
            // Pairs value with the Unit key string of this key set. The helpers below differ only
            // in which key they use.
            return TypeInference.Cash<T>(value).WithKey(key.Unit);
        }

        /// <summary>
        /// 例外値を示すキーと値の組を作成します。
        /// </summary>
        /// <typeparam name="T">値の型。</typeparam>
        /// <param name="key">ラベルの特別なキー。</param>
        /// <param name="value">値。</param>
        /// <returns>キーと値の組。</returns>
        public static KeyValuePair<String, T> Exception<T>(this DataHeadKeys key, T value)
        {
            return TypeInference.Cash<T>(value).WithKey(key.Exception);
        }

        /// <summary>
        /// 例外値のテキストを示すキーと値の組を作成します。
        /// </summary>
        /// <typeparam name="T">値の型。</typeparam>
        /// <param name="key">ラベルの特別なキー。</param>
        /// <param name="value">値。</param>
        /// <returns>キーと値の組。</returns>
        public static KeyValuePair<String, T> ExceptionText<T>(this DataHeadKeys key, T value)
        {
            return TypeInference.Cash<T>(value).WithKey(key.ExceptionText);
        }

        /// <summary>
        /// 変換器を示すキーと値の組を作成します。
        /// </summary>
        /// <typeparam name="T">値の型。</typeparam>
        /// <param name="key">ラベルの特別なキー。</param>
        /// <param name="value">値。</param>
        /// <returns>キーと値の組。</returns>
        public static KeyValuePair<String, T> Converter<T>(this DataHeadKeys key, T value)
        {
            return TypeInference.Cash<T>(value).WithKey(key.Converter);
        }

        /// <summary>
        /// テキスト変換方法を示すキーと値の組を作成します。
        /// </summary>
        /// <typeparam name="T">値の型。</typeparam>
        /// <param name="key">ラベルの特別なキー。</param>
        /// <param name="value">値。</param>
        /// <returns>キーと値の組。</returns>
        public static KeyValuePair<String, T> TextConvertMode<T>(this DataHeadKeys key, T value)
        {
            return TypeInference.Cash<T>(value).WithKey(key.TextConvertMode);
        }

        /// <summary>
        /// 値変換方法を示すキーと値の組を作成します。
        /// </summary>
        /// <typeparam name="T">値の型。</typeparam>
        /// <param name="key">ラベルの特別なキー。</param>
        /// <param name="value">値。</param>
        /// <returns>キーと値の組。</returns>
        public static KeyValuePair<String, T> ValueConvertMode<T>(this DataHeadKeys key, T value)
        {
            return TypeInference.Cash<T>(value).WithKey(key.ValueConvertMode);
        }
    }
}
