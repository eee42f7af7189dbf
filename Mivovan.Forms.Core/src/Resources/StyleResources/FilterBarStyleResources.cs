/*
 * Builds the fixed set of Xamarin.Forms styles for a filter bar: a dropdown switch button with its
 * text label and open or closed glyph, the list that drops below it with its item labels, three
 * white icon labels, and a clear button with its label. The static constructor creates every style
 * once, on the first access to any member of the class. The get-only properties then return those
 * same shared instances to every view that applies them. Sizes are matched across styles: the
 * button, the drop list and the clear button are all 170 wide.
 */
using Mivovan.Forms.Core.Views.Controls;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Resources.StyleResources
{
	/// <summary>
	/// The styles can only be reached through these static properties, and because each property is
	/// get-only, the static constructor is the only place they can be assigned.
	/// </summary>
	public static class FilterBarStyleResources
	{
		/// <summary>
		/// Targets SwitchButton: 170 wide and 38 high, with 12-unit margins on the left, top and
		/// bottom and none on the right.
		/// </summary>
		public static Style Button { get; }
		public static Style ButtonLabel { get; }
		public static Style ButtonContent { get; }
		/// <summary>
		/// Uses the same layout values as ButtonContent and differs only in background color, so
		/// swapping one for the other recolors the content without moving the label or glyph.
		/// </summary>
		public static Style PressedButtonContent { get; }
		/// <summary>
		/// OpenDropIconLabel and ClosedDropIconLabel differ only in the glyph text they set, so
		/// switching between them changes only the drawn icon.
		/// </summary>
		public static Style OpenDropIconLabel { get; }
		public static Style ClosedDropIconLabel { get; }
		public static Style FilterIconLabel { get; }
		public static Style SearchIconLabel { get; }
		public static Style DeleteIconLabel { get; }
		/// <summary>
		/// Sized to match the 170-wide Button, with a fixed height instead of one that grows with
		/// its rows.
		/// </summary>
		public static Style DropListView { get; }
		public static Style ListItemLabel { get; }
		public static Style ClearButton { get; }
		public static Style ClearButtonLabel { get; }

		/// <summary>
		/// The runtime runs this constructor once, before the first member access. No style here
		/// reads another, so the order in which they are built does not matter.
		/// </summary>
		static FilterBarStyleResources()
		{
			// Width 131 plus the 5-unit left margin takes 136. Inside a 170-wide button, the
			// content's 1-unit margin and 2-unit padding on each side leave 164. That leaves 28,
			// which is the 26-point drop glyph plus its 1-unit margins.
			ButtonLabel = new Style(typeof(Label))
			{
				Setters = {
					new Setter
					{
						// Thickness(5,0,0,0) sets only the left side, so the text starts 5 units
						// in from the content edge.
						Property = View.MarginProperty,
						Value = new Thickness(5,0,0,0),
					},
					new Setter
					{
						Property = Label.FontSizeProperty,
						Value = 14,
					},
					new Setter
					{
						Property = Label.LineBreakModeProperty,
						Value = LineBreakMode.TailTruncation,
					},
					new Setter
					{
						Property = VisualElement.HeightRequestProperty,
						Value = 30,
					},
					new Setter
					{
						Property = VisualElement.WidthRequestProperty,
						Value = 131,
					},
					new Setter
					{
						Property = View.HorizontalOptionsProperty,
						Value = LayoutOptions.StartAndExpand,
					},
					new Setter
					{
						Property = Label.HorizontalTextAlignmentProperty,
						Value = TextAlignment.Start,
					},
					new Setter
					{
						Property = Label.VerticalTextAlignmentProperty,
						Value = TextAlignment.Center,
					},
					new Setter
					{
						Property = Label.TextColorProperty,
						Value = AppColors.GrayColor.Color,
					}
				}
			};
			// Built with Setters.Add calls rather than an initializer; the resulting style is the
			// same.
			var button = new Style(typeof(SwitchButton));
			button.Setters.Add(new Setter
			{
				Property = View.MarginProperty,
				Value = new Thickness(12, 12, 0, 12),
			});
			button.Setters.Add(new Setter
			{
				Property = VisualElement.WidthRequestProperty,
				Value = 170,
			});
			button.Setters.Add(new Setter
			{
				Property = VisualElement.HeightRequestProperty,
				Value = 38,
			});
			button.Setters.Add(new Setter
			{
				Property = VisualElement.BackgroundColorProperty,
				Value = AppColors.GrayColor.Color,
			});
			Button = button;
			// If this stack fills the 38-high button, its 1-unit margin and 2-unit padding on each
			// side leave 32 of inner height, which is enough for the 30-high ButtonLabel.
			ButtonContent = new Style(typeof(StackLayout))
			{
				Setters = {
					new Setter
					{
						// Horizontal orientation puts the label and the drop glyph side by side,
						// with the glyph pushed to the end by its End horizontal option.
						Property = StackLayout.OrientationProperty,
						Value = StackOrientation.Horizontal,
					},
					new Setter
					{
						Property = Layout.PaddingProperty,
						Value = new Thickness(2),
					},
					new Setter
					{
						Property = View.MarginProperty,
						Value = new Thickness(1),
					},
					new Setter
					{
						Property = VisualElement.BackgroundColorProperty,
						Value = Color.White,
					}
				}
			};
			PressedButtonContent = new Style(typeof(StackLayout))
			{
				Setters = {
					new Setter
					{
						Property = StackLayout.OrientationProperty,
						Value = StackOrientation.Horizontal,
					},
					new Setter
					{
						Property = Layout.PaddingProperty,
						Value = new Thickness(2),
					},
					new Setter
					{
						Property = View.MarginProperty,
						Value = new Thickness(1),
					},
					new Setter
					{
						Property = VisualElement.BackgroundColorProperty,
						Value = AppColors.BottomBarsDisabledNavigationButtonsTextColor,
					}
				}
			};

			// The glyph comes from a Text setter, so a label that sets Text itself overrides it,
			// because a local value wins over a style setter.
			OpenDropIconLabel = new Style(typeof(IconifiedLabel))
			{
				Setters = {
					new Setter
					{
						Property = Label.FontSizeProperty,
						Value = 26,
					},
					new Setter
					{
						Property = View.MarginProperty,
						Value = new Thickness(1),
					},
					new Setter
					{
						Property = View.VerticalOptionsProperty,
						Value = LayoutOptions.Center,
					},
					new Setter
					{
						Property = View.HorizontalOptionsProperty,
						Value = LayoutOptions.End,
					},
					new Setter
					{
						Property = Label.HorizontalTextAlignmentProperty,
						Value = TextAlignment.Center,
					},
					new Setter
					{
						Property = Label.VerticalTextAlignmentProperty,
						Value = TextAlignment.Center,
					},
					new Setter
					{
						Property = Label.TextProperty,
						Value = "m",
					},
					new Setter
					{
						Property = Label.TextColorProperty,
						Value = AppColors.GrayColor.Color,
					}
				}
			};
			// The setter for the vertical option appears before the horizontal one here, the
			// reverse of OpenDropIconLabel, but setter order has no effect on the result.
			ClosedDropIconLabel = new Style(typeof(IconifiedLabel))
			{
				Setters = {
					new Setter
					{
						Property = Label.FontSizeProperty,
						Value = 26,
					},
					new Setter
					{
						Property = View.MarginProperty,
						Value = new Thickness(1),
					},
					new Setter
					{
						Property = View.HorizontalOptionsProperty,
						Value = LayoutOptions.End,
					},
					new Setter
					{
						Property = View.VerticalOptionsProperty,
						Value = LayoutOptions.Center,
					},
					new Setter
					{
						Property = Label.HorizontalTextAlignmentProperty,
						Value = TextAlignment.Center,
					},
					new Setter
					{
						Property = Label.VerticalTextAlignmentProperty,
						Value = TextAlignment.Center,
					},
					new Setter
					{
						Property = Label.TextProperty,
						Value = "k",
					},
					new Setter
					{
						Property = Label.TextColorProperty,
						Value = AppColors.GrayColor.Color,
					}
				}
			};
			// FilterIconLabel and SearchIconLabel share every value except the glyph: a 26 by 26
			// box with a 12-unit margin on all sides, taking 50 by 50 in total, drawn in white.
			FilterIconLabel = new Style(typeof(IconifiedLabel))
			{
				Setters = {
					new Setter
					{
						Property = Label.FontSizeProperty,
						Value = 26,
					},
					new Setter
					{
						Property = View.MarginProperty,
						Value = new Thickness(12),
					},
					new Setter
					{
						Property = VisualElement.HeightRequestProperty,
						Value = 26,
					},
					new Setter
					{
						Property = VisualElement.WidthRequestProperty,
						Value = 26,
					},
					new Setter
					{
						Property = View.VerticalOptionsProperty,
						Value = LayoutOptions.Center,
					},
					new Setter
					{
						Property = View.HorizontalOptionsProperty,
						Value = LayoutOptions.Center,
					},
					new Setter
					{
						Property = Label.TextProperty,
						Value = "T",
					},
					new Setter
					{
						Property = Label.TextColorProperty,
						Value = Color.White,
					}
				}
			};
			SearchIconLabel = new Style(typeof(IconifiedLabel))
			{
				Setters = {
					new Setter
					{
						Property = Label.FontSizeProperty,
						Value = 26,
					},
					new Setter
					{
						Property = View.MarginProperty,
						Value = new Thickness(12),
					},
					new Setter
					{
						Property = VisualElement.HeightRequestProperty,
						Value = 26,
					},
					new Setter
					{
						Property = VisualElement.WidthRequestProperty,
						Value = 26,
					},
					new Setter
					{
						Property = View.VerticalOptionsProperty,
						Value = LayoutOptions.Center,
					},
					new Setter
					{
						Property = View.HorizontalOptionsProperty,
						Value = LayoutOptions.Center,
					},
					new Setter
					{
						Property = Label.TextProperty,
						Value = "g",
					},
					new Setter
					{
						Property = Label.TextColorProperty,
						Value = Color.White,
					}
				}
			};
			// The width is 20 instead of 26, so this icon takes 44 by 50 with its margins.
			DeleteIconLabel = new Style(typeof(IconifiedLabel))
			{
				Setters = {
					new Setter
					{
						Property = Label.FontSizeProperty,
						Value = 26,
					},
					new Setter
					{
						Property = View.MarginProperty,
						Value = new Thickness(12),
					},
					new Setter
					{
						Property = VisualElement.HeightRequestProperty,
						Value = 26,
					},
					new Setter
					{
						Property = VisualElement.WidthRequestProperty,
						Value = 20,
					},
					new Setter
					{
						Property = View.VerticalOptionsProperty,
						Value = LayoutOptions.Center,
					},
					new Setter
					{
						Property = View.HorizontalOptionsProperty,
						Value = LayoutOptions.Center,
					},
					new Setter
					{
						Property = Label.TextProperty,
						Value = "Q",
					},
					new Setter
					{
						Property = Label.TextColorProperty,
						Value = Color.White,
					}
				}
			};

			// A height of 396 fits exactly 11 rows of 36. Pull-to-refresh is off and separators
			// are hidden.
			DropListView = new Style(typeof(ListView))
			{
				Setters = {
					new Setter
					{
						Property = ListView.RowHeightProperty,
						Value = 36,
					},
					new Setter
					{
						Property = VisualElement.HeightRequestProperty,
						Value = 396,
					},
					new Setter
					{
						Property = VisualElement.WidthRequestProperty,
						Value = 170,
					},
					new Setter
					{
						Property = ListView.IsPullToRefreshEnabledProperty,
						Value = false,
					},
					new Setter
					{
						Property = ListView.SeparatorColorProperty,
						Value = Color.White,
					},
					new Setter
					{
						Property = ListView.SeparatorVisibilityProperty,
						Value = SeparatorVisibility.None,
					}
			}
			};

			// The label is 30 high and vertically centered in a 36-high row, which leaves 3 units
			// above and below it. It has 10-unit margins on the left and right.
			ListItemLabel = new Style(typeof(Label))
			{
				Setters = {
					new Setter
					{
						Property = View.MarginProperty,
						Value = new Thickness(10,0,10,0),
					},
					new Setter
					{
						Property = Label.FontSizeProperty,
						Value = 14,
					},
					new Setter
					{
						Property = Label.LineBreakModeProperty,
						Value = LineBreakMode.TailTruncation,
					},
					new Setter
					{
						Property = VisualElement.HeightRequestProperty,
						Value = 30,
					},
					new Setter
					{
						Property = View.VerticalOptionsProperty,
						Value = LayoutOptions.Center,
					},
					new Setter
					{
						Property = Label.TextColorProperty,
						Value = AppColors.GrayColor.Color,
					}
				}
			};

			// Same 170 by 38 size and 12-unit outer margins as Button, but with a 10-unit right
			// margin and a DarkBlue background.
			ClearButton = new Style(typeof(FlatButton))
			{
				Setters = {
					new Setter
					{
						Property = View.MarginProperty,
						Value = new Thickness(12,12, 10,12),
					},
					new Setter
					{
						Property = VisualElement.WidthRequestProperty,
						Value = 170,
					},
					new Setter
					{
						Property = VisualElement.HeightRequestProperty,
						Value = 38,
					},
					new Setter
					{
						Property = VisualElement.BackgroundColorProperty,
						Value = AppColors.DarkBlueColor.Color,
					}
				}
			};
			// Centers the text on both axes. It sets no size, so the label takes its size from its
			// text and its container.
			ClearButtonLabel = new Style(typeof(Label))
			{
				Setters = {
					new Setter
					{
						Property = Label.FontSizeProperty,
						Value = 14,
					},
					new Setter
					{
						Property = Label.HorizontalTextAlignmentProperty,
						Value = TextAlignment.Center,
					},
					new Setter
					{
						Property = Label.VerticalTextAlignmentProperty,
						Value = TextAlignment.Center,
					},
					new Setter
					{
						Property = Label.TextColorProperty,
						Value = AppColors.DarkBlueColor.Color,
					}
				}
			};
		}
	}
}
