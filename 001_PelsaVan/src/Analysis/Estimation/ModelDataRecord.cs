/*
 * Runs one pass over all data rows for a model cost. InitializeCalculation gives the starting
 * value, each row is selected with SetIndex and folded in by LoopCalculateAggregation, and
 * FinalizeCalculation adjusts the total. WriteInformation repeats the same pass while reporting
 * each row, so its total matches Calculate.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using PelsaVan.Collections.Generic;
using PelsaVan.Data;
using PelsaVan.Numerics;
using PelsaVan.IO;

namespace PelsaVan.Analysis.Estimation
{
    public abstract class ModelDataRecord<T> : ModelData<T>
    {
        protected abstract T InitializeCalculation();
        protected abstract T LoopCalculateAggregation(T answer, int index);
        protected ModelDataRecord(IEnumerable<IDataVector> candicates, ModelScheme scheme, IEnumerable<IDataHead> nonScheme = null, IEnumerable<T> initialValues = null) : base(candicates, scheme, nonScheme, initialValues, int.MaxValue) { }
        public sealed override T Calculate()
        {
            var answer = this.InitializeCalculation();
            for (int index = 0, count = this.DataCount; index < count; index++)
            {
                // SetIndex must come first so the subclass reads this row's values. With DataCount
                // 0 the result is FinalizeCalculation applied to the initial value.
                this.SetIndex(index);
                answer = this.LoopCalculateAggregation(answer, index);
            }
            var result = this.FinalizeCalculation(answer);
            return result;
        }
        protected virtual T FinalizeCalculation(T answer) { return answer; }
        public sealed override void WriteInformation(TableWriter tableWriter)
        {
            this.WriteInitialInformation(tableWriter);
            var answer = this.InitializeCalculation();
            for (int index = 0, count = this.DataCount; index < count; index++)
            {
                this.SetIndex(index);
                var preAnswer = answer;
                answer = this.LoopCalculateAggregation(answer, index);
                this.WriteAfterAggregation(preAnswer, answer, index, tableWriter);
            }
            answer = this.FinalizeCalculation(answer);
            this.WriteFinalInformation(answer, tableWriter);
        }
        protected virtual void WriteInitialInformation(TableWriter tableWriter) { }
        /// <summary>
        /// Throws unless overridden, so a subclass must override it before WriteInformation is used
        /// on data that has rows.
        /// </summary>
        protected virtual void WriteAfterAggregation(T answer, T updatedAnswer, int index, TableWriter tableWriter) { throw Checker.NotSupported(); }
        protected virtual void WriteFinalInformation(T answer, TableWriter tableWriter) { }
    }
}
