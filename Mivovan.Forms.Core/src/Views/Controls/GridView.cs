/*
 * Holds the configuration of an item grid as bindable properties: the items and their template,
 * item size, row and column spacing, a per-row limit, content and section padding, scrolling, and
 * a load-more command. The control does no layout of its own here. ReloadData hands the reload to
 * whatever IGridViewProvider has been assigned, and nothing happens when none has. Selection flows
 * the other way: a caller reports a chosen item through InvokeItemSelectedEvent, which raises
 * ItemSelected. Every property binds OneWay by default, so the grid never writes values back to a
 * view model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Input;

using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    public class GridView : ContentView
    {
        /// <summary>
        /// Typed as the non-generic IList, so a list of any item type can be bound; the default is
        /// null.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            propertyName: nameof(ItemsSource),
            returnType: typeof(IList),
            declaringType: typeof(GridView),
            defaultValue: default(IList),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Template used to build each item's view; null by default.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            propertyName: nameof(ItemTemplate),
            returnType: typeof(DataTemplate),
            declaringType: typeof(GridView),
            defaultValue: default(DataTemplate),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Gaps between rows and, below, between columns, both 0 by default.
        /// </summary>
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(
            propertyName: nameof(RowSpacing),
            returnType: typeof(double),
            declaringType: typeof(GridView),
            defaultValue: default(double),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Defaults to -1 rather than a positive count; this class stores the value but does not
        /// interpret it.
        /// </summary>
        public static readonly BindableProperty MaxItemsPerRowProperty = BindableProperty.Create(
            propertyName: nameof(MaxItemsPerRow),
            returnType: typeof(int),
            declaringType: typeof(GridView),
            defaultValue: -1,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty CenterAsFilledRowProperty = BindableProperty.Create(
           propertyName: nameof(CenterAsFilledRow),
           returnType: typeof(bool),
           declaringType: typeof(GridView),
           defaultValue: false,
           defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Unlike CenterAsFilledRow, which defaults to false, scrolling defaults to true.
        /// </summary>
        public static readonly BindableProperty IsScrollEnabledProperty = BindableProperty.Create(
           propertyName: nameof(IsScrollEnabled),
           returnType: typeof(bool),
           declaringType: typeof(GridView),
           defaultValue: true,
           defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(
            propertyName: nameof(ColumnSpacing),
            returnType: typeof(double),
            declaringType: typeof(GridView),
            defaultValue: default(double),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// ItemWidth (135) and ItemHeight (400) are stored apart from ItemSize, whose default is
        /// 156 by 400. Nothing here keeps them in step, so setting one leaves the other unchanged.
        /// </summary>
        public static readonly BindableProperty ItemWidthProperty = BindableProperty.Create(
            propertyName: nameof(ItemWidth),
            returnType: typeof(double),
            declaringType: typeof(GridView),
            defaultValue: 135d,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ItemHeightProperty = BindableProperty.Create(
            propertyName: nameof(ItemHeight),
            returnType: typeof(double),
            declaringType: typeof(GridView),
            defaultValue: 400d,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Content padding and section padding each have four independent sides, all defaulting to
        /// 0.
        /// </summary>
        public static readonly BindableProperty ContentPaddingLeftProperty = BindableProperty.Create(
            propertyName: nameof(ContentPaddingLeft),
            returnType: typeof(double),
            declaringType: typeof(GridView),
            defaultValue: default(double),
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ContentPaddingRightProperty = BindableProperty.Create(
            propertyName: nameof(ContentPaddingRight),
            returnType: typeof(double),
            declaringType: typeof(GridView),
            defaultValue: default(double),
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ContentPaddingBottomProperty = BindableProperty.Create(
            propertyName: nameof(ContentPaddingBottom),
            returnType: typeof(double),
            declaringType: typeof(GridView),
            defaultValue: default(double),
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty SectionPaddingBottomProperty = BindableProperty.Create(
            propertyName: nameof(SectionPaddingBottom),
            returnType: typeof(double),
            declaringType: typeof(GridView),
            defaultValue: default(double),
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty SectionPaddingTopProperty = BindableProperty.Create(
             propertyName: nameof(SectionPaddingTop),
             returnType: typeof(double),
             declaringType: typeof(GridView),
             defaultValue: default(double),
             defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty SectionPaddingLeftProperty = BindableProperty.Create(
             propertyName: nameof(SectionPaddingLeft),
             returnType: typeof(double),
             declaringType: typeof(GridView),
             defaultValue: default(double),
             defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty SectionPaddingRightProperty = BindableProperty.Create(
           propertyName: nameof(SectionPaddingRight),
           returnType: typeof(double),
           declaringType: typeof(GridView),
           defaultValue: default(double),
           defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ContentPaddingTopProperty = BindableProperty.Create(
            propertyName: nameof(ContentPaddingTop),
            returnType: typeof(double),
            declaringType: typeof(GridView),
            defaultValue: default(double),
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ItemSizeProperty = BindableProperty.Create(
            propertyName: nameof(ItemSize),
            returnType: typeof(Size),
            declaringType: typeof(GridView),
            defaultValue: new Size(156, 400),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Command bound for loading further items; this class stores it but never executes it.
        /// </summary>
        public static readonly BindableProperty LoadMoreCommandProperty = BindableProperty.Create(
            propertyName: nameof(LoadMoreCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(GridView),
            defaultValue: default(ICommand),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Raised only by InvokeItemSelectedEvent, carrying the selected item in GridEventArgs.
        /// </summary>
        public event EventHandler<GridEventArgs<object>> ItemSelected;

        /// <summary>
        /// A settable delegate property rather than an event, so any holder of the grid can replace
        /// or clear the handler as well as add to it; OnItemsAdded invokes it.
        /// </summary>
        public NotifyCollectionChangedEventHandler ItemsAdded { get; set; }

        /// <summary>
        /// Assigned from outside; ReloadData has no effect while it is null.
        /// </summary>
        public IGridViewProvider GridViewProvider { get; set; }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public Size ItemSize
        {
            get { return (Size)GetValue(ItemSizeProperty); }
            set { SetValue(ItemSizeProperty, value); }
        }

        public ICommand LoadMoreCommand
        {
            get { return (ICommand)GetValue(LoadMoreCommandProperty); }
            set { SetValue(LoadMoreCommandProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public double RowSpacing
        {
            get { return (double)GetValue(RowSpacingProperty); }
            set { SetValue(RowSpacingProperty, value); }
        }

        public int MaxItemsPerRow
        {
            get { return (int)GetValue(MaxItemsPerRowProperty); }
            set { SetValue(MaxItemsPerRowProperty, value); }
        }

        public double ColumnSpacing
        {
            get { return (double)GetValue(ColumnSpacingProperty); }
            set { SetValue(ColumnSpacingProperty, value); }
        }

        public bool CenterAsFilledRow
        {
            get { return (bool)GetValue(CenterAsFilledRowProperty); }
            set { SetValue(CenterAsFilledRowProperty, value); }
        }

        public bool IsScrollEnabled
        {
            get { return (bool)GetValue(IsScrollEnabledProperty); }
            set { SetValue(IsScrollEnabledProperty, value); }
        }

        public double ItemWidth
        {
            get { return (double)GetValue(ItemWidthProperty); }
            set { SetValue(ItemWidthProperty, value); }
        }

        public double ItemHeight
        {
            get { return (double)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }

        public double ContentPaddingLeft
        {
            get { return (double)GetValue(ContentPaddingLeftProperty); }
            set { SetValue(ContentPaddingLeftProperty, value); }
        }

        public double ContentPaddingRight
        {
            get { return (double)GetValue(ContentPaddingRightProperty); }
            set { SetValue(ContentPaddingRightProperty, value); }
        }

        public double ContentPaddingTop
        {
            get { return (double)GetValue(ContentPaddingTopProperty); }
            set { SetValue(ContentPaddingTopProperty, value); }
        }

        public double ContentPaddingBottom
        {
            get { return (double)GetValue(ContentPaddingBottomProperty); }
            set { SetValue(ContentPaddingBottomProperty, value); }
        }

        public double SectionPaddingTop
        {
            get { return (double)GetValue(SectionPaddingTopProperty); }
            set { SetValue(SectionPaddingTopProperty, value); }
        }

        public double SectionPaddingBottom
        {
            get { return (double)GetValue(SectionPaddingBottomProperty); }
            set { SetValue(SectionPaddingBottomProperty, value); }
        }

        public double SectionPaddingLeft
        {
            get { return (double)GetValue(SectionPaddingLeftProperty); }
            set { SetValue(SectionPaddingLeftProperty, value); }
        }

        public double SectionPaddingRight
        {
            get { return (double)GetValue(SectionPaddingRightProperty); }
            set { SetValue(SectionPaddingRightProperty, value); }
        }

        /// <summary>
        /// Wraps the item in a new GridEventArgs on each call and does nothing when no handler is
        /// attached.
        /// </summary>
        public void InvokeItemSelectedEvent(object sender, object item)
        {
            ItemSelected?.Invoke(sender, new GridEventArgs<object>(item));
        }

        /// <summary>
        /// Has the shape of a property-changed callback and casts newValue to bool, so it fits only
        /// a bool property. When the new value is true, it calls ItemsAdded with an Add
        /// notification over an empty list, which signals that items were added without naming
        /// them; false does nothing.
        /// </summary>
        protected static void OnItemsAdded(BindableObject bindable, object oldValue, object newValue)
        {
            // The cast throws if the callback is attached to anything other than a GridView.
            var bindableControl = (GridView)bindable;

            if ((bool)newValue)
            {
                bindableControl.ItemsAdded?.Invoke(bindableControl, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new List<object>()));
            }
        }

        /// <summary>
        /// The provider does the actual reload; without one, the call quietly has no effect.
        /// </summary>
        public void ReloadData()
        {
            GridViewProvider?.ReloadData();
        }
    }
}
