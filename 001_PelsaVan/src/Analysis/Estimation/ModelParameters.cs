/*
 * Abstract base that exposes a model's parameters as a read-only, indexed vector of
 * IModelParameter. Derived classes supply only the count and the per-index lookup, while
 * enumeration and index listing are forwarded to shared core helpers. The known-type list tells
 * data-contract serialization which concrete parameter, data-head and model types may appear.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan;
using PelsaVan.ComponentModel.PelsaVanCore;
using System.Runtime.Serialization;
using PelsaVan.ComponentModel;
using PelsaVan.Collections.Generic;
using PelsaVan.Data;
using PelsaVan.Numerics;

#endregion

namespace PelsaVan.Analysis.Estimation
{
    [Serializable]
    [KnownType("GetKnownTypes")]
    public abstract class ModelParameters : NonElement, IVector<IModelParameter>
    {
        /// <summary>
        /// Named in the KnownType attribute and called by the data-contract serializer. It combines
        /// the types Containers finds for ModelParameter and DataHead with four fixed types.
        /// </summary>
        static IEnumerable<Type> GetKnownTypes()
        {
            return Containers.TypesFor<ModelParameter>()
                             .Concat(Containers.TypesFor<DataHead>())
                             .ConcatItem(typeof (MultipleRegression),
                                         typeof (ModelScheme),
                                         typeof (DataHead),
                                         typeof (ModelParameter));
        }

        /// <summary>
        /// 指定したインデックスに存在する <see cref="IModelParameter"/> オブジェクトを取得します
        /// </summary>
        public IModelParameter this[int index]
        {
            // Delegates to the derived class, so range checking is whatever GetParameterCore does.
            get { return GetParameterCore(index); }
        }

        /// <summary>
        /// 次《要素の個数》を取得します
        /// </summary>
        public abstract int Dim { get; }

        /// <summary>
        /// パラメータの数が可変な状態かを表す <see cref="PelsaVan.Numerics.TensorTypes"/> を取得します
        /// </summary>
        public virtual TensorTypes Type { get { return TensorTypes.Fixed; } }

        /// <summary>
        /// 指定したインデックスに存在する <see cref="IModelParameter"/> オブジェクトを取得します
        /// </summary>
        /// <param name="i">パラメータのインデックス</param>
        /// <returns>指定したインデックスに存在するパラメータ</returns>
        protected abstract IModelParameter GetParameterCore(int i);

        IEnumerable<int> PelsaVan.ComponentModel.IKeyCollection<int>.Indexes
        {
            // These explicit implementations forward to core helpers reached through
            // IKeyCollection and IKeyValueCollection. Both enumerators share one source, so
            // derived classes need no enumerator of their own.
            get { return ((IKeyCollection<int>)this).IndexesCore(); }
        }

        IEnumerator<IModelParameter> IEnumerable<IModelParameter>.GetEnumerator()
        {
            return ((IKeyValueCollection<int, IModelParameter>)this).GetEnumeratorCore();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IKeyValueCollection<int, IModelParameter>)this).GetEnumeratorCore();
        }
    }
}
