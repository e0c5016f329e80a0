/*
 * Holds a fixed, de-duplicated read-only list of parameter-value objects and exposes it both as a
 * vector and as an int-keyed dictionary of values, where key i reads or writes element i's Value.
 * Operations that would add or remove keys throw, so the size is set once at construction.
 * ModelParameterValuesArray allocates a T[] with one slot per distinct parameter and builds each
 * parameter's value object with ToValue(array, i). It then appends any referenced parameter values
 * after them and passes the whole list to the base. Initial values are copied into the array after
 * that binding.
 */
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.Analysis.Estimation
{
    /// <summary>モデル関数のパラメータとパラメータ値のベクトルの基底クラスです。</summary>
    /// <typeparam name="T">パラメータの型引数。</typeparam>
    public abstract class ModelParameterValues<T> : ModelParameters, IIOVector<T>, IVector<IModelParameterValue<T>>, IComposite<IDictionary<int, T>>, IDictionary<int, T>
    {
        private readonly System.Collections.ObjectModel.ReadOnlyCollection<IModelParameterValue<T>> _parameters;

        /// <summary>ModelParameterValues クラスのインスタンスを初期化します。<paramref name="parameters"/> は参照されません。</summary>
        /// <param name="parameters">初期化に使用するパラメータの IModelParameterValue 列。</param>
        /// <exception cref="ArgumentNullException"><paramref name="parameters"/> が null です。</exception>
        public ModelParameterValues(IEnumerable<IModelParameterValue<T>> parameters)
        {
            Checker.ArgumentNotNull(parameters);

            // Nulls are skipped by the parameterless Where, and duplicates are removed by
            // Distinct. ToArray snapshots the list, so later changes to the caller's sequence have
            // no effect.
            _parameters = parameters.Where().Distinct().ToArray().ToReadOnlyCollection();
        }

        /// <summary>このベクトルの次元数を取得します。</summary>
        public sealed override int Dim
        {
            // The count after de-duplication, so it can be smaller than the number of items passed
            // in.
            get { return _parameters.Count; }
        }

        /// <summary>このベクトルの指定したインデックスの要素を取得します。</summary>
        /// <param name="index">取得する要素の 0 から始まるインデックス。</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> が 0 未満か Dim 以上です。</exception>
        public IModelParameterValue<T> this[int index]
        {
            get { return _parameters[index]; }
        }

        /// <summary>
        /// The dictionary key is the position in the list; an out-of-range key fails in the
        /// read-only collection. The setter writes through to the parameter object rather than to
        /// this collection.
        /// </summary>
        T IDictionary<int, T>.this[int index]
        {
            get { return this[index].Value; }
            set { this[index].Value = value; }
        }

        /// <summary>
        /// This and the following indexers give each interface view the same position-to-Value
        /// mapping; two of them are read-only or write-only.
        /// </summary>
        T IIOKeyValueCollection<int, T>.this[int index]
        {
            get { return this[index].Value; }
            set { this[index].Value = value; }
        }

        T IKeyValueCollection<int, T>.this[int index]
        {
            get { return this[index].Value; }
        }

        T IKeyValueSetter<int, T>.this[int index]
        {
            set { this[index].Value = value; }
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            // Enumerates values, not parameter objects, by going through the key-value view.
            return CollectionExtensions.GetEnumeratorCore((IKeyValueCollection<int, T>)this);
        }

        IDictionary<int, T> IComposite<IDictionary<int, T>>.Base
        {
            get { return this; }
        }

        /// <summary>この System.Collections.ICollection へのアクセスが同期 (スレッド セーフ) されているかどうかを示す値を取得します。</summary>
        public virtual bool IsSynchronized
        {
            get { return false; }
        }

        [NonSerialized]
        private object _sync_root;

        /// <summary>この System.Collections.ICollection へのアクセスを同期するために使用できるオブジェクトを取得します。</summary>
        public object SyncRoot
        {
            // Created lazily under a lock on the instance, so concurrent first calls get the same
            // object.
            get { lock (this) { return _sync_root = _sync_root ?? new object(); } }
        }

        ICollection<int> IDictionary<int, T>.Keys
        {
            // Keys and Values are copied to arrays, so they are snapshots that do not follow later
            // value changes.
            get { return CollectionExtensions.IndexesCore((IKeyCollection<int>)this).ToArray(); }
        }

        ICollection<T> IDictionary<int, T>.Values
        {
            get { return ((IEnumerable<T>)this).ToArray(); }
        }

        IEnumerator<KeyValuePair<int, T>> IEnumerable<KeyValuePair<int, T>>.GetEnumerator()
        {
            return CollectionExtensions.GetEnumeratorPairCore((IKeyValueCollection<int, T>)this);
        }

        /// <summary>
        /// Values can be changed through the indexers, but every add, remove or clear throws, which
        /// keeps Dim fixed.
        /// </summary>
        bool ICollection<KeyValuePair<int, T>>.IsReadOnly
        {
            get { return false; }
        }

        int ICollection<KeyValuePair<int, T>>.Count
        {
            get { return this.Dim; }
        }

        void ICollection<KeyValuePair<int, T>>.CopyTo(KeyValuePair<int, T>[] array, int arrayIndex)
        {
            ((IEnumerable<KeyValuePair<int, T>>)this).CopyTo((IList<KeyValuePair<int, T>>)array, arrayIndex);
        }

        bool ICollection<KeyValuePair<int, T>>.Contains(KeyValuePair<int, T> item)
        {
            // Only item.Key is passed on; the value in item is never compared.
            return ((IDictionary<int, T>)this).ContainsKey(item.Key);
        }

        bool IDictionary<int, T>.ContainsKey(int key)
        {
            return CollectionExtensions.ContainsKeyCore((IKeyCollection<int>)this, key);
        }

        bool IDictionary<int, T>.TryGetValue(int key, out T value)
        {
            return CollectionExtensions.TryGetValueCore((IDictionary<int, T>)this, key, out value);
        }

        void IDictionary<int, T>.Add(int key, T value)
        {
            // Throws because the key set is the fixed parameter list.
            throw Checker.NotSupported();
        }

        bool IDictionary<int, T>.Remove(int key)
        {
            throw Checker.NotSupported();
        }

        void ICollection<KeyValuePair<int, T>>.Add(KeyValuePair<int, T> item)
        {
            throw Checker.NotSupported();
        }

        void ICollection<KeyValuePair<int, T>>.Clear()
        {
            throw Checker.NotSupported();
        }

        bool ICollection<KeyValuePair<int, T>>.Remove(KeyValuePair<int, T> item)
        {
            throw Checker.NotSupported();
        }

        /// <summary>モデルのパラメータとして、パラメータとして指定されたパラメータとパラメータ値のペアの列挙を返します。</summary>
        public IEnumerable<IModelParameterValue<T>> AsParameters()
        {
            // Because the class implements both IEnumerable<T> and
            // IEnumerable<IModelParameterValue<T>>, this return type selects the parameter-object
            // enumerator rather than the value enumerator.
            return this;
        }

        /// <summary>指定したインデックスのパラメータを取得します。</summary>
        /// <param name="i">取得するパラメータの 0 から始まるインデックス。</param>
        /// <returns>インデックス <paramref name="i"/> のパラメータ。</returns>
        protected sealed override IModelParameter GetParameterCore(int i)
        {
            // Gives the ModelParameters base the same de-duplicated list that the indexers use.
            return _parameters[i];
        }

        IModelParameterValue<T> IKeyValueCollection<int, IModelParameterValue<T>>.this[int index]
        {
            get { return _parameters[index]; }
        }

        IEnumerator<IModelParameterValue<T>> IEnumerable<IModelParameterValue<T>>.GetEnumerator()
        {
            return CollectionExtensions.GetEnumeratorCore((IKeyValueCollection<int, IModelParameterValue<T>>)this);
        }
    }

    /// <summary>モデル関数のパラメータとパラメータ値のベクトルとしての配列を提供するクラスです。</summary>
    /// <typeparam name="T">パラメータの型引数。</typeparam>
    public partial class ModelParameterValuesArray<T> : ModelParameterValues<T>, IComposite<T[]>
    {
        /// <summary>
        /// The array given to ToValue for each parameter, so position i matches array slot i for
        /// the array-backed parameters.
        /// </summary>
        private readonly T[] _array;

        /// <summary>ModelParameterValuesArray クラスのインスタンスを初期化します。</summary>
        /// <param name="parameters">初期化に使用するパラメータの IModelParameter 列。</param>
        /// <param name="initialValue">このベクトルのすべてのパラメータの初期値。</param>
        /// <param name="refferedParameters">このベクトルで参照するパラメータの列挙。</param>
        /// <exception cref="ArgumentNullException"><paramref name="parameters"/> が null です。</exception>
        public ModelParameterValuesArray(IEnumerable<IModelParameter> parameters, T initialValue, IEnumerable<IModelParameterValue<T>> refferedParameters = null)
            : this(parameters, refferedParameters, initialValue.Cash().Repeat())
        {
        }

        /// <summary>ModelParameterValuesArray クラスのインスタンスを初期化します。</summary>
        /// <param name="parameters">初期化に使用するパラメータの IModelParameter 列。</param>
        /// <param name="initialValues">このベクトルのパラメータの値の初期値を設定する列挙。</param>
        /// <param name="refferedParameters">このベクトルで参照するパラメータの列挙。</param>
        /// <exception cref="ArgumentNullException"><paramref name="parameters"/> が null です。</exception>
        public ModelParameterValuesArray(IEnumerable<IModelParameter> parameters, IEnumerable<T> initialValues = null, IEnumerable<IModelParameterValue<T>> refferedParameters = null)
            : this(parameters.Where(), refferedParameters, initialValues)
        {
        }

        /// <summary>
        /// Parameters are de-duplicated for type T, and a null referenced list becomes empty before
        /// the array is sized.
        /// </summary>
        private ModelParameterValuesArray(IEnumerable<IModelParameter> parameters, IEnumerable<IModelParameterValue<T>> refferedParameters, IEnumerable<T> initialValues)
            : this(ModelParameter.Distinct(parameters, typeof(T)), refferedParameters ?? refferedParameters.ToEmpty(), initialValues)
        {
        }

        /// <summary>
        /// The array length equals the number of distinct array parameters; referenced parameters
        /// get no slot.
        /// </summary>
        private ModelParameterValuesArray(System.Collections.ObjectModel.ReadOnlyCollection<ModelParameter> arrayParameters, IEnumerable<IModelParameterValue<T>> refferedParameters, IEnumerable<T> initialValues)
            : this(new T[arrayParameters.Count], arrayParameters, refferedParameters, initialValues)
        {
        }

        /// <summary>
        /// The array is created before the base call, so the base list holds the array-backed
        /// parameters first, at indexes 0 to Count−1, followed by the referenced ones.
        /// </summary>
        private ModelParameterValuesArray(T[] array, System.Collections.ObjectModel.ReadOnlyCollection<ModelParameter> arrayParameters, IEnumerable<IModelParameterValue<T>> refferedParameters, IEnumerable<T> initialValues)
            : base(arrayParameters.Select((param, i) => param.ToValue(array, i)).Concat(refferedParameters))
        {
            _array = array;
            // With no initial values, every slot keeps default(T). Take caps copying at the array
            // length, and a shorter sequence leaves the rest at default. For example, three int
            // parameters with values {1, 2} give [1, 2, 0].
            if (initialValues != null)
            {
                int i = 0;
                foreach (var value in initialValues.Take(array.Length))
                {
                    array[i++] = value;
                }
            }
        }

        /// <summary>
        /// Returns the live backing array, not a copy.
        /// </summary>
        public T[] Base
        {
            get { return _array; }
        }

        /// <summary>文字列表現を取得します。</summary>
        /// <returns>この System.Object を表す System.String。</returns>
        public override string ToString()
        {
            // Uses the IDimension<T> string form of the vector.
            return ((IDimension<T>)this).ToOutString();
        }
    }
}
