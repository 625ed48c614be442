/*
 * Tags reported errors as merge errors or diff errors; only these two kinds exist.
 */
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.SemanticMerge;
using Codice.Utils;
using PlasticGui;
using PlasticGui.Gui;
using Codice.LogWrapper;

namespace SemanticMergeAvalonia
{
    enum ErrorsType
    {
        MergeErrors,
        DiffErrors
    }
}
