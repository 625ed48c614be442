// Stands in for the GUI library's view of a table it fills: the rows, the rows to select and the
// filter text typed by the user.
using System.Collections.Generic;

namespace PlasticGui
{
    public interface IPlasticTable<T>
    {
        void FillEntriesAndSelectRows(IList<T> entries, IList<T> rowsToSelect, string filterText);
    }
}
