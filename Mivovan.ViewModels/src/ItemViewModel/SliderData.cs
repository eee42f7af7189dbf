/*
 * Pairs a slider's kind with its integer value as a plain settable record.
 */
namespace Mivovan.ViewModels.ItemViewModel
{
    public class SliderData
    {
        public SliderType SliderType { get; set; }
        public int SliderValue { get; set; }
    }
}
