/*
 * Finds columns in an abstract, ordered set of column heads and writes C# source for a class that
 * holds one field per column. The lookup methods pair each head from Cast with its position and
 * optionally narrow the list by element type, predicate or value type. A label is then resolved
 * through a positional reading of the label, exact name equality and, for MatchIndexOf, a fuzzy
 * best match. The IndexOf overloads use a caller-given string comparer instead of fuzzy matching.
 * WriteClassCode turns the heads into member descriptions and drives a ClrCodeBuilder to emit
 * namespaces, enums, fields, a constructor, equality members and ToString. Derived types supply
 * Cast, GetItemCore and ColumnCount, whose positions must agree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Numerics;
using System.Reflection;
using PelsaVan.ComponentModel;
using PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.IO;
using static PelsaVan.IO.RecordSet;
using hb = PelsaVan.Data.ClassMember;
using PelsaVan.Numerics;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.Data
{
    /// <summary>テーブルの各列が各列の情報を保持するメソッドなどを保有したクラスのインスタンスのコレクションを表します。</summary>
    [Serializable]
    public abstract class DataHeadSetCore : NonElement
    {
        /// <summary>
        /// Internal, so only types in this assembly can derive from the set and supply Cast,
        /// GetItemCore and ColumnCount.
        /// </summary>
        internal DataHeadSetCore()
        {
        }

        /// <summary>指定した列情報と一致する情報を持つ列要素を検索します。</summary>
        /// <typeparam name="TResult">返される型を指定します。</typeparam>
        /// <param name="head">検索対象とする要素の情報です。</param>
        /// <param name="options">型フィルタを指定します。既定値は <see cref="TypeMatchingOptions.None"/> です。</param>
        /// <returns>検索対象と一致した最初の要素に関連付けられた情報を返します。</returns>
        /// <exception cref="ArgumentNullException"/>
        public TResult MatchOf<TResult>(IDataHead head, TypeMatchingOptions options = TypeMatchingOptions.None)
        {
            // Only the head's Name and ValueType are passed on, so a head whose ValueType is null
            // matches by name alone.
            Checker.ArgumentNotNull(head, 1, null);

            var result = this.MatchOf<TResult>(head.Name, head.ValueType, options);
            return result;
        }

        /// <summary>指定したラベルと一致するラベルを持つ列要素を検索します。</summary>
        /// <typeparam name="TResult">返される型を指定します。</typeparam>
        /// <param name="label">検索対象とする要素のラベルです。</param>
        /// <param name="type">型フィルタを指定します。省略した場合はフィルタをかけません。</param>
        /// <param name="options">型フィルタを指定します。既定値は <see cref="TypeMatchingOptions.None"/> です。</param>
        /// <returns>検索対象と一致した最初の要素に関連付けられた情報を返します。</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        /// <exception cref="ArgumentException"/>
        public TResult MatchOf<TResult>(object label, Type type = null, TypeMatchingOptions options = TypeMatchingOptions.None)
        {
            // The predicate is left null here, so the TResult element filter, the optional type
            // filter and the label alone decide the index.
            var index = this.MatchIndexOf<TResult>(label, type, options);

            if (index < 0)
            {
                // No match returns default(TResult), which is null for reference types.
                return default;
            }

            // The index is a position in Cast, so this relies on GetItemCore returning the head at
            // that same position.
            var head = this.GetItemCore(index);

            // The cast through object is a runtime conversion; it succeeds because the candidate
            // filter kept only elements that are TResult.
            return (TResult)(object)head;
        }

        /// <summary>指定したラベルと一致するラベルを持つ列要素を検索します。</summary>
        /// <typeparam name="TResult">返される型を指定します。</typeparam>
        /// <param name="label">検索対象とする要素のラベルです。</param>
        /// <param name="type">型フィルタを指定します。省略した場合はフィルタをかけません。</param>
        /// <param name="options">型フィルタを指定します。既定値は <see cref="TypeMatchingOptions.None"/> です。</param>
        /// <param name="predicate">検索する要素が満たす条件を定義する惹起を指定します。省略した場合はすべて条件を認めます。</param>
        /// <returns>検索対象と一致した最初の要素が格納されるインデックスを返します。一致する要素が存在しない場合は -1 を返します。</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        /// <exception cref="ArgumentException"/>
        public int MatchIndexOf<TResult>(object label, Type type = null, TypeMatchingOptions options = TypeMatchingOptions.None, Predicate<TResult> predicate = null)
        {
            // Indexed is applied before any filtering, so each candidate keeps its position in the
            // whole Cast sequence and the returned index stays valid for GetItemCore after heads
            // are dropped.
            var candidate = this.Cast.Indexed().Where(head => head.Element is TResult);

            if (predicate != null)
            {
                // The predicate only sees elements already known to be TResult, so its cast cannot
                // fail.
                candidate = candidate.Where(head => predicate((TResult)(object)head.Element));
            }

            if (type != null)
            {
                // A null type skips value-type filtering entirely; otherwise TypeMatch compares
                // each head's value type with it under options.
                candidate = candidate.Where(cand => DataSetExtensions.TypeMatch(cand.Element.ValueType, type, options));
            }

            // Materialized to an array because MatchIndexOfCore walks the candidates several
            // times.
            var result = MatchIndexOfCore(label, candidate.ToArray());

            return result;
        }

        /// <summary>指定したラベルと一致するラベルを持つ列要素を検索します。</summary>
        /// <param name="label">検索対象とする要素のラベルです。</param>
        /// <param name="type">型フィルタを指定します。省略した場合はフィルタをかけません。</param>
        /// <param name="options">型フィルタを指定します。既定値は <see cref="TypeMatchingOptions.None"/> です。</param>
        /// <returns>検索対象と一致した最初の要素が格納されるインデックスを返します。一致する要素が存在しない場合は -1 を返します。</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        /// <exception cref="ArgumentException"/>
        public int MatchIndexOf(object label, Type type = null, TypeMatchingOptions options = TypeMatchingOptions.None)
        {
            // Same pipeline as the generic overload without the element-type and predicate
            // filters, so every head starts as a candidate.
            IEnumerable<Indexed<IDataHead>> candidate = this.Cast.Indexed();

            if (type != null)
            {
                candidate = candidate.Where(cand => DataSetExtensions.TypeMatch(cand.Element.ValueType, type, options));
            }

            var result = MatchIndexOfCore(label, candidate.ToArray());

            return result;
        }

        /// <summary>
        /// Resolves a label against pre-filtered candidates and returns a position in Cast, or -1.
        /// </summary>
        private static int MatchIndexOfCore(object label, Indexed<IDataHead>[] candicate)
        {
            // The label checks run before the empty-list check, so a null or blank label throws
            // even when nothing could match.
            Checker.ArgumentNotNull(label, 3, null);

            // Any object is accepted as a label; its ToString text is what names are compared
            // with, so a numeric label also matches a column named by its digits.
            var label_text = label.ToString();

            Checker.ArgumentTrue(!string.IsNullOrWhiteSpace(label_text), 3, null);

            // An empty candidate list, whether from an empty set or from filters removing
            // everything, returns -1 without positional or fuzzy matching.
            if (candicate.Length == 0)
            {
                return -1;
            }

            // A positional reading of the label, for example int 2 or char 'C', both giving 2, is
            // kept only if that position survived the filters.
            var special_match_index = SpecialMatchIndex(label);

            if (0 <= special_match_index && !candicate.SelectIndex().Contains(special_match_index))
            {
                special_match_index = -1;
            }

            // Exact, case-sensitive ordinal name matches. Example: label int 2 with columns named
            // "2", "x", "y" gives special index 2, but exactly one column is named "2", so the
            // next step replaces it with 0.
            var span_senpai_qoh = candicate.Where(head => head.Element.Name == label_text).SelectIndex();

            // A single exact name match overrides the positional reading; with no positional
            // reading the first exact match, or -1, is taken; with two or more exact matches a
            // valid positional index wins.
            if (span_senpai_qoh.Count() == 1 || special_match_index < 0)
            {
                special_match_index = span_senpai_qoh.FirstOrDefault(-1);
            }

            if (special_match_index >= 0)
            {
                return special_match_index;
            }

            // The fuzzy fallback runs only when neither a position nor an exact name matched;
            // BestMatch ranks the candidates by Name against the label text.
            var match_candicate = candicate.BestMatch(label_text, head => head.Element.Name, StringCompareOptions.DefaultAlgolism);

            // The key describes how close the best candidate is; a result marked absolutely
            // different counts as no match.
            if (match_candicate.Key.IsAbsolutelyDifferent)
            {
                return -1;
            }
            else
            {
                // Value is the winning Indexed pair, so its Index is the position in Cast.
                return match_candicate.Value.Index;
            }
        }

        /// <summary>
        /// Reads a label as a zero-based column position and returns -1 when the label has no
        /// positional meaning.
        /// </summary>
        protected static int SpecialMatchIndex(object label)
        {
            int result = -1;

            var label_type = label.GetType();

            // Because && binds tighter than ||, the enum case needs all three conditions: an int
            // underlying type and a LabelIndexesAttribute declared on the enum itself. Byte, int
            // and long are accepted directly.
            if (label_type.IsEnum && label_type.GetEnumUnderlyingType() == typeof(int) && label_type.GetCustomAttributes(typeof(LabelIndexesAttribute), false).Any() || label_type == typeof(byte) || label_type == typeof(int) || label_type == typeof(long))
            {
                // Negative numbers come through unchanged and every caller treats them as no
                // position; a long outside the int range makes Convert.ToInt32 throw
                // OverflowException.
                result = Convert.ToInt32(label);
            }
            else if (label_type == typeof(char))
            {
                // The ranges are disjoint, so at most one yields a non-negative offset; a
                // character outside all of them gives -1.
                result = ToIndexCore((char)label).Where(i => i >= 0).FirstOrDefault(-1);
            }

            return result;
        }

        /// <summary>
        /// Yields one offset per character range lazily, so the caller's FirstOrDefault stops at
        /// the first hit.
        /// </summary>
        private static IEnumerable<int> ToIndexCore(char c)
        {
            yield return ToIndexCore(c, 'A', 'Z');
            yield return ToIndexCore(c, 'a', 'z');
            yield return ToIndexCore(c, '0', '9');
            yield return ToIndexCore(c, 'ａ', 'ｚ');
            yield return ToIndexCore(c, 'Ａ', 'Ｚ');
            yield return ToIndexCore(c, 'α', 'ω');
            yield return ToIndexCore(c, 'Α', 'Ω');
            yield return ToIndexCore(c, '１', '９');
            yield return ToIndexCore(c, 'Ⅰ', 'Ⅹ');
            yield return ToIndexCore(c, 'ⅰ', 'ⅹ');
            yield return ToIndexCore(c, 'あ', 'ん');
            yield return ToIndexCore(c, 'ア', 'ン');
            yield return ToIndexCore(c, '①', '⑳');
        }

        private static int ToIndexCore(char c, char begin, char end)
        {
            if (begin <= c && c <= end)
            {
                // The offset is the code-unit distance from the range's first character, e.g. 'C'
                // - 'A' = 2 and 'γ' - 'α' = 2.
                return c - begin;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>指定したラベルと一致するラベルを持つ列要素を検索します。</summary>
        /// <param name="label">検索対象とする要素のラベルです。</param>
        /// <param name="type">型フィルタを指定します。</param>
        /// <param name="comparer">ラベル文字列の比較に使用する比較機能を定義するメソッドが実装されたオブジェクトを指定します。</param>
        /// <param name="options">型フィルタを指定します。既定値は <see cref="TypeMatchingOptions.None"/> です。</param>
        /// <returns>検索対象と一致した最初の要素が格納されるインデックスを返します。一致する要素が存在しない場合は -1 を返します。</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        /// <exception cref="ArgumentException"/>
        public int IndexOf(object label, Type type, IEqualityComparer<string> comparer, TypeMatchingOptions options = TypeMatchingOptions.None)
        {
            // Unlike MatchIndexOf, type is required here and there is no fuzzy fallback; the label
            // is checked first, so a null label throws before comparer or type is examined.
            Checker.ArgumentNotNull(label, 1, null);

            var label_text = label.ToString();

            Checker.ArgumentTrue(!string.IsNullOrWhiteSpace(label_text), 1, null);
            Checker.ArgumentNotNull(comparer, 1, null);
            Checker.ArgumentNotNull(type, 1, null);

            var special_match_index = SpecialMatchIndex(label);

            // A positional label wins over every name whenever it is below ColumnCount and that
            // column's value type matches; it is bounded by ColumnCount rather than by filtered
            // positions. Example: label 1 with a matching second column returns 1 even if another
            // column is named "1".
            if (0 <= special_match_index && special_match_index < this.ColumnCount && DataSetExtensions.TypeMatch(this.GetItemCore(special_match_index).ValueType, type, options))
            {
                return special_match_index;
            }

            // comaparerを使った比較によって見付けた列要素に格納されたインデックス値を返します。
            var result = this.Cast.Indexed()
                                  .Where(head => DataSetExtensions.TypeMatch(head.Element.ValueType, type, options))
                                  .Where(head => comparer.Equals(label_text, head.Element.Name))
                                  .SelectIndex()
                                  .FirstOrDefault(-1);

            // The first column in Cast order that passes both the type test and the comparer, or
            // -1 when none does.
            return result;
        }

        /// <summary>指定したラベルと一致するラベルを持つ列要素を検索します。</summary>
        /// <param name="label">検索対象とする要素のラベルです。</param>
        /// <param name="comparer">ラベル文字列の比較に使用する比較機能を定義するメソッドが実装されたオブジェクトを指定します。</param>
        /// <returns>検索対象と一致した最初の要素が格納されるインデックスを返します。一致する要素が存在しない場合は -1 を返します。</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        /// <exception cref="ArgumentException"/>
        public int IndexOf(object label, IEqualityComparer<string> comparer)
        {
            // Same checks as the typed overload, but without any value-type test.
            Checker.ArgumentNotNull(label, 1, null);

            var label_text = label.ToString();

            Checker.ArgumentTrue(!string.IsNullOrWhiteSpace(label_text), 1, null);
            Checker.ArgumentNotNull(comparer, 1, null);

            var special_match_index = SpecialMatchIndex(label);

            // Any positional label inside the column range is returned without looking at names.
            if (0 <= special_match_index && special_match_index < this.ColumnCount)
            {
                return special_match_index;
            }

            var result = this.Cast.Indexed()
                                  .Where(head => comparer.Equals(label_text, head.Element.Name))
                                  .SelectIndex()
                                  .FirstOrDefault(-1);

            return result;
        }

        /// <summary>見出し情報を保持する型のソースコードを書き込みます。</summary>
        /// <param name="builder">ソースコードのシーケンスを保持するオブジェクトを指定します。</param>
        /// <param name="name">型名を指定します。</param>
        /// <param name="record">行要素としての型を書き込む場合は <c>true</c> を、そうでない場合は <c>false</c> を指定します。</param>
        /// <exception cref="ArgumentNullException"/>
        public void WriteClassCode(ClrCodeBuilder builder, string name, bool record = false)
        {
            Checker.ArgumentNotNull(builder, 1, null);
            Checker.ArgumentNotNull(name, 1, null);

            // The type is defined in the PelsaVan namespace, with its name turned into a code word
            // by ToCodeWord and the open generic definition of DynamicCandicate<> in its type
            // list.
            var new_class = ModuleInfo.DefineType("PelsaVan", DataSetExtensions.ToCodeWord(name), new[] { typeof(DynamicCandicate<DataTableCore>).GetGenericTypeDefinition() });

            // Writing then proceeds exactly as for a caller-supplied Type.
            this.WriteClassCode(builder, new_class, record);
        }

        /// <summary>見出し情報を保持する型のソースコードを書き込みます。</summary>
        /// <param name="builder">ソースコードのシーケンスを保持するオブジェクトを指定します。</param>
        /// <param name="newClass">書き込む新規の型を指定します。</param>
        /// <param name="record">行要素としての型を書き込む場合は <c>true</c> を、そうでない場合は <c>false</c> を指定します。</param>
        /// <exception cref="ArgumentNullException"/>
        public void WriteClassCode(ClrCodeBuilder builder, Type newClass, bool record = false)
        {
            Checker.ArgumentNotNull(builder, 1, null);
            Checker.ArgumentNotNull(newClass, 1, null);

            var head_set = this.Cast;
            if (record)
            {
                // In record mode an extra head named Record of type Record is appended before
                // filtering, so it becomes one more member.
                head_set = head_set.ConcatItem(DataSetExtensions.ToDataHead("Record", typeof(Record)));
            }

            // 不正な名前や重複した名前を破棄し、さらに不正な型を持つ物を破棄して、それ以外で新規クラスに登録するメンバー名と一致するクラス名を破棄して、引数として渡されるフィールドでない見出し情報を持つ物を破棄して、フィールド名を持たない物を破棄し、型、ラベル、ラベル文字列、属性値、フィールド名、フィールド、値の順序でタプルにし、さらに空白ラベルのタプルを破棄した物。
            var members = head_set.Distinct(col => col.Name)
                                  .Where(col => col.ValueType != null && DataSetExtensions.ToCodeWord(col.Name) != newClass.Name)
                                  .Where(col => col.ValueType.IsPublicAccessLevel() || col.ValueType.IsEnum && col.ValueType.IsUnknown())
                                  .Select(col => col.ValueType.IsNestedPublic ? hb.Create(col.ValueType, col.ValueType.GetFieldInfo(), (PropertyInfo)null, (ParameterInfo)null, col.Name, (FieldInfo)null, col.InitialValue) : hb.Create(col.ValueType, (FieldInfo)null, (PropertyInfo)null, (ParameterInfo)null, DataSetExtensions.ToCodeWord(col.Name), CodeBuilderCore.ToFieldName(col.Name), col.InitialValue))
                                  .Where(col => col.Property.Name.Length > 0 && col.Argument.Name.Length > 0)
                                  .ToArray();

            // 引数化するフィールド情報を作成する。
            var ctor = newClass.DefineConstructor(MethodAttributes.Public, record ? new ParameterInfo[0] : members.Select(col => col.Argument).ToArray());

            // Enum members whose type IsUnknown are collected so their definitions can be emitted
            // ahead of the class.
            var enums = members.Where(col => col.ValueType.IsEnum && col.ValueType.IsUnknown());

            // 名前空間の定義を作成する。
            builder.AddNamespace(members.Select(col => col.ValueType).ConcatItem(newClass.GetInterfaces()).ConcatItem(newClass.BaseType).Select(type => type.Namespace).Except(newClass.Namespace).ToArray());
            // Called after AddNamespace so the using directives cover the namespaces of member
            // types, interfaces and the base type, minus the class's own.
            builder.UsingNamespace();

            // 簡易アセンブリ属性を作成する。
            builder.NextItem("[assembly: System.Reflection.AssemblyConfiguration(\"TEMPORARY ASSEMBLY\")]")
                   .EndDefinition();

            // 平挙型を作成する。
            foreach (var type in enums.Where(col => col.ValueType.IsPublic))
            {
                // Only public enum types get a definition here, even though non-public unknown
                // enums also passed the member filter.
                builder.Definition(type.ValueType);
            }

            // フィールド、コントラクタ、等価、ハッシュ、演算子、ToStringのメソッドを定義する。
            builder.Definition(newClass,
                () =>
                {
                    // These reflection handles are only references that the builder prints into
                    // the generated code; none of them is invoked here.
                    var static_equals = typeof(object).GetMethod("Equals", BindingFlags.Public | BindingFlags.Static);
                    var ref_equals = typeof(object).GetMethod("Equals", new[] { typeof(object) });
                    var ref_get_hash = typeof(object).GetMethod("GetHashCode");
                    var ref_get_type = typeof(object).GetMethod("GetType");
                    var static_array = typeof(TypeInference).GetMethod("Array");
                    var static_to_single = typeof(Enumerable2).GetMethod("ToSingle");
                    var static_to_string = typeof(Enumerable2).GetMethod("ToString", BindingFlags.Public | BindingFlags.Static);

                    // フィールドを定義する。
                    foreach (var type in members)
                    {
                        // One field per member, in member order, typed by the column's value type.
                        builder.Field(type.ValueType, CodeBuilderCore.ToFieldName(type.Property.Name)); // フィールドを作成する。
                    }

                    // コントラクタを追加する。
                    builder.Constructor(ctor, args =>
                    {
                        // 引数化するフィールドを定義し割り当てる。
                        foreach (var col in members.Zip(args, TypeInference.KeyValuePair))
                        {
                            // Zip pairs members with constructor parameters in order and stops at
                            // the shorter list; in record mode the constructor has no parameters,
                            // so no assignments are emitted and the options callback switches to
                            // MemberOptions.ParentArguemt.
                            builder.NextItem(col.Key.Field.Name)
                                   .NextAssignment().NextItem(col.Value.Name).EndStatement();
                        }
                    }, options => record ? MemberOptions.ParentArguemt : options);

                    // Equalsをオーバーライドして、すべてのフィールドの値が equals と一致するかを返す。
                    builder.ObjectEquals(args =>
                    {
                        // Name of the local that holds the cast argument inside the generated
                        // Equals.
                        var value = "value";

                        // Emits a guard returning false for a null argument or a different runtime
                        // type, then casts the argument to the new class and starts a return true
                        // chain; the exact GetType comparison keeps a subclass instance from
                        // equalling a base instance.
                        builder.NextIf(() => builder.NextItem(args[0].Name).NextItem(ExpressionType.Equal, true).NextValue(null).NextItem(ExpressionType.OrElse, true).NextItemThis().NextRef(ref_get_type).NextItem(ExpressionType.NotEqual, true).NextItem(args[0].Name).NextRef(ref_get_type),
                                       () => builder.NextReturns().NextValue(false),
                                       null)
                               .NextItem(newClass).NextItem(value).NextAssignment().NextParenthesis(() => builder.NextItem(newClass)).NextItem(args[0].Name).EndStatement()
                               .NextReturns().NextValue(true);

                        foreach (var col in members)
                        {
                            // Each member appends && object.Equals(member, value.member), so with
                            // zero members Equals returns true for any non-null argument of the
                            // same type; the static object.Equals does not throw on a null member.
                            builder.NextLine().NextItem(ExpressionType.AndAlso, true).NextItem(typeof(object)).NextRef(static_equals, () => builder.NextItem(col.Property.Name), () => builder.NextItem(value).NextRef().NextItem(col.Property.Name));
                        }
                    });

                    // GetHashCodeをオーバーライドして、排他的論理和を利用したハッシュ コードを計算する。
                    builder.ObjectGetHashcode(args =>
                    {
                        // Seeds the expression with 0 so the XOR chain is well formed even with no
                        // members, which gives a hash of 0.
                        builder.NextReturns().NextValue(0);

                        foreach (var col in members)
                        {
                            // Value types call GetHashCode directly; reference types are wrapped
                            // as member == null ? 0 : member.GetHashCode(), so a null member
                            // contributes 0.
                            builder.NextLine().NextItem(ExpressionType.ExclusiveOr, true).NextParenthesis(() => (col.ValueType.IsValueType ? builder : builder.NextItem(col.Property.Name).NextItem(ExpressionType.Equal, true).NextValue(null).NextItem(ExpressionType.Conditional, true).NextValue(0).NextItem(ExpressionType.Conditional, false)).NextItem(col.Property.Name).NextRef(ref_get_hash));
                        }
                    });

                    // 等価演算子を定義する。
                    builder.Operator(ExpressionType.Equal, args =>
                    {
                        // The generated == treats two nulls as equal and one null as unequal
                        // before calling Equals, so a null left side never throws. The null
                        // checks compare as object, so they do not call this operator again.
                        builder.NextReturns().NextParenthesis(() => builder.NextItem(typeof(object))).NextItem(args[0].Name).NextItem(ExpressionType.Equal, true).NextValue(null).NextItem(ExpressionType.Conditional, true)
                               .NextParenthesis(() => builder.NextParenthesis(() => builder.NextItem(typeof(object))).NextItem(args[1].Name).NextItem(ExpressionType.Equal, true).NextValue(null))
                               .NextItem(ExpressionType.Conditional, false)
                               .NextParenthesis(() => builder.NextItem(args[0].Name).NextRef(ref_equals, () => builder.NextItem(args[1].Name)));
                    });

                    // 非等価演算子を定義する。
                    builder.Operator(ExpressionType.NotEqual, args =>
                    {
                        // Inequality is emitted as the negation of the generated ==, so it shares
                        // that operator's null handling.
                        builder.NextReturns().NextItem(ExpressionType.Not, true).NextParenthesis(() => builder.NextItem(args[0].Name).NextItem(ExpressionType.Equal, true).NextItem(args[1].Name));
                    });

                    // ToStringをオーバーライドして、すべてのプロパティ名とプロパティ値を連結した文字列を返す。
                    builder.ObjectToString(args =>
                    {
                        // Emits "[" plus a TypeInference.Array call holding one "Name = " fragment
                        // per member, each followed by the member and a reference to
                        // Enumerable2.ToString with its ExceptionField name, then a ToSingle call
                        // given ", ", then "]".
                        builder.NextReturns().NextItem("\"[\"").NextItem(ExpressionType.Add, true).NextItem(typeof(TypeInference))
                               .NextRef(static_array, members.Select(col => TypeInference.Action(() => builder.NextLine().NextItem("\"" + col.Property.Name + " = \"").NextItem(ExpressionType.Add, true).NextItem(col.Property.Name).NextRef(static_to_string, () => builder.NextItem(col.ExceptionField.Name)))).ToArray())
                               .NextLine().NextRef(static_to_single, () => builder.NextItem("\", \""))
                               .NextItem(ExpressionType.Add, true).NextItem("\"]\"");
                    });
                });
        }

        /// <summary>現在の列の数の情報を表す文字列を返します。</summary>
        /// <returns>列の数を表す文字列を返します。</returns>
        public override string ToString()
        {
            // No separator is inserted, so 3 columns give "3Columns".
            return this.ColumnCount + "Columns";
        }

        /// <summary>
        /// The ordered heads that every lookup indexes; positions reported by the search methods
        /// are positions in this sequence.
        /// </summary>
        public abstract IEnumerable<IDataHead> Cast
        {
            get;
        }

        /// <summary>
        /// Must return the head at the position where Cast yields it, since MatchOf passes Cast
        /// positions here and IndexOf reads a column's value type through it.
        /// </summary>
        protected abstract IDataHead GetItemCore(int columnIndex);

        /// <summary>格納されている要素の数を返します。</summary>
        /// <returns>格納されている要素の数を返します。</returns>
        public abstract int ColumnCount
        {
            // Upper bound for positional labels in the IndexOf overloads, and the count shown by
            // ToString.
            get;
        }
    }
}
