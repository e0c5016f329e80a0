/*
 * Immutable, named description of a model: its parameters, the shared data heads it reads and its
 * sub-models, each deduplicated at construction. The same invariants, a non-empty name and
 * non-null collections, are checked on construction and again after deserialization. After
 * deserialization, derived classes can add their own checks through a virtual hook. Dim and the
 * indexer expose the parameter list to the ModelParameters base.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan;
using PelsaVan.ComponentModel.PelsaVanCore;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using PelsaVan.Collections.Generic;
using PelsaVan.Data;

#endregion

namespace PelsaVan.Analysis.Estimation
{
    /// <summary>
    /// <para>解析用のモデル パラメータ情報を表します</para>
    /// </summary>
    [Serializable]
    public class ModelScheme : ModelParameters, IDeserializationCallback
    {
        /// <summary>
        /// Deserialization can set these readonly fields without running the constructor, so
        /// OnDeserialization repeats the checks.
        /// </summary>
        private readonly string _name;
        private readonly ReadOnlyCollection<ModelParameter> _parameters;
        private readonly ReadOnlyCollection<ModelScheme> _sub_models;
        private readonly DataHeadSet _using_data;

        /// <summary>
        /// <para>サブモデルを取得します</para>
        /// </summary>
        public ReadOnlyCollection<ModelScheme> SubModels
        {
            get { return _sub_models; }
        }

        /// <summary>
        /// <para>使用する共通データを取得します</para>
        /// </summary>
        public DataHeadSet UsingDataHeads
        {
            get { return _using_data; }
        }

        /// <summary>
        /// <para>指定した名前を使用して <see cref="ModelScheme"/> クラスの新しいインスタンスを初期化します</para>
        /// </summary>
        /// <param name="name">モデルの名前</param>
        /// <param name="parameters">モデル構築パラメータ情報</param>
        /// <param name="subModels">サブモデル</param>
        /// <param name="usingDataHeads">使用される共通データの要素情報</param>
        public ModelScheme(string name, IEnumerable<IModelParameter> parameters, IEnumerable<ModelScheme> subModels = null, IEnumerable<IDataHead> usingDataHeads = null)
        {
            _name = name;
            // Each input passes through a Distinct helper, which removes duplicates before
            // storage. A null subModels becomes an empty collection, which keeps the non-null
            // check in CheckStateCore passing.
            _parameters = ModelParameter.Distinct(parameters);
            _using_data = DataHead.Distinct(usingDataHeads);
            _sub_models = Distinct(subModels);

            // Runs only the base invariants here; the virtual CheckState is called only from
            // OnDeserialization.
            CheckStateCore();
        }

        /// <summary>
        /// <para>このオブジェクトの名前を取得します</para>
        /// </summary>
        public string ModelName
        {
            get { return _name; }
        }

        /// <summary>
        /// <para>このオブジェクトの引数の数を取得します</para>
        /// </summary>
        public sealed override int Dim
        {
            get { return _parameters.Count; }
        }

        /// <summary>
        /// <para>指定されたインデックスを使用して <see cref="IModelParameter"/> オブジェクトを取得します</para>
        /// </summary>
        /// <param name="i">パラメータのインデックス</param>
        /// <returns>指定されたインデックスに基づいて作成された <see cref="IModelParameter"/> オブジェクト</returns>
        protected sealed override IModelParameter GetParameterCore(int i)
        {
            // An index out of range throws from ReadOnlyCollection.
            return _parameters[i];
        }

        /// <summary>
        /// Rejects a null or empty name and any null collection through Checker; a whitespace-only
        /// name passes.
        /// </summary>
        private void CheckStateCore()
        {
            Checker.NotNull(_name, 1, null);
            Checker.ArgumentTrue(_name.Length > 0, 1, null);
            Checker.NotNull(_parameters, 1, null);
            Checker.NotNull(_using_data, 1, null);
            Checker.NotNull(_sub_models, 1, null);
        }

        /// <summary>
        /// <para>派生クラスでオーバーライド可能</para>
        /// <para>クラスの状態が想定された状態でない場合に検出できるメソッド</para>
        /// </summary>
        protected virtual void CheckState()
        {
        }

        void IDeserializationCallback.OnDeserialization(object sender)
        {
            // Base invariants run before the derived hook, so an override can rely on the name and
            // collections being present.
            CheckStateCore();
            CheckState();
        }

        /// <summary>
        /// <para>このオブジェクトを表す文字列を返します</para>
        /// </summary>
        /// <returns><para>このオブジェクトを表す文字列</para></returns>
        public override string ToString()
        {
            return ModelName;
        }

        /// <summary>
        /// <para>指定した <typeparamref name="TModel"/> オブジェクトの列挙から 重複する要素と
        /// null 参照を取り除いた <see cref="ReadOnlyCollection&lt;T&gt;"/> を返します</para>
        /// </summary>
        /// <typeparam name="TModel"><see cref="ModelScheme"/> の派生クラスを表す任意の型</typeparam>
        /// <param name="models">重複のチェックと Null の検査を行う <see cref="IEnumerable&lt;T&gt;"/> オブジェクト</param>
        /// <returns>重複する要素と null 参照がされていない要素のみを取り出した <see cref="ReadOnlyCollection&lt;T&gt;"/> オブジェクト</returns>
        public static ReadOnlyCollection<TModel> Distinct<TModel>(IEnumerable<TModel> models)
            where TModel : ModelScheme
        {
            // A null argument becomes an empty sequence through ToEmpty, called as an extension on
            // the null reference. The argument-less Where() drops null entries, and Distinct
            // removes repeats before the result is frozen into a read-only collection.
            var result = (models ?? models.ToEmpty())
                        .Where()
                        .Distinct()
                        .ToArray()
                        .ToReadOnlyCollection();

            return result;
        }
    }
}
