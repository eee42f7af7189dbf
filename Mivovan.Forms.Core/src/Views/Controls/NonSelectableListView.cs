/*
 * A ListView that keeps no selection: each selection is cleared at once, and a
 * CloseModalWindowMessage with no sender is sent over the event bus.
 */
using Autofac;

using Mivovan.ViewModels.EventBus;
using Mivovan.ViewModels.EventBus.Messages;

using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
    public class NonSelectableListView : ListView
    {
        IEventBusManager _eventMenager;

		public NonSelectableListView() 
		{
			ItemSelected += OnItemSelected;
            _eventMenager = DIContainer.AppContainer.Container.Resolve<IEventBusManager>();
        }

		~NonSelectableListView()
		{
			ItemSelected -= OnItemSelected;
		}

		void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
            if (e == null)
                return; 
            
            SelectedItem = null;

            _eventMenager.Send(new CloseModalWindowMessage());
        }
    }
}
