/*
 * An Entry that stores a TextBoxState for bindings, default Normal, and can raise its own
 * Completed event from code.
 */
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
	public class CrossEntry : Entry
	{
		/// <summary>
		/// No change callback is registered, so nothing in this class reacts to State.
		/// </summary>
		public static BindableProperty StateProperty = BindableProperty.Create(nameof(State),
			typeof(Mivovan.ViewModels.PageViewModel.TextBoxState),
			typeof(CrossEntry), Mivovan.ViewModels.PageViewModel.TextBoxState.Normal, propertyChanged: null);

		public Mivovan.ViewModels.PageViewModel.TextBoxState State
		{
			get { return (Mivovan.ViewModels.PageViewModel.TextBoxState)GetValue(StateProperty); }
			set { SetValue(StateProperty, value); }
		}

		public void OnCompleted()
		{
			((IEntryController)this).SendCompleted();
		}
	}
}
