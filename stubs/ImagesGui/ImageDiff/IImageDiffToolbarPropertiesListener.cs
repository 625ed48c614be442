// Stands in for the image library's image diff toolbar callback: the properties toggle was clicked.
namespace ImagesGui.ImageDiff
{
    public interface IImageDiffToolbarPropertiesListener
    {
        void PropertiesButtonClicked(bool isChecked);
    }
}
