/*
 * Checks the shape of loosely typed values, such as dictionaries taken from device messages,
 * before code casts their entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evritix.Library.Utility
{
	internal static class Verify
	{
		internal static bool IsListOf<T>(Object obj)
		{
			return obj is IEnumerable<object> && (obj as IEnumerable<object>).All(v => v is T);
		}

		internal static bool IsDictionaryOf<TValues>(Object obj)
		{
			return obj is IDictionary<string, object> && (obj as IDictionary<string, object>).All(kvp => kvp.Value is TValues);
		}

		internal static bool DictionaryContains<TValues>(Object obj, params string[] keys)
		{
            return DictionaryContains<Object, TValues>(obj, keys);
		}

		internal static bool DictionaryContains<TAllValues, TValues>(Object obj, params string[] keys)
		{

			// Any null value fails this check, even when the value type is object, because null is
			// never of a type.
			if(!IsDictionaryOf<TAllValues>(obj))
			{
				return false;
			}
			var dict = obj as IDictionary<string, TAllValues>;
			// Every key must be present with a value of TValues; passing no keys returns true.
			return !keys.Any(key => !dict.ContainsKey(key) || !((dict[key]) is TValues));
		}

		internal static bool ValueInRange(float minimum,float maximum,float value)
		{
			// Both bounds are inclusive, and NaN is never in range.
			return value >= minimum && value <= maximum;
		}
	}
}
