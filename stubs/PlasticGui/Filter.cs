// Stand-in for the GUI library's text filter of lists and tables: plain text matches any column
// that contains it; "column:text" parts must each match their column.
using System;
using System.Collections.Generic;

namespace PlasticGui
{
    public class Filter
    {
        public interface IFilterableRow
        {
            string GetColumnText(string columnName);
        }

        public string FilterString { get; private set; }

        public bool IsEmpty
        {
            get { return string.IsNullOrWhiteSpace(FilterString); }
        }

        public bool IsNonParameterizedFilter
        {
            get { return mParameters.Count == 0; }
        }

        public Filter(string filterString)
        {
            FilterString = filterString ?? string.Empty;

            foreach (string part in FilterString.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = part.IndexOf(':');

                if (colon > 0 && colon < part.Length - 1)
                    mParameters[part.Substring(0, colon)] = part.Substring(colon + 1);
            }
        }

        public bool IsMatch(IFilterableRow row, List<string> columnNames)
        {
            if (IsEmpty)
                return true;

            if (IsNonParameterizedFilter)
                return columnNames.Exists(c => MatchFull(row.GetColumnText(c)));

            return columnNames.TrueForAll(c => MatchParameter(row.GetColumnText(c), c));
        }

        public bool MatchFull(string value)
        {
            if (IsEmpty)
                return true;

            return value != null
                && value.IndexOf(FilterString.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public bool MatchParameter(string value, string columnName)
        {
            foreach (KeyValuePair<string, string> parameter in mParameters)
            {
                if (!parameter.Key.Equals(columnName, StringComparison.OrdinalIgnoreCase))
                    continue;

                return value != null
                    && value.IndexOf(parameter.Value, StringComparison.OrdinalIgnoreCase) >= 0;
            }

            return true;
        }

        readonly Dictionary<string, string> mParameters =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
}
