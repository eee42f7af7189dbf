/*
 * Items from the list given at construction, or later through Items, are bound into RecyclerView
 * cells. ItemCount reads that list, the RecyclerView asks for holders, and each holder's cell is
 * sized from the element's ItemWidth and ItemHeight. A recycled holder only has its container
 * updated with the item at its new position.
 */
using System.Collections;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Mivovan.Forms.Core.Views.Controls;
using Xamarin.Forms;

namespace Mivovan.Droid.Controls
{
    /// <summary>
    /// Feeds the grid's items to the RecyclerView: each holder is a GridViewCellContainer with a
    /// cell made from the element's ItemTemplate, rebound to the item at its position.
    /// </summary>
    public class GridViewAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Keeps the container typed, so binding needs no lookup or cast of the item view.
        /// </summary>
        private class GridViewHolder : RecyclerView.ViewHolder
        {
            public GridViewHolder(GridViewCellContainer itemView) : base(itemView)
            {
                Container = itemView;
            }

            public GridViewCellContainer Container { get; }
        }

        private readonly GridView _element;
        private readonly Context _ctx;
        private IList _items;

        public GridViewAdapter(IList items, GridView element, Context ctx)
        {
            _items = items;
            _element = element;
            _ctx = ctx;
        }

        /// <summary>
        /// A new list redraws every cell.
        /// </summary>
        public IList Items
        {
            get { return _items; }
            set
            {
                _items = value;
                NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// A null list counts as zero items, so nothing is bound from it.
        /// </summary>
        public override int ItemCount => _items?.Count ?? 0;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // viewType is ignored, so every row uses the same cell kind. Template content other
            // than a FastGridCell makes this cast throw InvalidCastException.
            var cell = (FastGridCell)_element.ItemTemplate.CreateContent();
            return new GridViewHolder(new GridViewCellContainer(_ctx, cell, new Size(_element.ItemWidth, _element.ItemHeight)));
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((GridViewHolder)holder).Container.Update(_items[position]);
        }

        protected override void Dispose(bool disposing)
        {
            _items = null;
            base.Dispose(disposing);
        }
    }
}
