/*
 * Extends ListView with two bindable properties, a load-more command and a column spacing, that
 * XAML can bind. This class only stores them and uses neither of them itself.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    public class GridListView : ListView
    {
        public static readonly BindableProperty LoadMoreCommandProperty = BindableProperty.Create(nameof(LoadMoreCommand), typeof(ICommand), typeof(GridListView), null, BindingMode.OneWay);

        /// <summary>
        /// The default is 0, cast to double so that it matches the property's declared type.
        /// </summary>
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(GridListView), (double)0, BindingMode.OneWay);

        public ICommand LoadMoreCommand
        {
            get => (ICommand)GetValue(LoadMoreCommandProperty);
            set => SetValue(LoadMoreCommandProperty, value);
        }

        public double ColumnSpacing
        {
            get => (double)GetValue(ColumnSpacingProperty);
            set => SetValue(ColumnSpacingProperty, value);
        }
    }
}
