/*
 * Adds FindIndex to any sequence: it returns the zero-based position of the first item matching
 * the predicate, or -1 if none matches; null arguments throw.
 */
using System;
using System.Collections.Generic;

public static class LinqExtension
{
  public static int FindIndex<T>(this IEnumerable<T> items, Func<T, bool> predicate)
  {
    if (items == null) throw new ArgumentNullException("items");
    if (predicate == null) throw new ArgumentNullException("predicate");
    int retVal = 0;
    foreach (var item in items)
    {
      if (predicate(item)) return retVal;
      retVal++;
    }
    return -1;
  }
}
