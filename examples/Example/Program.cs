/*
 * Runs a short console tour of the library and prints what each step gives. It writes a small CSV
 * file to the temporary folder, reads it back as a typed table and deletes the file. It then
 * regresses one of the table's columns on the other and prints the determinant and inverse of a 2
 * by 2 matrix. Last, it prints the holiday type of a few dates. The table loaded from the file is
 * the only data carried from one step to the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ITS;
using PelsaVan.Analysis;
using PelsaVan.Analysis.Estimation;
using PelsaVan.Data;
using PelsaVan.IO;
using PelsaVan.Numerics;

namespace Example
{
    internal static class Program
    {
        private static void Main()
        {
            // A CSV file is written, then read back into a table whose column types are inferred (double ahead of float).
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), "pelsavan-example.csv"));
            var csv = Files.Csv(Encoding.UTF8);
            csv.Save(file, new[]
            {
                new[] { "Name", "Hours", "Score" },
                new[] { "Ann", "1.5", "52.5" },
                new[] { "Bob", "2.5", "60.0" },
                new[] { "Cid", "4.0", "75.5" },
                new[] { "Dan", "5.5", "84.0" },
            }, FileOpenOptions.Save);
            // GetColumn<double> below asks for Hours and Score by that type, so both columns have
            // to come back as double.
            var table = csv.LoadTable(file, 1, checkTypeValidRatio: 1.0, typeOther: new[] { typeof(double) });
            // Everything after this line reads only the table, never the file.
            file.Delete();
            Console.WriteLine("CSV read back: {0} records", table.RecordCount);
            foreach (var column in table.Columns)
                Console.WriteLine("  {0} ({1}): {2}", column.Name, column.ValueType.Name, string.Join(", ", column.ToConvertedList()));

            // Score regressed on Hours, from the table's own columns.
            var hours = table.Columns.GetColumn<double>("Hours");
            var score = table.Columns.GetColumn<double>("Score");
            var regression = new MultipleRegression(new StatisticalArrays(new IDataVector<double>[] { hours, score }));
            regression.UpdateResult();
            var result = regression.Result;
            Console.WriteLine("Regression: Score = {0:F3} * Hours + {1:F3} (R^2 = {2:F4})", result[0].Value, result[1].Value, result.RSquare);

            // The inverse and the determinant of a matrix.
            var matrix = new double[,] { { 4, 7 }, { 2, 6 } }.ToMatrix();
            // For this matrix the determinant is 4 * 6 - 7 * 2 = 10.
            Console.WriteLine("Determinant of [[4, 7], [2, 6]]: {0}", matrix.Determinant());
            // The inverse of [[4, 7], [2, 6]] is [[6, -7], [-2, 4]] / 10, which the 0.### format
            // prints as [0.6, -0.7], [-0.2, 0.4].
            var inverse = !matrix.Inverse();
            Console.WriteLine("Inverse: " + string.Join(", ", Enumerable.Range(0, inverse.DimI)
                .Select(i => "[" + string.Join(", ", Enumerable.Range(0, inverse.DimJ).Select(j => inverse[i, j].ToString("0.###"))) + "]")));

            // The Japanese holiday type of a few dates.
            foreach (var date in new[] { new DateTime(2024, 1, 1), new DateTime(2024, 5, 6), new DateTime(2024, 9, 23), new DateTime(2024, 10, 9) })
                Console.WriteLine("{0:yyyy-MM-dd} ({0:ddd}): {1}", date, date.ToHolidayType());
        }
    }
}
