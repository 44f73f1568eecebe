/*
 * Holds two process-wide string-to-int tables; both start null, since neither has an initializer.
 */
using System.Collections.Generic;

class CounterRegistry
{
	internal static Dictionary<string, int> Counters;

	internal static Dictionary<string, int> Totals;

}
