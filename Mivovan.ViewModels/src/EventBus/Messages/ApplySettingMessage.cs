/*
 * Event bus message carrying an integer value together with its SliderType.
 */
using System;
using Mivovan.Core.Models.Book;
using Mivovan.ViewModels.ItemViewModel;

namespace Mivovan.ViewModels.EventBus.Messages
{
    public class ApplySettingMessage
    {
        public int Value { get; set; }

        public SliderType Type { get; set; }
    }
}
