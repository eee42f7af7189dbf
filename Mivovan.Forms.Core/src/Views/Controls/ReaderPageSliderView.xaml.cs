/*
 * Mirrors the ReaderPageContainerViewModels collection of a ReaderPageSliderViewModel as child
 * views of this grid. Each collection change, and each new binding context, triggers a full
 * rebuild: every existing child is removed and one ReaderPageContainerView is added per container
 * view model. ShowDevTools forwards to each container view.
 */
using System.Linq;
using Mivovan.Forms.Core.Views.Controls.ReaderControls;
using Mivovan.ViewModels.PageViewModel.ReaderPageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mivovan.Forms.Core.Views.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReaderPageSliderView : Grid
	{
		public ReaderPageSliderView()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			if (!(BindingContext is ReaderPageSliderViewModel context))
				return;

			// Detaching before attaching stops repeated binding to the same view model from
			// subscribing twice.
			context.ReaderPageContainerViewModels.CollectionChanged -= ReaderPageContainerOnCollectionChanged;
			context.ReaderPageContainerViewModels.CollectionChanged += ReaderPageContainerOnCollectionChanged;

			// Null arguments are fine because the handler ignores them; this builds the initial
			// children.
			ReaderPageContainerOnCollectionChanged(null, null);
		}

		public void ReaderPageContainerOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
		{
			if (!(BindingContext is ReaderPageSliderViewModel context))
				return;

			ClearFrame();

			foreach (var container in context.ReaderPageContainerViewModels)
			{
				// Each child takes the grid's width at the moment it is created.
				var readerContainer = new ReaderPageContainerView
				{
					BindingContext = container,
					WidthRequest = Width
				};
				Children.Add(readerContainer);
			}
		}

		/// <summary>
		/// Before removal, each container view's view model is cleared and detached and its pages
		/// are cleared; Children.Clear then removes every child, including ones of other types.
		/// </summary>
		public void ClearFrame()
		{
			if (!Children.Any())
				return;
			foreach (var child in Children)
			{
				if (!(child is ReaderPageContainerView container))
					continue;
				if (container.BindingContext is ReaderPageContainerViewModel cont)
				{
					cont.Clear();
					container.BindingContext = null;
				}
				container.ClearPages();
			}
			Children?.Clear();
		}

		public void ShowDevTools()
		{
			foreach (var child in Children)
			{
				if (!(child is ReaderPageContainerView container))
					continue;

				container.ShowDevTools();
			}
		}
	}
}
