/*
 * Three outcomes that a pattern Check returns; Unmatched is zero, the default value.
 */
namespace PelsaVan.Collections.Generic
{
	public enum PatternMatchingResult
	{
		Unmatched = 0,
		Matched,
		Continuing,
	}
}
