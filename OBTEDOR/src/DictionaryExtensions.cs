/*
 * Linear search of a dictionary for a key whose value equals the given one under the default
 * comparer. A null dictionary throws, and no match returns default(TKey).
 */
using System;
using System.Collections.Generic;

public static class DictionaryExtensions
{
  public static TKey FindKeyByValue<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TValue value)
  {
    if (dictionary == null)
      throw new ArgumentNullException("dictionary");

    foreach (KeyValuePair<TKey, TValue> kvp in dictionary)
      if (EqualityComparer<TValue>.Default.Equals(value, kvp.Value))
        return kvp.Key;

    return default(TKey);
  }
}
