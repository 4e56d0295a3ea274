namespace TwoDeePSM
{
	/// <summary>
	/// A reusable StringBuilder for per-frame text: numbers are appended digit by digit, so no
	/// strings are made.
	/// </summary>
	public class NTStringBuilder
	{
		public System.Text.StringBuilder StringBuilder { get; private set; }

		public NTStringBuilder(int iCapacity)
		{
			StringBuilder = new System.Text.StringBuilder(iCapacity);
		}

		public void Clear()
		{
			StringBuilder.Length = 0;
		}

		public void Append(string sz)
		{
			StringBuilder.Append(sz);
		}

		/// <summary>
		/// Zero-pads to iMinDigits: 5 with 2 digits gives "05".
		/// </summary>
		public void AppendNumber(int iValue, int iMinDigits = 1)
		{
			if (iValue < 0)
			{
				StringBuilder.Append('-');
				iValue = -iValue;
			}
			int iStart = StringBuilder.Length;
			int iDigits = 0;
			do
			{
				StringBuilder.Insert(iStart, (char)('0' + iValue % 10));
				iValue /= 10;
			}
			while (++iDigits < iMinDigits || iValue > 0);
		}

		public int Length()
		{
			return StringBuilder.Length;
		}

		public char GetChar(int i)
		{
			return StringBuilder[i];
		}
	}
}
