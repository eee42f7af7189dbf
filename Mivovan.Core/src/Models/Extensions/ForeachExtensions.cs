/*
 * Adds a ForEach to any sequence that runs the action on each item in enumeration order. A null
 * sequence throws, and on a List<T> the instance List.ForEach is chosen instead.
 */
using System;
using System.Collections.Generic;

namespace Mivovan.Core.Models.Extensions
{
    public static class ForeachExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> list, Action<T> action)
        {
            foreach (T obj in list)
                action(obj);
        }
    }
}
