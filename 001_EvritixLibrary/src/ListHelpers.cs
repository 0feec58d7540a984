/*
 * ReturnAndClear copies a list into a new one and then empties the original, so the caller holds a
 * snapshot that later additions do not change.
 */
namespace Evritix.Library
{
    #region Using Directives

    using System.Collections.Generic;

    #endregion

    internal static class ListHelpers
    {
        #region Methods

        internal static List<T> ReturnAndClear<T>(this List<T> list)
        {
            var newList = new List<T>(list);
            list.Clear();

            return newList;
        }

        #endregion
    }
}
