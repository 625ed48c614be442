// Stand-in for the GUI library's text filter of a table's rows: plain text keeps the rows where any
// column holds it; "column:text" parts must each match their column.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PlasticGui
{
    public class TableFilter<T>
    {
        public TableFilter(List<string> columnNames, Func<string, T, string> getColumnText)
        {
            mColumnNames = columnNames;
            mGetColumnText = getColumnText;
        }

        public IList<T> Filter(string filterText, IList<T> rows)
        {
            Filter filter = new Filter(filterText);

            if (filter.IsEmpty)
                return rows;

            return rows.Where(row => filter.IsNonParameterizedFilter ?
                mColumnNames.Any(c => filter.MatchFull(mGetColumnText(c, row))) :
                mColumnNames.All(c => filter.MatchParameter(mGetColumnText(c, row), c))).ToList();
        }

        readonly List<string> mColumnNames;
        readonly Func<string, T, string> mGetColumnText;
    }
}
