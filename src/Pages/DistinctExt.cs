/*
 * Lazily yields the first element for each distinct key, in source order, and remembers the keys
 * it has already seen in a hash set.
 */
using System;
using System.Collections.Generic;

namespace Panacea.Pages
{
        public static class DistinctExt
        {
            public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector)
            {
                HashSet<TKey> seenKeys = new HashSet<TKey>();
                foreach (TSource element in source)
                {
                    // Add returns false for a repeated key, so later duplicates are skipped.
                    if (seenKeys.Add(keySelector(element)))
                    {
                        yield return element;
                    }
                }
            }
    }
}
