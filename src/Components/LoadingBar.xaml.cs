using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;

namespace ZennoRa.Components
{
    public partial class LoadingBar : ContentView
    {
        /// <summary>
        /// Guards against overlapping loops; the size and visibility handlers can both fire while
        /// one loop is still running.
        /// </summary>
        private bool _isAnimating = false;

        public LoadingBar()
        {
            InitializeComponent();
            AnimateLoadingRunner();
        }
        
        /// <summary>
        /// Both handlers only request a start, so repeated events do not stack animations.
        /// </summary>
        public void AnimateLoadingRunner()
        {
            // Initial run if the control is already visible
            SizeChanged += (sender, e) =>
            {
                // Width is -1 until first layout, so the sweep waits for a real size.
                if (Width > 0)
                {
                    StartAnimation();
                }
            };

            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(IsVisible) || e.PropertyName == nameof(Window))
                {
                    StartAnimation();
                }
            };
        }

              private async void StartAnimation()
              {
                  if (_isAnimating)
                  {
                      return;
                  }

                  _isAnimating = true;
                  try
                  {
                      // Captured once, so a resize mid-loop keeps the old end point until the next
                      // start.
                      double parentWidth = Width;
            
                      // Keep animating while the parent is visible and on a window; a page that is
                      // popped takes the bar off its window, and putting it back starts the loop again.
                      while (IsVisible && Window != null)
                      {
                          // Moving the runner one full width left hides it before each sweep
                          // begins.
                          LoadingRunner.TranslationX = -LoadingRunner.Width; // Reset to the start position
                          await LoadingRunner.TranslateTo(parentWidth, 0, 600); // Adjust the duration as needed
                          await Task.Delay(700);
                      }
                  }
                  finally
                  {
                      // Cleared even if a translation throws, so a later visibility change can
                      // restart the loop.
                      _isAnimating = false;
                  }
              }

    }
}
