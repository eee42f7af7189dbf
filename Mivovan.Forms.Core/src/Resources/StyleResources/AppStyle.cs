/*
 * Supplies app-wide styles that set the spacing of StackLayout, and of Grid rows and columns, to
 * zero.
 */
using System.Collections.Generic;
using Mivovan.Forms.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Resources.StyleResources
{
    public static class AppStyle
    {
        /// <summary>
        /// An iterator, so nothing is built until it is enumerated, and each enumeration creates
        /// new Style objects.
        /// </summary>
        public static IEnumerable<Style> GetGlobalStyles()
        {
            yield return new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter {Property = StackLayout.SpacingProperty, Value = 0}
                }
            };

            yield return new Style(typeof(Grid))
            {
                Setters =
                {
                    new Setter {Property = Grid.RowSpacingProperty, Value = 0},
                    new Setter {Property = Grid.ColumnSpacingProperty, Value = 0},
                },
            };
        }
    }
}
