namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// A pattern checked item by item against a sequence.
	/// </summary>
	public interface IMatchingPattern<in T>
	{
		void Reset();
		PatternMatchingResult Check(int patternInnerIndex, int patternIndex, int itemIndex, T item);
		void SetStateMatched(bool matched, int patternInnerIndex);
	}
}
