/*
 * Holds an immutable triple of yaw, pitch and roll angles and gives it vector-like arithmetic,
 * equality and enumeration so it can be used through the IVector<double> interface. Every
 * operation builds a new value from the three components rather than changing one, and the binary
 * operators route through Add, ToMinus and Multiply. LimitRange wraps each component into the
 * range from -π to π, Direction turns yaw and pitch into a unit vector, and formatting is handed
 * to OperationInfoSpatialAngle.Info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics.Spatial
{
	/// <summary>
	/// 3次元空間での角度を表す型
	/// </summary>
	[Serializable]
	public struct SpatialAngle : IEquatable<SpatialAngle>, IVector<double>
	{
		/// <summary>
		/// 正規値ではないことを表すインスタンスを得ます。
		/// </summary>
		public static SpatialAngle NaN { get { return new SpatialAngle(Double.NaN, Double.NaN, Double.NaN); } }

		/// <summary>
		/// 正規値であるかどうかを示す値を取得します。
		/// </summary>
		public bool IsNaN { get { return Double.IsNaN(Yaw) || Double.IsNaN(Pitch) || Double.IsNaN(Roll); } }

		/// <summary>
		/// The components are readonly, so a value never changes after construction; a default
		/// instance has all three at zero.
		/// </summary>
		readonly double _yaw;
		readonly double _pitch;
		readonly double _roll;

		/// <summary>
		/// 前後のロール角を取得します。
		/// </summary>
		public double Yaw { get { return this._yaw; } }

		/// <summary>
		/// 上下のロール角を取得します。
		/// </summary>
		public double Pitch { get { return this._pitch; } }

		/// <summary>
		/// 左右のロール角を取得します。
		/// </summary>
		public double Roll { get { return this._roll; } }

		/// <summary>
		/// 指定した方向の成分を取得します。
		/// </summary>
		public double this[SpatialIndex index]
		{
			get
			{
				switch (index)
				{
					// Named directions map Y to Pitch and X to Roll; Z and any unlisted value fall
					// to Yaw.
					case SpatialIndex.Y: return this.Pitch;
					case SpatialIndex.X: return this.Roll;
					case SpatialIndex.Z:
					default: return this.Yaw;
				}
			}
		}

		/// <summary>
		/// 指定した方向の成分を取得します。
		/// </summary>
		public double this[int index]
		{
			get
			{
				// The index wraps modulo 3 after taking its absolute value, so 0, 1, 2 give Yaw,
				// Pitch, Roll, 4 gives Pitch and -2 gives Roll; int.MinValue makes Math.Abs throw
				// OverflowException.
				switch (Math.Abs(index) % 3)
				{
					case 2: return this.Roll;
					case 1: return this.Pitch;
					case 0:
					default: return this.Yaw;
				}
			}
		}

		/// <summary>
		/// <see cref="SpatialAngle"/>型の新しいインスタンスを初期化します。
		/// </summary>
		public SpatialAngle(double yaw, double pitch, double roll)
		{
			this._yaw = yaw;
			this._pitch = pitch;
			this._roll = roll;
		}

		#region Override members

		/// <summary>
		/// この<see cref="SpatialAngle"/>を表す文字列を返します。
		/// </summary>
		public override string ToString()
		{
			var ope = OperationInfoSpatialAngle.Info;
			return ope.ToString(this, ope.OutputFormat);
		}

		/// <summary>
		/// <see cref="SpatialAngle"/>のハッシュ値を返します。
		/// </summary>
		public override int GetHashCode()
		{
			// Combines the component hash codes with bitwise OR, so equal angles hash alike while
			// different angles may share a code.
			return this.Yaw.GetHashCode() | this.Pitch.GetHashCode() | this.Roll.GetHashCode();
		}

		/// <summary>
		/// 指定した<see cref="Object"/>が、この<see cref="SpatialAngle"/>と等しいかどうかを決定します。
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is SpatialAngle)) return false;
			else return this.Equals((SpatialAngle)obj);
		}

		#endregion

		#region IEquatable members

		/// <summary>
		/// <see cref="SpatialAngle"/>の等値比較を行います。
		/// </summary>
		public bool Equals(SpatialAngle other)
		{
			// Uses double ==, so an angle containing NaN is never equal to itself,
			// SpatialAngle.NaN included; test IsNaN instead.
			return other.Yaw == this.Yaw && other.Pitch == this.Pitch && other.Roll == this.Roll;
		}

		#endregion

		#region IEnumerable implementation

		IEnumerator<double> IEnumerable<double>.GetEnumerator()
		{
			// Yields components in the same order as the int indexer positions 0, 1, 2.
			yield return this.Yaw;
			yield return this.Pitch;
			yield return this.Roll;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			yield return this.Yaw;
			yield return this.Pitch;
			yield return this.Roll;
		}

		IEnumerable<int> IKeyCollection<int>.Indexes { get { return Enumerable.Range(0, 3); } }

		TensorTypes IDimension.Type { get { return TensorTypes.Vector; } }

		int IDimension.Dim { get { return 3; } }

		#endregion

		#region Operator

		/// <summary>
		/// 左辺と右辺が等値である場合に値 true を返し、それ以外の場合は false を返します。
		/// </summary>
		public static bool operator ==(SpatialAngle left, SpatialAngle right)
		{
			return left.Equals(right);
		}

		/// <summary>
		/// 左辺と右辺が異なる場合に値 true を返し、それ以外の場合は false を返します。
		/// </summary>
		public static bool operator !=(SpatialAngle left, SpatialAngle right)
		{
			return !left.Equals(right);
		}

		/// <summary>
		/// 単項プラス演算を実行します。
		/// </summary>
		public static SpatialAngle operator +(SpatialAngle value)
		{
			return value;
		}

		/// <summary>
		/// 単項マイナス演算を実行します。
		/// </summary>
		public static SpatialAngle operator -(SpatialAngle value)
		{
			return value.ToMinus();
		}

		/// <summary>
		/// 加算演算を実行します。
		/// </summary>
		public static SpatialAngle operator +(SpatialAngle left, SpatialAngle right)
		{
			return left.Add(right);
		}

		/// <summary>
		/// 減算演算を実行します。
		/// </summary>
		public static SpatialAngle operator -(SpatialAngle left, SpatialAngle right)
		{
			// Negates the right side and adds, which gives the same components as Substruct.
			return left.Add(right.ToMinus());
		}


		/// <summary>
		/// 乗算演算を実行します。
		/// </summary>
		public static SpatialAngle operator *(double left, SpatialAngle right)
		{
			return right.Multiply(left);
		}

		/// <summary>
		/// 乗算演算を実行します。
		/// </summary>
		public static SpatialAngle operator *(SpatialAngle left, double right)
		{
			return left.Multiply(right);
		}

		/// <summary>
		/// 除算演算を実行します。
		/// </summary>
		public static SpatialAngle operator /(SpatialAngle left, double right)
		{
			// Scales by the reciprocal; with a zero divisor 1/right is infinite, so nonzero
			// components become infinite and zero components become NaN.
			return left.Multiply(1 / right);
		}

		/// <summary>
		/// このオブジェクトの値と指定したオブジェクトの加算結果を取得します。
		/// </summary>
		public SpatialAngle Add(SpatialAngle value)
		{
			return new SpatialAngle(this.Yaw + value.Yaw, this.Pitch + value.Pitch, this.Roll + value.Roll);
		}

		/// <summary>
		/// このオブジェクトの値と指定したオブジェクトの減算結果を取得します。
		/// </summary>
		public SpatialAngle Substruct(SpatialAngle value)
		{
			return new SpatialAngle(this.Yaw - value.Yaw, this.Pitch - value.Pitch, this.Roll - value.Roll);
		}

		/// <summary>
		/// このオブジェクトの値の符号を反転した結果を取得します。
		/// </summary>
		public SpatialAngle ToMinus()
		{
			return new SpatialAngle(-this.Yaw, -this.Pitch, -this.Roll);
		}

		/// <summary>
		/// このオブジェクトの値と指定したオブジェクトの乗算結果を取得します。
		/// </summary>
		public SpatialAngle Multiply(double value)
		{
			return new SpatialAngle(this.Yaw * value, this.Pitch * value, this.Roll * value);
		}

		/// <summary>
		/// 角度の方向を表すベクトルを取得します。
		/// </summary>
		public SpatialVector Direction
		{
			get
			{
				// Pitch is used as elevation from the XY plane and Yaw as the heading around Z;
				// Roll does not affect the result. The vector has length one, since
				// cos²(pitch)·(cos²(yaw) + sin²(yaw)) + sin²(pitch) = 1. Example: yaw π/2, pitch 0
				// gives about (0, 1, 0); pitch π/2 gives about (0, 0, 1).
				var dn = Math.Cos(this.Pitch);
				var x = Math.Cos(this.Yaw) * dn;
				var y = Math.Sin(this.Yaw) * dn;
				var z = Math.Sin(this.Pitch);

				return new SpatialVector(x, y, z);
			}
		}

		/// <summary>
		/// 値の存在する範囲を変更した結果を取得します。
		/// </summary>
		public SpatialAngle LimitRange()
		{
			return new SpatialAngle(LimitRange(this.Yaw), LimitRange(this.Pitch), LimitRange(this.Roll));
		}

		/// <summary>
		/// 指定した角度表現値を -π から +π まで範囲内に調整します。
		/// </summary>
		/// <param name="angle">角度を -π から + π までの範囲で表す値。</param>
		public static double LimitRange(double angle)
		{
			// Values in (-π, π] come back unchanged, as does NaN since both comparisons are false;
			// an infinite input becomes NaN because infinity minus Floor(infinity) is NaN.
			if (angle <= -Math.PI)
			{
				// The negative side is mirrored to the positive, wrapped, then negated back.
				// Example: -3π/2 becomes 3π/2, wk = 2.5π / 2π = 1.25, fraction 0.25 gives 0.5π - π
				// = -π/2, negated to π/2. Exactly -π gives wk 1, fraction 0, result -π negated to
				// π, so the output range is (-π, π].
				angle = -angle;
				var wk = (angle + Math.PI) / Math.PI / 2;
				angle = (wk - Math.Floor(wk)) * Math.PI * 2 - Math.PI;
				angle = -angle;
			}
			else if (angle > Math.PI)
			{
				// Example: for 3π/2, wk = -0.5π/2π = -0.25. Its fraction 0.75 gives π - 1.5π = -π/2.
				var wk = (Math.PI - angle) / Math.PI / 2;
				angle = Math.PI - (wk - Math.Floor(wk)) * Math.PI * 2;
			}
			return angle;
		}

		#endregion
	}
}
