/*
 * Collects menu entries, each pairing an image source and a name with an Action, in insertion
 * order; only this class can replace the list.
 */
using System;
using System.Collections.Generic;

namespace Mivovan.ViewModels.Helpers
{
    public class ContextMenuItemsList
    {
        public IList<MenuActionModel> MenuAction { get; private set; } = new List<MenuActionModel>();

        public void AddMenuItem(string imageSource,string actionName,Action action)
        {
            MenuAction.Add(new MenuActionModel{Name = actionName, Action = action, ImageSource = imageSource});
        }
    }
}
