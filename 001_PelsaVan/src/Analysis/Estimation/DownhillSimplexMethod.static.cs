/*
 * Runs a downhill simplex estimator through repeated simulated-annealing rounds, and reads and
 * writes its vertices as text rows. The console entry point asks for settings and builds factories
 * for per-vertex noise, coordinate filters and assignment limits, then hands them to the core
 * loop. The core loop either reloads a saved simplex table or seeds every vertex from the
 * function's current parameters. Each round then prints the table, saves the result, perturbs the
 * vertices through the initializer and re-estimates. The inform closure changes the captured t1,
 * t2, loop and min_cost, so factories rebuilt later in a round see the cooled values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.IO;
using PelsaVan.Text;
using PelsaVan.Numerics;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// <see cref="DownhillSimplexMethod{T}"/> の拡張メソッドを提供します。
	/// </summary>
	public static class DownhillSimplexMethod
	{
		/// <summary>
		/// 温度の更新率の既定値です。
		/// </summary>
		internal const double __calc_epshilon = 0.001;

		/// <summary>
		/// 読み込む行の先頭記号です。
		/// </summary>
		private const string __lines_header = "#";

		/// <summary>
		/// 推定値を順番通りに出力するための見出しです。
		/// </summary>
		private const string __params_header = "#Parameters";

		/// <summary>
		/// コストの前に出力する区切り記号です。
		/// </summary>
		private const string __assign = "=>";

		


		#region Output/Input

		/// <summary>
		/// 初期値を行ごとに出力します。
		/// </summary>
		/// <param name="estimator">初期値を出力したい開放型の<see cref="DownhillSimplexMethod{T}"/>を指定します。</param>
		public static T WriteSimplexList<T>(this DownhillSimplexMethod<T> estimator)
		{
			// The header row holds "#Parameters" followed by each parameter name in function
			// order. ReadSimplexList relies on this row to map parameter names to columns.
			TableWriter writer =
				Consoles.TableWriter
					.WriteNextLine()
					.WriteNextTableItems(__params_header)
					.WriteNextTableItems(
						from param in estimator.Cash.Function.AsEnumerable()
						select param.Name)
					.WriteNextLine();

			// Rows are written from the highest vertex index down to 0. Each row starts with "#s"
			// so GetValues can find it by exact match, followed by the values, "=>" and the cost.
			for (int s = estimator.SimplexDim - 1; s >= 0; s--) {
				writer
					.WriteNextTableItems("#" + s)
					.WriteNextTableItems(estimator.Simplex(s).Parameters)
					.WriteNextTableItems(
						__assign,
						estimator.Simplex(s).Cost.ToString())
					.WriteNextLine();
			}

			// The cost of vertex 0 is returned, and the round loop prints it to the console.
			T cost = estimator.Simplex(0).Cost;
			return cost;
		}

		/// <summary>
		/// 行ごとの文字列を読み込んで初期値を更新致します。
		/// </summary>
		/// <param name="estimator">初期値を更新したい開放型の<see cref="DownhillSimplexMethod{T}"/>を指定します。</param>
		/// <param name="data">初期値が保存された行ごとのデータを指定します。</param>
		public static void ReadSimplexList<T>(this DownhillSimplexMethod<T> estimator, IEnumerable<string[]> data)
		{
			Checker.ArgumentNotNull(data, 1);

			// Only rows whose first cell starts with "#" are kept, which covers the header and the
			// vertex rows written by WriteSimplexList.
			var lines =
				(from line in data.Where()
				 where line.Length > 0 && line[0].StartsWith(__lines_header)
				 select line).ToArray();

			//	パラメータが探索される行を形成
			var labels =
				lines
				.FirstOrDefault(line => line[0] == __params_header);

			// Without a "#Parameters" row nothing is read and every vertex keeps its current
			// values.
			if (labels != null) {
				// （パラメータ添字=>ラベル添字）index をデータ形式に応じて変換する
				int[] indexes =
					estimator.Cash.Function.AsEnumerable().Select(param => labels.IndexOf(param.Name)).ToArray();

				// Each entry in indexes is the header column of that parameter's name, or -1 if
				// the name is absent. Vertex rows also begin with one label cell, so the same
				// column picks the value. Example: header ["#Parameters","a","b"] with parameter
				// order b,a gives indexes [2,1]; row ["#0","1.5","2.0","=>","3"] then yields b=2.0
				// and a=1.5.
				estimator.UpdateInitialValues(
					(parameters, s) => {
						var array = GetValues<T>(lines, indexes, s);

						// A vertex with no "#s" row keeps its values, and the delegate still
						// returns true.
						if (array == null) {
							return true;
						}

						parameters.AssignValues(i => array[i]);

						return true;
					},
					null,
					1);
			}
		}

		private static T[] GetValues<T>(string[][] lines, int[] indexes, int s)
		{
			// The first-cell match is exact, so if "#s" appears twice the first row wins.
			var s_line = lines.FirstOrDefault(line => line[0] == ("#" + s));

			if (s_line == null) {
				return null;
			}

			// A column that is -1 or past the row's end is converted from an empty string, with a
			// zero constant of T passed as the second argument.
			var arr =
				indexes
				.Select(index => OperationInfoConverter
					.To(0 <= index && index < s_line.Length ? s_line[index] : "", OperationInfo.ConstInt<T>(0)))
				.ToArray();

			// With no parameters an empty array would assign nothing, so null is returned and the
			// vertex is left as it is.
			if (arr.Length == 0) {
				return null;
			}

			return arr;
		}

		#endregion

		#region VariableFactory

		public static Func<int, int, T> ValueMakerMultiply<T>(this DownhillSimplexMethod<T> estimator,
			double tempreture2, double tempreture3,
			Random rand = null,
			Func<int, int, int> originalSimplexIndex = null)
		{
			Checker.NotNull(estimator, 1);

			rand = rand ?? new Random();

			//	半分が最悪値や最良値で埋まるはずだから。
			originalSimplexIndex = originalSimplexIndex
				?? ((s, i) => s % (estimator.SimplexDim / 2));

			// By default vertex s takes its base from s % (SimplexDim / 2). Example: with
			// SimplexDim 6, vertices 0..5 map to 0,1,2,0,1,2. The multiplier is 0 with probability
			// tempreture3 and 1 otherwise, plus tempreture2 times a standard normal draw. A
			// uniform draw of 0.5 gives a normal value of 0, so the multiplier is exactly 0 or 1.
			var ret = estimator.ValueMakerMultiply(
				(s, i) => (rand.NextDouble() < tempreture3 ? 0 : 1) + (tempreture2 * Statistics.NormSInv(rand.NextDouble())),
				originalSimplexIndex);

			return ret;
		}

		public static Func<int, int, T> ValueMakerAdd<T>(this DownhillSimplexMethod<T> estimator,
			double tempreture,
			Random rand = null,
			Predicate<int, int> varianced = null,
			Func<int, int, int> originalSimplexIndex = null)
		{
			Checker.NotNull(estimator, 1);

			rand = rand ?? new Random();

			//	半分が最悪値や最良値で埋まるはずだから。
			originalSimplexIndex = originalSimplexIndex
				?? ((s, i) => s % (estimator.SimplexDim / 2));

			// The added amount is tempreture times a standard normal deviate obtained by inverting
			// a uniform draw.
			var ret = estimator.ValueMakerAdd(
				(s, i) => tempreture * Statistics.NormSInv(rand.NextDouble()),
				varianced,
				originalSimplexIndex);

			return ret;
		}

		/// <summary>
		/// 最悪値や最良値を初期値から乗算して求める方法を返します。
		/// </summary>
		/// <param name="estimator">初期値を作りたい開放型の<see cref="DownhillSimplexMethod{T}"/>を指定します。</param>
		/// <param name="mulValue">最悪値や最良値を初期値から求めるときの乗数を定めるデリゲート（s,i）を指定します。</param>
		/// <param name="originalSimplexIndex">(s,i) => estimator.Simplex(s)[i] で示される元になる初期値を s から返す。返し値は estimator.SimplexDim の値域に従う。</param>
		public static Func<int, int, T> ValueMakerMultiply<T>(
			this DownhillSimplexMethod<T> estimator,
			Func<int, int, double> mulValue,
			Func<int, int, int> originalSimplexIndex = null)
		{
			Checker.NotNull(estimator, 1);

			// By default each vertex is built from its own current values.
			originalSimplexIndex = originalSimplexIndex ?? ((s, i) => s);

			return (s, i) => {
				var mul = OperationInfo<T>.Info.ConstReal(mulValue(s, i));
				// Taking Math.Abs of the remainder keeps the index in [0, SimplexDim) even when
				// originalSimplexIndex is negative. Example: -7 % 5 is -2, which becomes 2.
				var value = estimator._mul(estimator[Math.Abs(originalSimplexIndex(s, i) % estimator.SimplexDim)][i], mul);

				return value;
			};
		}

		/// <summary>
		/// 最悪値や最良値を初期値から加算して求める方法を返します。
		/// </summary>
		/// <param name="estimator">初期値を作りたい開放型の<see cref="DownhillSimplexMethod{T}"/>を指定します。</param>
		/// <param name="addValue">最悪値や最良値を初期値から求めるときの加算値を定めるデリゲート（s,i）を指定します。</param>
		/// <param name="varianced">分散しているかを判定するデリゲートを指定します。</param>
		/// <param name="originalSimplexIndex">(s,i) => estimator.Simplex(s)[i] で示される元になる初期値を s から返す。返し値は estimator.SimplexDim の値域に従う。</param>
		public static Func<int, int, T> ValueMakerAdd<T>(
			this DownhillSimplexMethod<T> estimator,
			Func<int, int, double> addValue,
			Predicate<int, int> varianced = null,
			Func<int, int, int> originalSimplexIndex = null)
		{
			Checker.NotNull(estimator, 1);

			originalSimplexIndex = originalSimplexIndex ?? ((s, i) => s);

			return (s, i) => {
				// The base value comes from the chosen vertex using the same wrapped index as in
				// the multiplicative maker.
				var value = estimator[Math.Abs(originalSimplexIndex(s, i) % estimator.SimplexDim)][i];
				var add = OperationInfo<T>.Info.ConstReal(addValue(s, i));

				// The noise is multiplied by EstimatedStandardDivision(i) only if that estimate is
				// non-zero and smaller than value squared. Otherwise the raw noise is added
				// unchanged.
				if (varianced != null && varianced(s, i)) {
					var bunsan = estimator.EstimatedStandardDivision(i);
					if (!bunsan.IsSameValue(0)) {
						if (estimator._t_comparer.Compare(bunsan, estimator._mul(value, value)) < 0) {
							add = estimator._mul(add, bunsan);
						}
					}
				}
					
				var value1 = estimator._add(value, add);

				return value1;
			};
		}

		/// <summary>
		/// 頂点 s の値のうち indexes の位置を valueMaker の値に替えた配列を返します。indexes が null なら全ての位置を替えます。
		/// accept が配列を認めない場合は null を返します。
		/// </summary>
		private static T[] GetValues<T>(this DownhillSimplexMethod<T> estimator, int s, int[] indexes, Func<int, int, T> valueMaker, Predicate<T[]> accept)
		{
			// When indexes is null every coordinate comes from valueMaker. Otherwise only the
			// listed positions are replaced and the rest keep the vertex's current values.
			var vertex = estimator[s];
			var array = Enumerable.Range(0, vertex.Dim)
				.Select(i => indexes == null || indexes.Contains(i) ? valueMaker(s, i) : vertex[i])
				.ToArray();

			// A null accept lets every candidate through.
			return accept == null || accept(array) ? array : null;
		}

		/// <summary>
		/// 指定した引数での関数のヘッセ行列を返します。関数の引数は元に戻します。
		/// </summary>
		private static T[,] HessianMatrix<T>(this DownhillSimplexMethod<T> estimator, T[] parameters)
		{
			// The current parameter values are saved and the Hessian is built at the candidate
			// point. The saved values are then assigned back, so the function ends at the point it
			// started from.
			var function = estimator.Cash.Function;
			var original = function.AsEnumerable().Select(param => param.Value).ToArray();
			var hessian = function.NewMatrix();

			function.Assign(parameters.ToVectorCopy());
			function.MakeHessianMatrix(hessian, estimator.EpsilonForGradientMul, estimator.EpsilonForGradientAdd);
			function.Assign(original.ToVectorCopy());

			// The Hessian is copied element by element into a plain two-dimensional array.
			var result = new T[function.Dim, function.Dim];
			for (int i = 0; i < function.Dim; i++)
				for (int j = 0; j < function.Dim; j++)
					result[i, j] = hessian[i, j];
			return result;
		}

		/// <summary>
		/// 推定開始時の初期化をするためのデリゲートを生成します。
		/// </summary>
		/// <param name="estimator">初期値を作りたい開放型の<see cref="DownhillSimplexMethod{T}"/>を指定します。</param>
		/// <param name="valueMaker">最悪値や最良値のための初期値を定義するファクトリを返すデリゲート（s,i）を指定します。</param>
		/// <param name="where">列と行番号の探索範囲を定義します。範囲指定のデリゲートで列と行を0始まりで定義し boolを返します。</param>
		/// <param name="checkHessian">ヘッセ行列の正負と固有値をチェックするかを指定します。</param>
		public static Predicate<VectorAssignable<T>, int> Initializer<T>(
			this DownhillSimplexMethod<T> estimator,
			Func<int, int, T> valueMaker,
			Predicate<int, int> where = null,
			bool checkHessian = false)
		{
			Checker.NotNull(estimator, 1);
			Checker.ArgumentNotNull(valueMaker, 1);

			return (prm, s) => {
				// The where filter is evaluated per vertex, so each vertex can get a different set
				// of replaced coordinates.
				T[] array = estimator.GetValues<T>(
					s,
					where == null ? null : Enumerable.Range(0, prm.Dim).Where(i => where(s, i)).ToArray(),
					valueMaker,
					checkHessian ? m => {
						// A candidate passes only if the Hessian satisfies IsNumerical and its
						// determinant is positive within Epshilon.
						T[,] hessianMatrix = estimator.HessianMatrix(m);

						if (hessianMatrix == null) {
							return false;
						}

						return hessianMatrix.IsNumerical(estimator.Epshilon).Value && hessianMatrix.GetDeterminantValue(1).IsPositive(estimator.Epshilon);
					} : (Predicate<T[]>)null);

				// A rejected candidate leaves prm unchanged, yet the predicate still returns true.
				if (array == null) {
					return true;
				}

				prm.AssignValues(i => array[i]);

				return true;
			};
		}

		/// <summary>
		/// 推定開始時の割り当て時の制限のデリゲートを生成します。
		/// </summary>
		/// <param name="estimator">初期値を作りたい開放型の<see cref="DownhillSimplexMethod{T}"/>を指定します。</param>
		/// <param name="tempreture">更新後の値が更新前の値の (1 + |tempreture|) 倍未満のときに割り当てを許可します。</param>
		public static Predicate<T, T> AssignAllower<T>(
			this DownhillSimplexMethod<T> estimator,
			double tempreture)
		{
			Checker.NotNull(estimator, 1);
			
			// Example: with tempreture 0.5 and old 10, an update is allowed only if the new value
			// is below 15.
			return (old, updated) =>
				estimator._t_comparer.Compare(
					updated,
					estimator._mul(OperationInfo<T>.Info.ConstReal(1 + Math.Abs(tempreture)), old)) < 0;
		}

		#endregion

		public static void SimplexSimulatedAnnealing<T>(this IModelFunction<T> function, TableFile output = null, string dataName = null, int saCount = int.MaxValue)
		{
			// quick is the negation of the "output detail" answer. It skips the "result epshilon
			// level" prompt and sets the default for the Hessian check.
			bool quick = !Consoles.ReadValue(false, "output detail", 300);
			bool continue1 = Consoles.ReadValue(false, "load file", 300);

			Console.WriteLine();

			int loop = Consoles.ReadValue(30, "simplex loop", 300);
			double t1 = Consoles.ReadValue(0.5, "tempreture 1 (cost limitation)", 300);
			double t2 = Consoles.ReadValue(1.0, "tempreture 2 (changing level)", 300);
			T min_cost = OperationInfo<T>.Info.ConstReal(double.PositiveInfinity);

			double epshilon = Consoles.ReadValue(0.95, "tempreture update level", 300);
			// epshilon scales the gradient step sizes each round, and t_update scales the
			// temperatures t1 and t2.
			double t_update = quick ? __calc_epshilon : Consoles.ReadValue(__calc_epshilon, "result epshilon level", 300);

			// On every call both gradient epsilons are multiplied by epshilon. A new lower CostMin
			// is recorded in min_cost. Any other unequal result cools t1 and t2 by t_update and
			// adds 5 to loop and CalculationCount. Example: t1 0.5 with t_update 0.001 becomes
			// 0.0005. An equal cost changes nothing, and because min_cost starts at +infinity the
			// first finite cost is recorded.
			var inform = TypeInference<DownhillSimplexMethod<T>>
				.Action((Action<DownhillSimplexMethod<T>>)(estimator => {
					estimator.EpsilonForGradientMul = estimator._mul(estimator.EpsilonForGradientMul, OperationInfo<T>.Info.ConstReal(epshilon));
					estimator.EpsilonForGradientAdd = estimator._mul(estimator.EpsilonForGradientAdd, OperationInfo<T>.Info.ConstReal(epshilon));

					var cost = estimator.Result.CostMin;
					var flag = OperationInfo<T>.Info.Compare(cost, min_cost);

					if (flag < 0) {
						min_cost = cost;
					} else if (flag != 0) {
						t2 *= t_update;
						t1 *= t_update;

						loop += 5;
						estimator.CalculationCount = loop;
					}

					Console.Title =
						"SA "
						+ OperationInfoConverter.ToString(t1, NumberFormats.DefaultFloat) + "x"
						+ OperationInfoConverter.ToString(t2, NumberFormats.DefaultFloat) + "x"
						+ loop + " (" + OperationInfoConverter.ToString(min_cost, NumberFormats.DefaultFloat) + ")";
				}));

			Console.WriteLine();

			Random rand = new Random();

			// These factories capture t2 as a variable, so each call reads the current, possibly
			// cooled, value.
			Func<DownhillSimplexMethod<T>, Func<int, int, T>> valueMakerFact = null;
			Func<DownhillSimplexMethod<T>, Predicate<int, int>> whereFact = estimator => null;

			if (Consoles.ReadValue(true, "additional update", 300)) {
				// Only even-numbered vertices have their noise scaled by the estimated spread.
				valueMakerFact = estimator => estimator.ValueMakerAdd(t2, rand, (s, i) => (s & 1) == 0);
			} else {
				double t3 = Consoles.ReadValue(0.1, "tempreture 3 (changing probability)", 300);

				valueMakerFact = estimator => estimator.ValueMakerMultiply(t2, t3, rand);
			}

			if (Consoles.ReadValue(false, "specialize in delay values", 300)) {
				int[] time_param_indexes = function.AsEnumerable().Indexed<IModelParameterValue<T>>().Where(p => p.Element.Usage == ParameterUsage.PhaseIndexDelay).SelectIndex().ToArray();

				if (Consoles.ReadValue(false, "update delay values at every step", 300)) {
					// Delay parameters are always replaced, and every other coordinate is replaced
					// with probability 0.5.
					whereFact = estimator => (s, i) => time_param_indexes.Contains(i) || rand.NextDouble() <= 0.5;
				} else {
					// In this mode delay parameters are never perturbed.
					whereFact = estimator => (s, i) => !time_param_indexes.Contains(i);
				}
			} else {
				double param_count = Consoles.ReadValue(1.0, "update parameters count (average)", 300);

				// Each coordinate is replaced with probability min(1, param_count / SimplexDim).
				// Example: SimplexDim 5 with param_count 1 gives 0.2.
				whereFact = estimator =>
					(s, i) => estimator.SimplexDim * rand.NextDouble() <= param_count;
			}

			bool check_hessian = Consoles.ReadValue(!quick, "check hessian", 300);

			Console.WriteLine();

			SimplexSimulatedAnnealing(
				function,
				output,
				dataName,
				estimator => estimator.Initializer(valueMakerFact(estimator), whereFact(estimator), check_hessian),
				estimator => estimator.AssignAllower(t1),
				inform,
				loop,
				saCount,
				quick,
				continue1
				);
		}

		public static void SimplexSimulatedAnnealing<T>(
			IModelFunction<T> function,
			TableFile output,
			string dataName,
			Func<DownhillSimplexMethod<T>, Predicate<VectorAssignable<T>, int>> initializerFact,
			Func<DownhillSimplexMethod<T>, Predicate<T, T>> assignAllowerFact,
			Action<DownhillSimplexMethod<T>> informMinimumCost,
			int calcCount, int saCount,
			bool quick, bool @continue)
		{
			Checker.ArgumentNotNull(function, 1);
			Checker.ArgumentNotNull(initializerFact, 1);
			Checker.ArgumentNotNull(informMinimumCost, 1);

			// With no dataName the folder name is "sa". The directory combines it with the
			// function's text, in which <, :, \, / and > are replaced by spaces.
			dataName = dataName ?? "sa";
			output = output ?? new TableFile(TextWriterOptions.Default, null);
			output.Directory = Files.DeskTop.GetRelativeDirectory("./output/" + dataName + "/" + function.ToString().Replace('<', ' ').Replace(':', ' ').Replace('\\', ' ').Replace('/', ' ').Replace('>', ' '));

			Console.WriteLine(">> " + output.Directory);

			var estimator = new DownhillSimplexMethod<T>(function) {
				CalculationCount = calcCount
			};

			var initializer = initializerFact(estimator);
			var assignAllower = assignAllowerFact(estimator);

			// Continuing loads the text at output.Directory, splits each line on spaces and reads
			// vertices from it. A fresh start instead writes the function information, seeds every
			// vertex from the function's parameter values and then perturbs them.
			if (@continue) {
				var simplex =
					Files.Text().Load(output.Directory).Select(line => line.Split(" ", StringSplitAdditionalOptions.RemoveEmptyEntries).ToArray());


				Console.WriteLine("Read Initial Values");

				estimator.ReadSimplexList(simplex);
			} else {
				function.WriteInformation(output.TableWriter);

				Console.WriteLine("Update Initial Values");

				estimator.UpdateAllValues(i => function[i].Value);
				estimator.UpdateInitialValues(initializer, assignAllower, 16);
			}

			// This first call sets min_cost before any round runs.
			informMinimumCost(estimator);

			Console.WriteLine("Start Simulated Annealing " + function.ModelName);

			// The loop runs at most saCount - 1 rounds. With the default int.MaxValue it
			// effectively ends only when UpdateInitialValues returns false.
			for (int i = 1; i < saCount; i++) {
				var cost = estimator.WriteSimplexList();
				Console.WriteLine(cost.ToString());

				estimator.Result.WriteResult(output.TableWriter, NumberFormats.Real(5), NumberFormats.Exponent(2), quick);

				informMinimumCost(estimator);
				// The factories are rebuilt after informMinimumCost so that the cooled t1 and t2
				// apply to this round's perturbation.
				initializer = initializerFact(estimator);
				assignAllower = assignAllowerFact(estimator);
				// The saved name embeds the lowest cost and ends with "+" when detail output is
				// on.
				output.Save("./c" + estimator.Result.CostMin + (quick ? "" : "+"));

				// Vertices are perturbed before UpdateResult re-estimates, and a false return ends
				// the annealing.
				if (!estimator.UpdateInitialValues(initializer, assignAllower, 16)) {
					break;
				}

				Console.WriteLine("SA No." + i + " Calcurating . . .");

				estimator.UpdateResult();
			}

			Console.WriteLine("Complete Estimation");
		}
	}
}
