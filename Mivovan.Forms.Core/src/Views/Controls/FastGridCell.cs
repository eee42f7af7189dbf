using System;
using Xamarin.Forms;

namespace Mivovan.Forms.Core.Views.Controls
{
	/// <summary>
	/// Base class for an initializable cell with a reference to the cell size.
	/// </summary>
	public abstract class FastGridCell : ViewCell
	{
		/// <summary>
		/// Gets a value indicating whether this instance is initialized.
		/// </summary>
		/// <value><c>true</c> if this instance is initialized; otherwise, <c>false</c>.</value>
		public bool IsInitialized { get; private set; }

		/// <summary>
		/// Gets the size of the cell.
		/// </summary>
		/// <value>The size of the cell.</value>
		public Size CellSize { get; private set; }
		
		/// <summary>
		/// Initializes the cell for the specified cell size.
		/// </summary>
		/// <param name="cellSize">Cell size.</param>
		public void PrepareCell(Size cellSize)
		{
			CellSize = cellSize;

			// InitializeCell always runs before SetupCell, so SetupCell can rely on the content it
			// creates.
			InitializeCell();
			// With no binding context yet, setup waits for OnBindingContextChanged, which runs
			// after IsInitialized is true.
			if (BindingContext != null)
			{
				SetupCell(false);
			}
			
			// Set last, so a binding context change during initialization does not call SetupCell
			// before the content exists.
			IsInitialized = true;
		}

        /// <summary>
        /// Initializes the cell.
        /// </summary>
        public void PrepareCell()
        {
            InitializeCell();
            if (BindingContext != null)
            {
                SetupCell(false);
            }

            IsInitialized = true;
        }

		/// <summary>
		/// Configures the <see cref="SetupCell"/> method when the <see cref="BindingContext"/> is changed. 
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Before PrepareCell runs, context changes are ignored; after it, each new context
			// counts as a recycle and SetupCell gets true.
			if (IsInitialized)
            	SetupCell(true);
		}
		
		/// <summary>
		/// Creates the content of the cell.
		/// </summary>
		protected abstract void InitializeCell();

		/// <summary>
		/// Sets the content.
		/// </summary>
		/// <param name="isRecycled">Specifies whether the cell is recycled or being called by <see cref="OnBindingContextChanged"/>.</param>
		protected abstract void SetupCell(bool isRecycled);

		/// <summary>
		/// Does nothing by default; subclasses override it to react to scrolling with the content
		/// offset and the cell's location.
		/// </summary>
		public virtual void OnScroll(Point contentOffset, Point cellLocation)
		{
			
		}
	}

	/// <summary>
	/// Event arguments carrying a single value.
	/// </summary>
	public class GridEventArgs<T> : EventArgs
	{
		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <value>The value.</value>
		public T Value { get; private set; }

		public GridEventArgs(T value)
		{
			Value = value;
		}
	}
}
