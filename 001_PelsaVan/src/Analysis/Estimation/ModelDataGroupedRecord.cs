/*
 * Evaluates a model over records split into groups, where a group is a run of consecutive records
 * with equal ID values. The constructor measures the run lengths once from the ID vector.
 * Calculate and WriteInformation then walk the records group by group, positioning the data with
 * SetIndex before handing each record to the subclass's aggregation step. A subclass supplies the
 * seed and the per-record step, may adjust the total in FinalizeCalculation, and can write table
 * rows through the Write hooks.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using PelsaVan.Data;
using PelsaVan.IO;
using PelsaVan.Reflection;
using PelsaVan.Numerics;

using Checker = PelsaVan.Checker;

namespace PelsaVan.Analysis.Estimation
{
    /// <summary>
    /// グループ化された記録をもとに最尤推定値を求める機能を提供します。
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class ModelDataGroupedRecord<T> : ModelData<T>
    {
        readonly IDataVector _id;
        /// <summary>
        /// ID を表す時間ベクトルを取得します。
        /// </summary>
        public IDataVector IDVector { get { return _id; } }
        /// <summary>
        /// Holds the run lengths in record order. Their sum is the number of records covered, which
        /// is the smaller of DataCount and the ID vector's length.
        /// </summary>
        readonly ReadOnlyCollection<int> _id_counts;
        /// <summary>
        /// 各グループの要素数を表すベクトルを取得します。
        /// </summary>
        public ReadOnlyCollection<int> IDCounts { get { return _id_counts; } }

        /// <summary>
        /// ModelDataGroupedRecord クラスのインスタンスを初期化します。記録は <paramref name="id"/> の値が等しく連続する範囲ごとにまとめられます。
        /// </summary>
        protected ModelDataGroupedRecord(IEnumerable<IDataVector> candicates, ModelScheme scheme, IDataVector id, IEnumerable<IDataHead> nonScheme = null, IEnumerable<T> initialValues = null)
            : base(candicates, scheme, nonScheme, initialValues, int.MaxValue)
        {
            Checker.ArgumentNotNull(id);

            _id = id;
            // Finds the element type of the ID vector from its first generic IDataVector<>
            // interface; First throws if id implements none.
            var type = id.GetType().GetInterfaces().First(face => face.IsGenericType && face.GetGenericTypeDefinition() == typeof(IDataVector<>)).GetGenericArguments()[0];
            // The expression names IDCountsCore so it can be called with the element type found
            // above, passing id and DataCount as its arguments.
            System.Linq.Expressions.Expression<Func<ReadOnlyCollection<int>>> call = () => IDCountsCore<object>(null, 0);
            _id_counts = call.InvokeStaticMethod(type, id, DataCount);
        }

        static ReadOnlyCollection<int> IDCountsCore<TID>(IDataVector<TID> id, int length)
        {
            Checker.ArgumentNotNull(id);
            // Records beyond the ID vector's length are not grouped, even when the model holds
            // more data.
            length = System.Math.Min(length, id.Dim);

            var eq = OperationInfo.Func<TID>.Equal;
            var temp = new Queue<int>();
            int start_i = 0;

            // For IDs 5,5,7,7,7,5, runs end at i=2 and i=5, giving 2 and 3, and the tail adds 1.
            // Equal IDs form one group only when they are adjacent, so the final 5 starts a new
            // group.
            for (int i = 1; i < length; i++)
            {
                if (!eq(id[i], id[start_i]))
                {
                    temp.Enqueue(i - start_i);
                    start_i = i;
                }
            }

            // The last run is closed after the loop. With length 0 this adds a single group of
            // size 0, so the loops below make no aggregation calls.
            temp.Enqueue(length - start_i);
            return temp.ToArray().ToReadOnlyCollection();
        }
        /// <summary>
        /// 最小二乗値の計算の最初に行う処理です。
        /// </summary>
        /// <returns></returns>
        protected abstract T InitializeCalculation();
        /// <summary>
        /// 各々の値の次の計算を行います。
        /// </summary>
        /// <param name="answer"></param>
        /// <param name="id"></param>
        /// <param name="innerIndex"></param>
        /// <param name="totalIndex"></param>
        /// <returns></returns>
        protected abstract T LoopCalculateAggregation(T answer, int id, int innerIndex, int totalIndex);

        /// <summary>
        /// ID 情報を含んだ形のデータベクトルを取得します。
        /// </summary>
        /// <returns></returns>
        protected override IEnumerable<IDataVector> Candicates()
        {
            // The ID vector is appended to the base candidates so it is handled together with the
            // model's data vectors.
            return base.Candicates().ConcatItem(_id);
        }

        /// <summary>
        /// 最小二乗誤差値を求めます。
        /// </summary>
        /// <returns></returns>
        public override sealed T Calculate()
        {
            // Runs the seed, then the per-record aggregation over all groups in order, then the
            // finalize step. WriteInformation repeats the same sequence.
            var answer = InitializeCalculation();
            answer = this.LoopCalculate(answer, LoopCalculateAggregation);
            var return_answer = FinalizeCalculation(answer);
            return return_answer;
        }

        /// <summary>
        /// ModelDataGroupedRecord に定義された FOR 文を行います。
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="seed"></param>
        /// <param name="aggregation">
        /// 1番目の引数は前回の値、2番目の引数はグループインデックス、3番目の引数はグループインデックスで始まる要素数、4番目の引数は通し要素数のインデックスです。
        /// </param>
        /// <returns></returns>
        protected TResult LoopCalculate<TResult>(TResult seed, Func<TResult, int, int, int, TResult> aggregation)
        {
            var before_answer = seed;
            int total_index = 0;

            for (int group_index = 0; group_index < _id_counts.Count; group_index++)
            {
                int range = _id_counts[group_index];
                for (int inner_index = 0; inner_index < range; inner_index++)
                {
                    int total_index_current = total_index + inner_index;
                    // Positions the model on the record before aggregation, passing its overall
                    // index, the index where its group starts and the group's size.
                    SetIndex(total_index_current, total_index, range);
                    // Each call receives the previous result, so the order of groups and records
                    // fixes the order in which the total is built.
                    before_answer = aggregation(before_answer, group_index, inner_index, total_index_current);
                }
                // Advancing by the run length makes total_index the start of the next group. For
                // example, with runs 2,3,1 the groups start at 0, 2 and 5.
                total_index += range;
            }
            return before_answer;
        }

        /// <summary>
        /// 最小二乗値の計算の最後に行う処理です。
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        protected virtual T FinalizeCalculation(T answer)
        {
            return answer;
        }

        /// <summary>
        /// 分散分析表を作成します。
        /// </summary>
        /// <param name="tableWriter"></param>
        public override sealed void WriteInformation(TableWriter tableWriter)
        {
            WriteInitialInformation(tableWriter);

            var temp = InitializeCalculation();

            int total_index = 0;
            int range;
            int index_group;
            int data_index;
            int index;

            T before_temp;

            for (index_group = 0; index_group < _id_counts.Count; index_group++)
            {
                range = _id_counts[index_group];
                for (data_index = 0; data_index < range; data_index++)
                {
                    index = total_index + data_index;
                    SetIndex(index, total_index, range);

                    // The value before this record is kept so the writer can report both sides of
                    // each step.
                    before_temp = temp;

                    temp = LoopCalculateAggregation(temp, index_group, data_index, index);

                    // The base implementation throws, so a subclass that calls WriteInformation on
                    // non-empty data must override this hook.
                    WriteAfterAggregation(before_temp, temp, index_group, data_index, index, tableWriter);
                }
                total_index += range;
            }

            var final_temp = FinalizeCalculation(temp);

            // Receives both the raw total and the finalized value, so rows can show the result
            // before and after FinalizeCalculation.
            WriteFinalInformation(temp, final_temp, tableWriter);
        }

        /// <summary>
        /// 分散分析表の最初に出力する情報を書き込みます。
        /// </summary>
        /// <param name="tableWriter"></param>
        protected virtual void WriteInitialInformation(TableWriter tableWriter)
        {
        }

        /// <summary>
        /// 各々の値を計算した後に情報を書き込みます。
        /// </summary>
        /// <param name="answer"></param>
        /// <param name="updatedAnswer"></param>
        /// <param name="id"></param>
        /// <param name="innerIndex"></param>
        /// <param name="totalIndex"></param>
        /// <param name="tableWriter"></param>
        protected virtual void WriteAfterAggregation(T answer, T updatedAnswer,
            int id, int innerIndex, int totalIndex,
            TableWriter tableWriter)
        {
            throw Checker.NotSupported();
        }

        /// <summary>
        /// 各々の値の書き込みが終了した後に情報を書き込みます。
        /// </summary>
        /// <param name="answer"></param>
        /// <param name="finalizedAnswer"></param>
        /// <param name="tableWriter"></param>
        protected virtual void WriteFinalInformation(T answer, T finalizedAnswer, TableWriter tableWriter)
        {
            // do nothing
        }
    }
}
