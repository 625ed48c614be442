// Stands in for the UI framework's column comparers: how a column's values sort for its type.
using System;
using System.Collections.Generic;

namespace AppUiFramework.DataGrid.CellPanels
{
    public static class BuildPlasticTableComparer<T>
    {
        public static IComparer<T> Build(PlasticTableColumn.Type type, Func<T, object> getValue)
        {
            return Comparer<T>.Create((x, y) => Compare(type, getValue(x), getValue(y)));
        }

        /// <summary>
        /// Names and texts sort as people read them (ignoring case, numbers by value); other values
        /// by their own order.
        /// </summary>
        static int Compare(PlasticTableColumn.Type type, object x, object y)
        {
            if (x == null || y == null)
                return x == null ? (y == null ? 0 : -1) : 1;

            if (x is string || y is string)
            {
                return StringComparer.Create(
                    System.Globalization.CultureInfo.CurrentCulture,
                    System.Globalization.CompareOptions.IgnoreCase | System.Globalization.CompareOptions.NumericOrdering)
                    .Compare(x.ToString(), y.ToString());
            }

            IComparable comparable = x as IComparable;
            return comparable != null ? comparable.CompareTo(y) : 0;
        }
    }
}
