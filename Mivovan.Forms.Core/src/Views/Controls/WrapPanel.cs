/*
 * Lays out children in wrapping columns or rows: vertically stacked children start a new column
 * when the height runs out, horizontal ones a new row when the width runs out. Children are built
 * from ItemTemplate, one per ItemsSource item with the item as BindingContext. They are rebuilt
 * whenever the source is replaced, the template changes or an observable source raises
 * CollectionChanged. Orientation and Spacing changes only force a new layout pass.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    public class WrapPanel : Layout<View>
	{
		public static readonly BindableProperty OrientationProperty =
			BindableProperty.Create (nameof (Orientation),
									 typeof (StackOrientation), typeof (WrapPanel),
									 StackOrientation.Vertical,
									 BindingMode.OneWay,
									 propertyChanged : (bindable, oldvalue, newvalue) => (bindable as WrapPanel)?.OnSizeChanged ());

		public StackOrientation Orientation
		{
			get { return (StackOrientation) GetValue (OrientationProperty); }
			set { SetValue (OrientationProperty, value); }
		}
		public static readonly BindableProperty SpacingProperty =
			BindableProperty.Create(nameof(Spacing),
									typeof(double), typeof(WrapPanel),6.0,
									propertyChanged: (bindable, oldvalue, newvalue) => (bindable as WrapPanel)?.OnSizeChanged());

		public double Spacing
		{
			get { return (double)GetValue(SpacingProperty); }
			set { SetValue(SpacingProperty, value);}
		}
		public static readonly BindableProperty ItemTemplateProperty =
			BindableProperty.Create(nameof(ItemTemplate),
									typeof(DataTemplate), typeof(WrapPanel), null,
									propertyChanged: (bindable, oldvalue, newvalue) => (bindable as WrapPanel)?.FillData());

		public DataTemplate ItemTemplate
		{
			get { return (DataTemplate)GetValue(ItemTemplateProperty); }
			set { SetValue(ItemTemplateProperty, value); }
		}
		public static readonly BindableProperty ItemsSourceProperty =
			BindableProperty.Create(nameof(ItemsSource),
									typeof(IEnumerable), typeof(WrapPanel),
									defaultValue: null,
									propertyChanged: (bindable, oldvalue, newvalue) => ItemsSource_OnPropertyChanged(bindable, (IEnumerable) oldvalue, (IEnumerable) newvalue));

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}
		/// <summary>
		/// Moves the CollectionChanged subscription from the old source to the new one, so a
		/// replaced collection stops rebuilding this panel, then rebuilds once for the new value.
		/// </summary>
		private static void ItemsSource_OnPropertyChanged(BindableObject bindable, IEnumerable oldvalue,
														 IEnumerable newvalue)
		{
			if (oldvalue != null)
			{
				if (oldvalue is INotifyCollectionChanged)
				{
					((INotifyCollectionChanged) oldvalue).CollectionChanged -= ((WrapPanel) bindable).OnCollectionChanged;
				}
			}
			if (newvalue != null)
			{
				if (newvalue is INotifyCollectionChanged)
				{
					((INotifyCollectionChanged) newvalue).CollectionChanged += ((WrapPanel) bindable).OnCollectionChanged;
				}
			}
			((WrapPanel) bindable).FillData();
		}
		public WrapPanel()
		{
			// Each panel listens only on its own observed collection; see ItemsSource_OnPropertyChanged.
		}

		/// <summary>
		/// Every change kind, even a single add, triggers a full rebuild of all children.
		/// </summary>
		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			FillData();
		}

		/// <summary>
		/// Rebuilds every child from scratch; a null ItemsSource leaves the panel empty.
		/// Without an ItemTemplate the panel stays empty; CreateContent is called on it for
		/// each item.
		/// </summary>
		private void FillData()
		{
			Children.Clear();
			if (ItemTemplate == null)
				return;
			(ItemsSource?? Enumerable.Empty<object>()).Cast<object>().ToList().ForEach(e =>
			                                            {
				                                            // A template whose content is not a View yields no
				                                            // child for that item, and later items are still
				                                            // added.
				                                            var t = ItemTemplate.CreateContent() as View;
				                                            if (t == null)
				                                            {
					                                            return;
				                                            }
				                                            t.BindingContext = e;
				                                            Children.Add(t);
			                                            });
		}
		private static event EventHandler<NotifyCollectionChangedEventArgs> _collectionChanged;
		private static void ItemsSource_OnItemChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			_collectionChanged?.Invoke(null, e);
		}
		
		/// <summary>
		/// Only asks for a new layout pass; children are not rebuilt.
		/// </summary>
		private void OnSizeChanged()
		{
			ForceLayout();
		}

		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
			// A positive WidthRequest or HeightRequest caps the constraint; infinite constraints
			// stay infinite and negative ones become 0.
			if (WidthRequest > 0)
				widthConstraint = Math.Min(widthConstraint, WidthRequest);
			if (HeightRequest > 0)
				heightConstraint = Math.Min(heightConstraint, HeightRequest);
			double width = (double.IsPositiveInfinity(widthConstraint)) ? (double.PositiveInfinity) :
														(Math.Max(0, widthConstraint));
			double height = (double.IsPositiveInfinity(heightConstraint)) ? (double.PositiveInfinity) :
														(Math.Max(0, heightConstraint));
			// Any Orientation other than Vertical is measured as horizontal.
			if(Orientation!=StackOrientation.Vertical)
			{
				return DoHorizontalMeasure(width, height);
			}
			return DoVerticalMeasure(width, height);

		}

		/// <summary>
		/// Stacks children down a column until adding one would pass heightConstraint, then starts
		/// a new column with that child; maxWidth holds the greatest finished column height, and
		/// the requested height is the larger of it and the last column.
		/// </summary>
		private SizeRequest DoVerticalMeasure(double widthConstraint, double heightConstraint)
		{
			int columns = 1;
			double width = 0;
			double currentHeight = 0;
			double minWidth = 0;
			double minHeight = 0;
			double maxWidth = 0;
			foreach (var child in Children)
			{
				SizeRequest s = child.GetSizeRequest(widthConstraint, heightConstraint);
				width = Math.Max(width, s.Request.Width);
				// Spacing is added between stacked children, as layout does.
				double newHeight = currentHeight + (currentHeight > 0 ? Spacing : 0) + s.Request.Height;
				// E.g. heightConstraint 100, children 40 high, Spacing 6: heights run 40, 86, then
				// 132 exceeds 100 so a second column starts at 40.
				if (newHeight > heightConstraint)
				{
					columns++;
					maxWidth = Math.Max(currentHeight, maxWidth);
					currentHeight = s.Request.Height;
				} 
				else
				{
					currentHeight = newHeight;
				}
				minHeight = Math.Max(minHeight, s.Minimum.Height);
				minWidth = Math.Max(minWidth, s.Minimum.Width);
			}
			if (columns > 1)
			{
				currentHeight = Math.Max(currentHeight, maxWidth);
				// Uses the widest child for every column with Spacing only between columns, e.g.
				// widest 50, Spacing 6 across 3 columns gives a requested width of 162.
				width = (width + Spacing) * columns - Spacing;
			}
			return new SizeRequest(new Size(width, currentHeight), new Size(minWidth, minHeight));

		}

		/// <summary>
		/// Mirrors the vertical measure along rows, but adds Spacing after every child, the first
		/// included, when testing the fit.
		/// </summary>
		private SizeRequest DoHorizontalMeasure(double widthConstraint, double heightConstraint)
		{
			int rows = 1;
			double height = 0;
			double currentWidth = 0;
			double minWidth = 0;
			double minHeight = 0;
			double maxHeight = 0;
			foreach (var c in Children)
			{
				SizeRequest s = c.GetSizeRequest(widthConstraint, heightConstraint);
				height = Math.Max(height, s.Request.Height);
				// E.g. widthConstraint 100, children 40 wide, Spacing 6: widths run 46, 92, then
				// 138 exceeds 100, so a second row starts at 40 and the requested width ends at
				// 92.
				var newWidth = currentWidth + s.Request.Width + Spacing;
				if (newWidth > widthConstraint)
				{
					rows++;
					maxHeight = Math.Max(currentWidth, maxHeight);
					currentWidth = s.Request.Width;
				}
				else
				{
					currentWidth = newWidth;
				}
				minHeight = Math.Max(minHeight, s.Minimum.Height);
				minWidth = Math.Max(minWidth, s.Minimum.Width);
			}
			if (rows > 1)
			{
				currentWidth = Math.Max(currentWidth, maxHeight);
				// Every row is taken as tall as the tallest child, with Spacing only between rows.
				height = (height + Spacing) * rows - Spacing;
			}
			return new SizeRequest(new Size(currentWidth, height), new Size(minWidth, minHeight));
		}

		/// <summary>
		/// Places only visible children at their requested sizes, starting from (x, y) and wrapping
		/// when the next child would pass height in vertical mode or width in horizontal mode.
		/// </summary>
		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			if (Orientation == StackOrientation.Vertical)
			{
				double maxColWidth = 0;
				double yPos = y;
				double xPos = x;
				foreach (var child in Children.Where(c => c.IsVisible))
				{
					var childSize = child.GetSizeRequest(width, height);
					var childWidth = childSize.Request.Width;
					var childHeight = childSize.Request.Height;

					maxColWidth = Math.Max(maxColWidth, childWidth);
					// E.g. height 100, children 40 high, Spacing 6: children land at y 0 and 46,
					// and the third, at 92 + 40 = 132, moves to a new column shifted right by the
					// widest child so far, this one included, plus Spacing.
					if (yPos + childHeight > height)
					{
						yPos = y;
						xPos += maxColWidth + Spacing;
						// The child that starts the new column counts toward that column's width.
						maxColWidth = childWidth;
					}
					var bounds = new Rectangle(xPos, yPos, childWidth, childHeight);
					LayoutChildIntoBoundingRegion(child, bounds);
					// Spacing is added after every child, so the next child's fit test already
					// includes the gap.
					yPos += bounds.Height + Spacing;
				}
			} else
			{
				double maxRowHeight = 0;
				double yPos = y;
				double xPos = x;
				foreach (var child in Children.Where(c => c.IsVisible))
				{
					var childSize = child.GetSizeRequest(width, height);
					var childWidth = childSize.Request.Width;
					var childHeight = childSize.Request.Height;

					maxRowHeight = Math.Max(maxRowHeight, childHeight);
					// Wraps to a new row once the child would pass width, moving down by the
					// tallest child seen so far, this one included, plus Spacing.
					if (xPos + childWidth > width)
					{
						xPos = x;
						yPos += maxRowHeight + Spacing;
						// As in the vertical case, the first child of the new row counts
						// toward that row's height.
						maxRowHeight = childHeight;
					}

					var bounds = new Rectangle(xPos, yPos, childWidth, childHeight);
					LayoutChildIntoBoundingRegion(child, bounds);
					// As in columns, Spacing follows every placed child.
					xPos += bounds.Width + Spacing;
				}
			}
		}
	}
}
