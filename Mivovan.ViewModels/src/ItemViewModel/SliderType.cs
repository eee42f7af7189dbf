/*
 * Enum distinguishing the font-size slider from the image-size slider.
 */
namespace Mivovan.ViewModels.ItemViewModel
{
    public enum SliderType
    {
        FontSizeChangeSlider,
        ImageSizeChangeSlider
    }
}
