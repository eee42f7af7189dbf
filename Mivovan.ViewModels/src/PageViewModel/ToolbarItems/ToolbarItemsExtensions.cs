/*
 * AddSearch returns the given list as is, adding nothing, so calls can be chained.
 */
using System.Collections.Generic;
using Mivovan.Core.Models.Interfaces;

namespace Mivovan.ViewModels.PageViewModel.ToolbarItems
{
	public static class ToolbarItemsExtensions
	{
		public static IList<IToolbarItem> AddSearch(this IList<IToolbarItem> items)
		{
			return items;
		}
	}
}
