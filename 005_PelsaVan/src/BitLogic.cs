namespace PelsaVan
{
	/// <summary>
	/// 整数のビット演算による計算。
	/// </summary>
	public static class BitLogic
	{
		/// <summary>
		/// 0以上<paramref name="modulo"/>未満の剰余を返します。
		/// </summary>
		public static int ModAdd(int value, int modulo)
		{
			var answer = value % modulo;
			return answer < 0 ? answer + modulo : answer;
		}

		/// <summary>
		/// 0以上|<paramref name="modulo"/>|未満の剰余を返します。
		/// </summary>
		public static int ModAbs(int value, int modulo)
		{
			return ModAdd(value, modulo < 0 ? -modulo : modulo);
		}

		/// <summary>
		/// 整数の平方根(切り捨て)を、ビットごとに求めます。負の値には0を返します。
		/// </summary>
		public static int Sqrt(int value)
		{
			int answer = 0;
			for (int bit = 1 << 30; bit != 0; bit >>= 2)
			{
				if (value >= answer + bit)
				{
					value -= answer + bit;
					answer = (answer >> 1) + bit;
				}
				else
				{ answer >>= 1; }
			}
			return answer;
		}
	}
}
