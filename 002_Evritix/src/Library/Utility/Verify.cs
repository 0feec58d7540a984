namespace Evritix.Library.Utility
{
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// Provides simple methods to help check data.
  /// </summary>
  internal static class Verify
  {
    /// <summary>
    /// Determines if the given object is a list of the given type.
    /// </summary>
    /// <typeparam name="T">
    /// The type of the list items
    /// </typeparam>
    /// <param name="obj">
    /// The object.
    /// </param>
    /// <returns>
    /// <c>true</c> if the object is a list of the given type, otherwise <c>false</c>.
    /// </returns>
    internal static bool IsListOf<T>(object obj)
    {
      // Only reference-typed sequences match IEnumerable<object>, so a list of ints or floats
      // returns false. An empty list returns true for any T.
      return (obj is IEnumerable<object>) && (obj as IEnumerable<object>).All(v => v is T);
    }

    /// <summary>
    /// Determines if the given object is a dictionary of the given type.
    /// </summary>
    /// <typeparam name="TValues">
    /// The type of the dictionary values
    /// </typeparam>
    /// <param name="obj">
    /// The object.
    /// </param>
    /// <returns>
    /// <c>true</c> if the object is a dictionary of the given type, otherwise <c>false</c>.
    /// </returns>
    internal static bool IsDictionaryOf<TValues>(object obj)
    {
      // Keys must be strings exactly; an empty dictionary returns true.
      return (obj is IDictionary<string, object>) &&
        (obj as IDictionary<string, object>).All(kvp => kvp.Value is TValues);
    }

    /// <summary>
    /// Checks if a given object is a dictionary of the given types and that it contains the given keys.
    /// </summary>
    /// <typeparam name="TValues">
    /// The type of the dictionary values.
    /// </typeparam>
    /// <param name="obj">
    /// The object to check.
    /// </param>
    /// <param name="keys">
    /// The keys to check for.
    /// </param>
    /// <returns>
    /// <c>true</c> if the object is a dictionary of the given types and contains the given keys, otherwise <c>false</c>.
    /// </returns>
    internal static bool DictionaryContains<TValues>(object obj, params string[] keys)
    {
      // Every value may be any object; only the named keys must hold a TValues.
      return DictionaryContains<object, TValues>(obj, keys);
    }

    /// <summary>
    /// Checks if a given object is a dictionary of the given types and that it contains the given keys.
    /// </summary>
    /// <typeparam name="TAllValues">
    /// The type of all the dictionary values. This is usually `object`.
    /// </typeparam>
    /// <typeparam name="TValues">
    /// The type of the dictionary values.
    /// </typeparam>
    /// <param name="obj">
    /// The object to check.
    /// </param>
    /// <param name="keys">
    /// The keys to check for.
    /// </param>
    /// <returns>
    /// <c>true</c> if the object is a dictionary of the given types and contains the given keys, otherwise <c>false</c>.
    /// </returns>
    internal static bool DictionaryContains<TAllValues, TValues>(object obj, params string[] keys)
    {
      if (!IsDictionaryOf<TAllValues>(obj))
      {
        return false;
      }

      // Safe to read as a dictionary because the check above passed.
      IDictionary<string, TAllValues> dict = obj as IDictionary<string, TAllValues>;

      // False if any key is absent or its value is not a TValues; with no keys given it is true
      // for any matching dictionary.
      return !keys.Any(key => !dict.ContainsKey(key) || !((object)dict[key] is TValues));
    }

    /// <summary>
    /// Determines if a value is in the given range.
    /// </summary>
    /// <param name="minimum">
    /// The minimum point of the range.
    /// </param>
    /// <param name="maximum">
    /// The maximum point of the range.
    /// </param>
    /// <param name="value">
    /// The value to check.
    /// </param>
    /// <returns>
    /// <c>true</c> if <code>value</code> is in the range <code>[minimum, maximum]</code>
    /// </returns>
    internal static bool ValueInRange(float minimum, float maximum, float value)
    {
      // Both ends are inclusive; a NaN value is never in range.
      return value >= minimum && value <= maximum;
    }
  }
}
