/*
 * Finds the index of the smallest int in a list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SydaVio.Extensions
{
    public static class ListExtensions
    {
        public static int IndexOfMin(this IList<int> self)
        {
            // Null and empty lists throw instead of returning an index, because no index is valid
            // for them.
            if (self == null)
            {
                throw new ArgumentNullException("self");
            }

            if (self.Count == 0)
            {
                throw new ArgumentException("List is empty.", "self");
            }

            int min = self[0];
            int minIndex = 0;

            for (int i = 1; i < self.Count; ++i)
            {
                // Strict less-than keeps the first of several equal minimums: for [3, 1, 1] the
                // result is 1, not 2.
                if (self[i] < min)
                {
                    min = self[i];
                    minIndex = i;
                }
            }

            return minIndex;
        }
    }
}
