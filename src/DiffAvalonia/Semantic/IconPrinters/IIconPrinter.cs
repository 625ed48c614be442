/*
 * Maps a tree Declaration to an Avalonia IImage; each implementation chooses the picture.
 */
using Avalonia.Media;

using Codice.Tree;

namespace DiffAvalonia.Semantic.IconPrinters
{
    public interface IIconPrinter
    {
        IImage GetImage(Declaration declaration);
    }
}
