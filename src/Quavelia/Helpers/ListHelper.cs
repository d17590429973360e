/*
 * Adds a random-pick extension for lists, where an empty list yields the type's default instead of
 * throwing.
 */
using System;
using System.Collections.Generic;

namespace Quavelia.Helpers
{
    public static class ListHelper
	{
        public static T RandomEntry<T>(this List<T> list)
        {
            if (list.Count == 0) return default(T);
            return list[Random.Shared.Next(0, list.Count)];
        }
    }
}
