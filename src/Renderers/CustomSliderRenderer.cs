/*
 * Renders a slider on Android with a SeekBar inflated from a layout resource, tints its thumb and
 * tracks from the element's colors, and copies the range and value as integers. Any property
 * change reapplies the same settings. Progress changes are snapped to multiples of Steps and
 * written back to the bar. When the user moves it, the result goes out through SlideEvent as the
 * snapped number, or as the ValueRange entry at that index.
 */
using System;
using ZennoRa.Components.CustomSlider;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Platform;
using ANDROID = Android;

namespace ZennoRa.Renderers
{
    public class CustomSliderRenderer : SliderRenderer
    {
        /// <summary>
        /// Last snapped value handled; starting at -1 lets a first snapped value of 0 count as a
        /// change.
        /// </summary>
        float _previousValue = -1;

        public CustomSliderRenderer(ANDROID.Content.Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Microsoft.Maui.Controls.Slider> e)
        {
            if (e.NewElement != null)
            {
                base.OnElementChanged(e);

                // The inflated SeekBar replaces the default native control through
                // SetNativeControl below.
                var slider = ANDROID.Views.LayoutInflater.From(base.Context)?.Inflate(Resource.Layout.custom_slider_thumb_layout, null);

                var thumb = slider?.FindViewById<ANDROID.Widget.SeekBar>(Resource.Id.seekBar);

                thumb.Thumb.SetColorFilter(Element.ThumbColor.ToAndroid(), ANDROID.Graphics.PorterDuff.Mode.SrcIn);
                thumb.ProgressTintList = ANDROID.Content.Res.ColorStateList.ValueOf(Element.MinimumTrackColor.ToAndroid());
                thumb.ProgressTintMode = ANDROID.Graphics.PorterDuff.Mode.SrcIn;
                thumb.ProgressBackgroundTintList = ANDROID.Content.Res.ColorStateList.ValueOf(Element.MaximumTrackColor.ToAndroid());
                thumb.ProgressBackgroundTintMode = ANDROID.Graphics.PorterDuff.Mode.SrcIn;

                // Casts truncate toward zero, so a Maximum of 10.7 becomes 10.
                thumb.Max = (int)Element.Maximum;
                thumb.Min = (int)Element.Minimum;
                thumb.Progress = (int)Element.Value;

                thumb.ProgressChanged += CustomSliderAndroid_ProgressChanged;

                SetNativeControl(thumb);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Every property change reapplies all colors, the range and the value, not just the
            // property that changed.
            UpdateProperties();
        }

        void UpdateProperties()
        {
            Control.Thumb.SetColorFilter(Element.ThumbColor.ToAndroid(), ANDROID.Graphics.PorterDuff.Mode.SrcIn);
            Control.ProgressTintList = ANDROID.Content.Res.ColorStateList.ValueOf(Element.MinimumTrackColor.ToAndroid());
            Control.ProgressTintMode = ANDROID.Graphics.PorterDuff.Mode.SrcIn;
            Control.ProgressBackgroundTintList = ANDROID.Content.Res.ColorStateList.ValueOf(Element.MaximumTrackColor.ToAndroid());
            Control.ProgressBackgroundTintMode = ANDROID.Graphics.PorterDuff.Mode.SrcIn;

            Control.Max = (int)Element.Maximum;
            Control.Min = (int)Element.Minimum;
            // Setting Progress here raises ProgressChanged with FromUser false, so SlideEvent is
            // not fired.
            Control.Progress = (int)Element.Value;
        }

        void CustomSliderAndroid_ProgressChanged(object sender, ANDROID.Widget.SeekBar.ProgressChangedEventArgs e)
        {
            CustomSlider customSlider = (CustomSlider)Element;
            // Snaps to the nearest multiple of Steps: with Progress 7 and Steps 5, 7/5 = 1.4
            // rounds to 1, giving 5.
            float roundedValue = (float)Math.Round((float)e.Progress / (float)customSlider.Steps) * customSlider.Steps;
            ANDROID.Widget.SeekBar seekBar = (ANDROID.Widget.SeekBar)sender;

            // Writing the snapped value back to the bar can raise this handler again;
            // _previousValue already holds it, so that call does nothing.
            if (roundedValue != _previousValue)
            {
                if (customSlider.ValueRange.Count > 0)//have pos. of lis.
                {
                    _previousValue = roundedValue;
                    seekBar.Progress = (int)roundedValue;

                    // With ValueRange non-empty, the snapped value is an index and must fall
                    // inside the list before it is read.
                    if (roundedValue >= 0 && roundedValue < customSlider.ValueRange.Count)
                    {
                        if (e.FromUser)
                        {
                            //ex.In Range[2,5,10], if roundedValue = 2 then list[2] = 10
                            customSlider.SlideEvent?.Invoke(customSlider.ValueRange[(int)roundedValue]);
                        }
                    }
                }
                else // if dont have pos. of lis.
                {
                    _previousValue = roundedValue;
                    seekBar.Progress = (int)roundedValue;
                    if (e.FromUser)
                    {
                        customSlider.SlideEvent?.Invoke(roundedValue);
                    }
                }
            }
        }

    }
}
