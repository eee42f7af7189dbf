/*
 * Shows one child view per item of a bound collection by creating a view from ItemTemplate and
 * setting that item as its BindingContext. Setting either ItemTemplate or ItemsSource calls
 * FillData, which rebuilds every child from scratch. When the source implements
 * INotifyCollectionChanged, this instance subscribes to it, drops its subscription to the previous
 * source, and rebuilds on each change, so a list of three items always yields three children.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq.Expressions;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    /// <summary>
    /// Control that can be connected to a collection and will create a view for each item
    /// </summary>
    public class ItemsControl: StackLayout
    {
        /// <summary>
        /// Static, so it is shared by every ItemsControl; instances observe their own
        /// collection directly and do not subscribe to it.
        /// </summary>
        private static event EventHandler<NotifyCollectionChangedEventArgs> _collectionChanged;

        /// <summary>
        /// Any new template rebuilds the existing children, so views already shown are replaced.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create<ItemsControl, DataTemplate>(w => w.ItemTemplate, 
                null,
                propertyChanged: (bindable, oldvalue, newvalue) => ((ItemsControl)bindable).FillData());


        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create<ItemsControl, IEnumerable>(
                w => w.ItemsSource, default(IEnumerable),propertyChanged: ItemsSource_OnPropertyChanged);

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate) GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable) GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        private static void ItemsSource_OnPropertyChanged(BindableObject bindable, IEnumerable oldvalue,
            IEnumerable newvalue)
        {
            // Detaching from the old collection stops it from rebuilding this control after the
            // source has been replaced.
            if (oldvalue != null && oldvalue is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)oldvalue).CollectionChanged -= ((ItemsControl)bindable).OnCollectionChanged;
            }

            // A plain IEnumerable without change notification is shown once and is only refreshed
            // when ItemsSource or ItemTemplate is set again.
            if (newvalue != null && newvalue is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)newvalue).CollectionChanged += ((ItemsControl)bindable).OnCollectionChanged;
            }

            ((ItemsControl)bindable).FillData();
        }

        public ItemsControl()
        {
            // Collection changes are observed per instance in ItemsSource_OnPropertyChanged.
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            FillData();
        }

        private void FillData()
        {
            // Children are cleared before the null checks, so a null source or template leaves the
            // control empty.
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
            {
                return;
            }

            foreach (var model in ItemsSource)
            {
                // The template is instantiated once per item, so no view is shared between items.
                var view = ItemTemplate.CreateContent() as View;
                // If the template content is not a View, the loop ends and only the children added
                // so far stay.
                if (view == null)
                {
                    return;
                }

                view.BindingContext = model;
                Children.Add(view);
            }
        }

        private static void ItemsSource_OnItemChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _collectionChanged?.Invoke(null, e);
        }

        private void OnSizeChanged()
        {
            ForceLayout();
        }
    }
}
