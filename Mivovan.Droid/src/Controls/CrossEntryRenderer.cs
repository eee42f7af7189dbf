/*
 * Renders the shared CrossEntry control on Android as a native text field whose border and fill
 * come from the entry's State value. When an element is attached, the renderer moves its
 * PropertyChanged and Unfocused handlers from the old element to the new one, sets the typeface,
 * and then on the UI thread applies a state-based StateListDrawable, white hint text and a fixed
 * text size. Later State changes rebuild the background, and on API levels above 19 every property
 * change also resets the padding. Losing focus hides the soft keyboard through the activity held
 * in _ctx, which OnElementChanged stores before any of those handlers can use it.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Java.Lang;
using Mivovan.Forms.Core.Resources.StyleResources;
using Mivovan.Forms.Core.Services;
using Mivovan.Forms.Core.Views.Controls;
using Mivovan.ViewModels;
using PageViewModel = Mivovan.ViewModels.PageViewModel;
using System;
using System.ComponentModel;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using Object = Java.Lang.Object;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Mivovan.Forms.Core.Views.Controls.CrossEntry), typeof(Mivovan.Droid.Controls.CrossEntryRenderer))]

namespace Mivovan.Droid.Controls
{
    internal class CrossEntryRenderer : EntryRenderer
    {
        #region -- Override methods --

        /// <summary>
        /// Applied through the native TextSize setter, which Android reads in scaled pixels rather
        /// than raw pixels.
        /// </summary>
        private const int InternalTextSize = 14;
        /// <summary>
        /// Activity taken from Forms.Context, used to post work to the UI thread, to reach the
        /// input method service and to read the window frame.
        /// </summary>
        private Activity _ctx;

        protected override void OnElementChanged(
            ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);

            // Detaching from the previous entry stops a reused renderer from still reacting to a
            // control it no longer displays.
            if (e.OldElement is CrossEntry oldCrossEntry)
            {
                oldCrossEntry.PropertyChanged
                    -= CrossEntry_PropertyChanged;
                oldCrossEntry.Unfocused
                    -= CrossEntry_Unfocused;
            }

            // The old element's handlers are already removed at this point, so returning early
            // leaves no stale subscriptions behind.
            if (Control == null)
            {
                return;
            }

            if (e.NewElement is not CrossEntry crossEntry)
            {
                return;
            }

            Control.Typeface = FontExtentions.RobotoRegularTypeface;
            
            // Removing before adding keeps exactly one subscription if OnElementChanged runs again
            // for the same entry.
            crossEntry.PropertyChanged
                -= CrossEntry_PropertyChanged;
            crossEntry.PropertyChanged
                += CrossEntry_PropertyChanged;

            crossEntry.Unfocused
                -= CrossEntry_Unfocused;
            crossEntry.Unfocused
                += CrossEntry_Unfocused;

            _ctx = Xamarin.Forms.Forms.Context as Activity;
            _ctx.RunOnUiThread(() =>
            {
                // The Background property maps to setBackground, which exists only from API 16, so
                // older devices use the deprecated SetBackgroundDrawable instead.
                if ((int)Build.VERSION.SdkInt >= 16)
                {
                    Control.Background =
                        GetStateListDrawable(crossEntry.State);
                }
                else
                {
                    Control.SetBackgroundDrawable(
                        GetStateListDrawable(crossEntry.State));
                }

                Control.SetHintTextColor(Color.White);
                Control.TextSize = InternalTextSize;
            });
        }

        /// <summary>
        /// Hands the native view that raised the focus change to HideKeyboardWithoutFocus, which
        /// checks the focus itself.
        /// </summary>
        private void ControlOnFocusChange(object sender, 
            Android.Views.View.FocusChangeEventArgs focusChangeEventArgs)
        {
            HideKeyboardWithoutFocus(sender);
        }

        /// <summary>
        /// The sender here is the Forms element rather than an EditText, so the native Control is
        /// passed instead so that the type check in HideKeyboardWithoutFocus can pass.
        /// </summary>
        private void CrossEntry_Unfocused(object sender,
            Xamarin.Forms.FocusEventArgs e)
        {
            HideKeyboardWithoutFocus(Control);
        }

        /// <summary>
        /// Hides the keyboard only when the view is an EditText that no longer has focus, so a
        /// field that has already regained focus keeps its keyboard; the window token comes from
        /// Control, not from the sender.
        /// </summary>
        private void HideKeyboardWithoutFocus(object sender)
        {
            if (sender is not EditText editText)
            {
                return;
            }

            if (editText.HasFocus)
            {
                return;
            }

            var inputMethodManager = 
                (InputMethodManager)_ctx.GetSystemService(
                    Context.InputMethodService);

            inputMethodManager.HideSoftInputFromWindow(
                Control.WindowToken, HideSoftInputFlags.None);
        }

        /// <summary>
        /// Pairs the window's visible display frame, meaning the part not covered by system
        /// decorations, with the full height of the root view, so a caller can compare the two.
        /// </summary>
        private Tuple<Android.Graphics.Rect, int> GetVisibleScreenSize()
        {
            var r = new Android.Graphics.Rect();

            var view = _ctx.Window.DecorView;
            view.GetWindowVisibleDisplayFrame(r);

            var screenBottom = view.RootView.Height;
            return new Tuple<Android.Graphics.Rect, int>(r, screenBottom);
        }

        private void CrossEntry_PropertyChanged(
            object sender, PropertyChangedEventArgs e)
        {
            if (sender is not CrossEntry entry)
            {
                return;
            }

            // Only State changes rebuild the background; every other property falls through to the
            // padding step below.
            if (e.PropertyName == "State" && Control != null)
            {
                Control.Background = 
                    GetStateListDrawable(entry.State);
            }
            
            // From API 20 to 22 the left padding is a fixed 5 raw pixels, while from API 23 both
            // left and top are 5 scaled by density, so a DensityFactor of 3 gives 15 pixels.
            if ((int)Build.VERSION.SdkInt > 19 
                && (int)Build.VERSION.SdkInt < 23)
            {
                Control?.SetPadding(5, 0, 0, 0);
            }
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                Control?.SetPadding(
                    (int)(UIHelper.DensityFactor * 5), 
                    (int)(UIHelper.DensityFactor * 5), 0, 0);
            }
        }

        /// <summary>
        /// A linear gradient with both stops set to the same color paints a solid fill, with a
        /// 1-pixel border in the given color.
        /// </summary>
        private GradientDrawable SetDrawableStyle(Color background, Color border)
        {
            var drawable = new GradientDrawable(
                GradientDrawable.Orientation.BlTr,
                new[] { (int)background, (int)background });

            drawable.SetShape(ShapeType.Rectangle);
            drawable.SetGradientType(GradientType.LinearGradient);
            drawable.SetStroke(1, border);

            return drawable;
        }

        /// <summary>
        /// Builds the background for a TextBoxState, where Appbar gets separate focused and
        /// unfocused looks and the other states each get a white fill with a state-colored border;
        /// any other value yields an empty drawable that draws nothing.
        /// </summary>
        private StateListDrawable GetStateListDrawable(
            PageViewModel.TextBoxState state)
        {
            var stateListDrawable = new StateListDrawable();
            
            switch (state)
            {
                case PageViewModel.TextBoxState.Appbar:
                    var colorDrawableFocused = new GradientDrawable(
                        GradientDrawable.Orientation.BlTr,
                        new[]
                        {
                            (int)Color.ParseColor(
                                AppColors.BackgroundTopBarColor.Text),
                            (int)Color.ParseColor(
                                AppColors.BackgroundTopBarColor.Text)
                        });

                    colorDrawableFocused.SetShape(ShapeType.Rectangle);
                    colorDrawableFocused.SetGradientType(GradientType.LinearGradient);
                    
                    colorDrawableFocused.SetStroke(1, 
                        Color.ParseColor(
                            AppColors.LightBlueColor.Text));

                    // StateListDrawable uses the first entry whose states match, so the focused
                    // entry has to be added before the catch-all one.
                    stateListDrawable.AddState(
                        new[] { Android.Resource.Attribute.StateFocused },
                        colorDrawableFocused);
                    // An empty state set matches any state and acts as the default when the field
                    // is not focused.
                    stateListDrawable.AddState(
                        System.Array.Empty<int>(), 
                        SetDrawableStyle(
                            Color.ParseColor(
                                AppColors.SearchBarBackgroundColor.Text), 
                            Color.ParseColor(
                                AppColors.LightBlueColor.Text)));
                    
                    break;
                case PageViewModel.TextBoxState.Normal:
                    // Normal state draws a light gray border around the white fill.
                    stateListDrawable.AddState(
                        System.Array.Empty<int>(),
                        SetDrawableStyle(Color.White, 
                            Color.ParseColor("#c2c2c2")));
                    break;
                case PageViewModel.TextBoxState.Error:
                    stateListDrawable.AddState(
                        System.Array.Empty<int>(),
                        SetDrawableStyle(Color.White, 
                            Color.ParseColor(
                                AppColors.ErrorOrDeleteColor.Text)));
                    break;
                case PageViewModel.TextBoxState.Success:
                    stateListDrawable.AddState(
                        System.Array.Empty<int>(),
                        SetDrawableStyle(Color.White, 
                           Color.ParseColor(
                               AppColors.SuccessMessageColor.Text)));
                    break;
            }

            return stateListDrawable;
        }

        #endregion

    }
}
