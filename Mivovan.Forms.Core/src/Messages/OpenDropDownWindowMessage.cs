using System;

using Xamarin.Forms;
#pragma warning disable CS0618 // Type or member is obsolete

namespace Mivovan.Forms.Core.Messages
{
    /// <summary>
    /// <para>There are two modes of window: <see cref="IsAdjustToParent"/> - true & false</para>
    ///
    /// <para>IsAdjustToParent == true - window size will be adjusted to parent width and height (so you dont need to set <see cref="PositionRectangle"/>),
    ///                                  <see cref="PositionRectangle"/> will be calculated automatically.</para>
    ///
    /// <para>IsAdjustToParent == false - window size and position can be adjsuted by <see cref="PositionRectangle"/> (x, y - position, width, height - size).
    ///                                  In that mode user has to set <para><see cref="PositionRectangle"/></para> pparameter.</para>
    ///
    /// <para>If you need ower horizontal position for your window use <see cref="IsHorizontalAlignByCenter"/></para>.
    /// With it window will be centered bu width of <see cref="PositionRectangle"/>, otherwise window will be positioned by left pointer of <see cref="PositionRectangle"/></para>.
    /// </summary>
    public class OpenDropDownWindowMessage
    {
        /// <summary>
        /// This parameters controls a positioning of window.
        /// </summary>
        public Rectangle PositionRectangle { get; set; }

        /// <summary>
        /// Main view of window (eg. FullScreenView)
        /// </summary>
        public View DropView { get; set; }

        /// <summary>
        /// Is window open or close
        /// </summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// <para>Title is name of window.
        /// If you don't need it - you can show only main view of window.
        /// If you want only main view you have to use <see cref="ShowTitle"/> parameter indicates wherer we need showtitle or not.</para>
        ///
        /// <para>If you pass Title at alltimes you'll see it window.</para>
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Parameter indicates hopw we need to show title and main view. By default title will be shown.
        /// Only main view will be shown while <see cref="ShowTitle"/> is false.
        /// </summary>
        public bool ShowTitle { get; set; } = true;

        /// <summary>
        /// Parameter indicates wherer we horizontal aligning by center or by left pointer.
        /// Centered implementation will be calculated automatically by width of <see cref="PositionRectangle"/>
        /// </summary>
        public bool IsHorizontalAlignByCenter { get; set; }

        /// <summary>
        /// Controls of window width
        /// </summary>
        public bool IsAdjustToParent { get; set; }

        /// <summary>
        /// View model of MainView. Set it like here: DropView.BindingContext = BindingContext.
        /// </summary>
        public object BindingContext { get; set; }
    }
}
