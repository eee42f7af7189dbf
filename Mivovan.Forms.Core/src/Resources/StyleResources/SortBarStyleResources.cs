/*
 * Defines four shared styles for a sort bar: a centered flat button, its label, a regular label
 * and a bold title. The static constructor builds each style once, and the get-only properties
 * return the same instances to every view that uses them.
 */
using Mivovan.Forms.Core.Views.Controls;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Resources.StyleResources
{
	public static class SortBarStyleResources
	{
		public static Style ButtonStyle { get; }
		public static Style ButtonLabelStyle { get; }
		public static Style RegularLabelStyle { get; }
		public static Style TitleLabelStyle { get; }

		static SortBarStyleResources()
		{
			// Targets FlatButton and centers it horizontally, with 20-unit margins on the left and
			// right only.
			ButtonStyle = new Style(typeof(FlatButton))
			{
				Setters = {
				new Setter
				{
					Property = View.MarginProperty,
					Value = new Thickness(20,0,20,0),
				},
				new Setter
				{
					Property = View.HorizontalOptionsProperty,
					Value = LayoutOptions.Center,
				}
				}
			};
			// ButtonLabelStyle and RegularLabelStyle differ only in text color, DarkBlue versus
			// Gray, so switching a label between them changes its color without changing its size
			// or position.
			ButtonLabelStyle = new Style(typeof(Label))
			{
				Setters = {
					new Setter
					{
						Property = Label.FontSizeProperty,
						Value = 13,
					},
					new Setter
					{
						Property = View.HorizontalOptionsProperty,
						Value = LayoutOptions.Center,
					},
					new Setter
					{
						Property = View.VerticalOptionsProperty,
						Value = LayoutOptions.Center,
					},
					new Setter
					{
						Property = Label.TextColorProperty,
						Value = AppColors.DarkBlueColor.Color,
					}
				}
			};
			RegularLabelStyle = new Style(typeof(Label))
			{
				Setters = {
					new Setter
					{
						Property = Label.FontSizeProperty,
						Value = 13,
					},
					new Setter
					{
						Property = View.HorizontalOptionsProperty,
						Value = LayoutOptions.Center,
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
			// Uses a larger 20-point bold black font than the 13-point labels, and shares their
			// center alignment.
			TitleLabelStyle = new Style(typeof(Label))
			{
				Setters = {
					new Setter
					{
						Property = Label.FontSizeProperty,
						Value = 20,
					},
					new Setter
					{
						Property = View.HorizontalOptionsProperty,
						Value = LayoutOptions.Center,
					},
					new Setter
					{
						Property = View.VerticalOptionsProperty,
						Value = LayoutOptions.Center,
					},
					new Setter
					{
						Property = Label.FontAttributesProperty,
						Value = FontAttributes.Bold,
					},
					new Setter
					{
						Property = Label.TextColorProperty,
						Value = Color.Black,
					}
				}
			};
		}
	}
}
