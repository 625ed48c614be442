/*
 * Callback that receives the new column guide positions as a sequence of integers when they
 * change.
 */
using System.Collections.Generic;

namespace PlasticAvalonia.Preferences.CodeEditor
{
    interface IColumnGuidesListener
    {
        void OnColumnGuidesChanged(IEnumerable<int> columnGuides);
    }
}
