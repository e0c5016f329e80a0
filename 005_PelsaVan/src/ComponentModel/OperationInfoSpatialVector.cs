/*
 * Supplies operation info for SpatialVector and holds the shared three-number text helpers, which
 * the spatial-angle info also uses. Integer and real constants set only X, and NaN marks an
 * invalid vector. Formatting writes the three components with one format and one separator.
 * Parsing splits on that separator and reads the first three fields as doubles. If any of the
 * three fields fails, all three outputs become NaN, so partial results never leak out.
 */
using PelsaVan;
using PelsaVan.ComponentModel;
using System;
using PelsaVan.Numerics.Spatial;
using PelsaVan.Text;

namespace PelsaVan.ComponentModel
{
	public class OperationInfoSpatialVector : OperationInfo<SpatialVector>
	{
		public new static OperationInfoSpatialVector Info { get { var val = OperationInfo<SpatialVector>.Info as OperationInfoSpatialVector; if (null != val) { return val; } OperationInfo<SpatialVector>.InformationItemSet<OperationInfoSpatialVector>(); return OperationInfo<SpatialVector>.Info as OperationInfoSpatialVector; } }

		public override SpatialVector ConstInt(int value)
		{
			return new SpatialVector(value, 0, 0);
		}

		public override SpatialVector ConstReal(double value)
		{
			return new SpatialVector(value, 0, 0);
		}

		public override SpatialVector ConstInvalid()
		{
			return SpatialVector.NaN;
		}

		public override bool IsSameValue(SpatialVector value, int compareValue)
		{
			// Y and Z must be near 0 and X near compareValue, each tested with the double info's
			// MayEquals.
			bool ret =
				OperationInfoDouble.Info.MayEquals(value.Y, 0)
				&& OperationInfoDouble.Info.MayEquals(value.Z, 0)
				&& OperationInfoDouble.Info.MayEquals(value.X, compareValue);
			return ret;
		}

		public override bool IsValid(SpatialVector value)
		{
			bool ret = !value.IsNaN;
			return ret;
		}

		public override bool IsParseDefined
		{
			get { return true; }
		}

		public override bool TryParse(string s, NumberFormat format, out SpatialVector result)
		{
			// Fields are read in X, Y, Z order; on failure the result is NaN.
			if (!TryPaese3(s, out var ret0, out var ret1, out var ret2, format, _separator))
			{
				result = SpatialVector.NaN;
				return false;
			}
			result = new SpatialVector(ret0, ret1, ret2);
			return true;
		}

		public override string ToString(SpatialVector value, NumberFormat format)
		{
			return ToString3(value.X, value.Y, value.Z, format, _separator);
		}


		/// <exception cref="ArgumentNullException"/>
		internal static string ToString3(double a, double b, double c, NumberFormat format, string[] separator)
		{
			Checker.ArgumentNotNull(format, 2, null);
			// Only the first separator entry is used. For example, with a separator of ", " the
			// parts come out as a, ", ", b, ", ", c.
			string ret = OperationInfoConverter.ToString(a, format) + separator[0] + OperationInfoConverter.ToString(b, format) + separator[0] + OperationInfoConverter.ToString(c, format);
			return ret;
		}

		/// <exception cref="ArgumentNullException"/>
		internal static bool TryPaese3(string s, out double a, out double b, out double c, NumberFormat format, string[] separator)
		{
			Checker.ArgumentNotNull(s, 2, null);
			Checker.ArgumentNotNull(format, 2, null);
			// Empty pieces are dropped, so repeated separators such as "1  2 3" with a
			// single-space separator still give three fields.
			var param = s.Split(separator, StringSplitOptions.RemoveEmptyEntries);
			// Fields past the third are ignored, so "1 2 3 4" parses as (1, 2, 3); fewer than
			// three fails.
			if (3 <= param.Length)
			{
				var doubleInfo = OperationInfoDouble.Info;
				if (doubleInfo.TryParse(param[0], format, out a) && doubleInfo.TryParse(param[1], format, out b) && doubleInfo.TryParse(param[2], format, out c))
				{
					return true;
				}
			}
			// Reached on any failure, including when only the second or third field is bad, so
			// values already parsed are overwritten with NaN.
			a = b = c = double.NaN;
			return false;
		}

		public override NumberFormat OutputFormat
		{
			get { return _format; }
		}

		private NumberFormat _format = NumberFormats.Real(DecimalPoint.PRE8, DecimalPoint.CROP, TextAlignment.LEFT, "-");

		public override NumberFormat InputFormat
		{
			get { return _format; }
		}

		/// <summary>
		/// Works as in the spatial-angle info: a one-element array for string.Split, and a setter
		/// that ignores null or empty input.
		/// </summary>
		readonly string[] _separator = new string[] { " " };
		public string Separator
		{
			get { return _separator[0]; }
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					_separator[0] = value;
				}
			}
		}
	}
}
