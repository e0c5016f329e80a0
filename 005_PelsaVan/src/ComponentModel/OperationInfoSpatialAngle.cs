/*
 * Supplies operation info for SpatialAngle. Integer and real constants set only the yaw argument,
 * and NaN marks an invalid angle. Text is three numbers in yaw, pitch, roll order, joined by a
 * separator. Parsing and formatting use the static three-number helpers on
 * OperationInfoSpatialVector, and one format object serves as both the input and the output
 * format.
 */
using PelsaVan;
using PelsaVan.ComponentModel;
using PelsaVan.Numerics.Spatial;
using PelsaVan.Text;

namespace PelsaVan.ComponentModel
{
	public class OperationInfoSpatialAngle : OperationInfo<SpatialAngle>
	{
		/// <summary>
		/// Reuses the registered info when it is of this class; otherwise registers one first and
		/// then reads it back.
		/// </summary>
		public new static OperationInfoSpatialAngle Info { get { var val = OperationInfo<SpatialAngle>.Info as OperationInfoSpatialAngle; if (null != val) { return val; } OperationInfo<SpatialAngle>.InformationItemSet<OperationInfoSpatialAngle>(); return OperationInfo<SpatialAngle>.Info as OperationInfoSpatialAngle; } }

		public override SpatialAngle ConstInt(int value)
		{
			return new SpatialAngle(value, 0, 0);
		}

		public override SpatialAngle ConstReal(double value)
		{
			return new SpatialAngle(value, 0, 0);
		}

		public override SpatialAngle ConstInvalid()
		{
			return SpatialAngle.NaN;
		}

		public override bool IsSameValue(SpatialAngle value, int compareValue)
		{
			// Compares as a plain number, where roll and pitch must be near 0 and yaw near
			// compareValue, using the double info's MayEquals.
			bool ret =
				OperationInfoDouble.Info.MayEquals(value.Roll, 0)
				&& OperationInfoDouble.Info.MayEquals(value.Pitch, 0)
				&& OperationInfoDouble.Info.MayEquals(value.Yaw, compareValue);
			return ret;
		}

		public override bool IsValid(SpatialAngle value)
		{
			bool ret = !value.IsNaN;
			return ret;
		}

		public override bool IsParseDefined
		{
			get { return true; }
		}

		public override bool TryParse(string s, NumberFormat format, out SpatialAngle result)
		{
			// The three parsed fields map in order to yaw, pitch and roll. Any failure yields NaN
			// and false.
			if (!OperationInfoSpatialVector.TryPaese3(s, out var y, out var p, out var r, format, _separator))
			{
				result = SpatialAngle.NaN;
				return false;
			}
			result = new SpatialAngle(y, p, r);
			return true;
		}

		public override string ToString(SpatialAngle value, NumberFormat format)
		{
			return OperationInfoSpatialVector.ToString3(value.Yaw, value.Pitch, value.Roll, format, _separator);
		}

		public override NumberFormat OutputFormat
		{
			get { return _format; }
		}

		private NumberFormatEditable _format = NumberFormats.Real(DecimalPoint.PRE8, DecimalPoint.CROP, TextAlignment.LEFT, "-");

		public override NumberFormat InputFormat
		{
			get { return _format; }
		}

		/// <summary>
		/// Kept in a one-element array so it can be passed straight to string.Split as the
		/// separator list. Setting null or empty is ignored and the previous separator stays.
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
