/*
 * Plays an animated GIF inside an Image by animating an integer frame index rather than the image
 * itself. Initialize decodes the resource named by GifSource and builds a key-frame animation
 * whose timing comes from each frame's delay. Every change of FrameIndex, whether animated or set
 * directly, puts the matching decoded frame into Source. StartAnimation decodes on first use and
 * applies the animation; AutoStart becoming true, Visibility becoming Visible or a direct call
 * triggers it. StopAnimation removes the animation, and so does any other Visibility value.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace TaldeNo.MainPage.Elements
{
    public class GifImage : Image
    {
        /// <summary>
        /// Stays false until Initialize finishes, so a failed decode is retried by the next
        /// StartAnimation.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Holds the frames that ChangingFrameIndex shows, and is null until the first decode.
        /// </summary>
        private GifBitmapDecoder _gifDecoder;

        private Int32AnimationUsingKeyFrames _animation;

        public int FrameIndex
        {
            get
            {
                return (int)GetValue(FrameIndexProperty);
            }
            set
            {
                SetValue(FrameIndexProperty, value);
            }
        }

        public bool AutoStart
        {
            get
            {
                return (bool)GetValue(AutoStartProperty);
            }
            set
            {
                SetValue(AutoStartProperty, value);
            }
        }

        public string GifSource
        {
            get
            {
                return (string)GetValue(GifSourceProperty);
            }
            set
            {
                SetValue(GifSourceProperty, value);
            }
        }

        private void Initialize()
        {
            var gifImageUri = new Uri("pack://application:,,," + GifSource);
            _gifDecoder = new GifBitmapDecoder(gifImageUri, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            var animationKeyFrames = new Int32KeyFrameCollection();

            var totalTime = TimeSpan.Zero;
            for (int i = 0; i < _gifDecoder.Frames.Count; ++i)
            {
                var metadata = _gifDecoder.Frames[i].Metadata as BitmapMetadata;
                var delay = metadata?.GetQuery("/grctlext/Delay") as ushort?;
                // The GIF delay is in hundredths of a second, and a missing or zero value counts
                // as 10, which is 100 ms.
                var frameDelay = delay == null || delay == 0 ? (ushort)10 : delay.Value;
                // Each frame starts when the delays before it have passed, and one loop lasts
                // all the delays. Delays of 5, 0 and 20 give frames 0, 1 and 2 at 0 ms, 50 ms
                // and 150 ms, and a loop of 350 ms.
                animationKeyFrames.Add(new DiscreteInt32KeyFrame(i, KeyTime.FromTimeSpan(totalTime)));
                totalTime += TimeSpan.FromMilliseconds(frameDelay * 10);
            }

            // The duration is the sum of all delays, so the last frame stays up for its own delay
            // before the loop restarts at frame 0.
            _animation = new Int32AnimationUsingKeyFrames()
            {
                KeyFrames = animationKeyFrames,
                Duration = totalTime,
                RepeatBehavior = RepeatBehavior.Forever
            };

            _isInitialized = true;
        }

        public static readonly DependencyProperty FrameIndexProperty = DependencyProperty.
            Register("FrameIndex", typeof(int), typeof(GifImage), new UIPropertyMetadata(0, ChangingFrameIndex));

        public static readonly DependencyProperty AutoStartProperty = DependencyProperty.
            Register("AutoStart", typeof(bool), typeof(GifImage), new UIPropertyMetadata(false, AutoStartPropertyChanged));

        public static readonly DependencyProperty GifSourceProperty = DependencyProperty.
            Register("GifSource", typeof(string), typeof(GifImage), new UIPropertyMetadata(String.Empty, GifSourcePropertyChanged));

        /// <summary>
        /// Runs once per type. The callback ignores AutoStart, so a GifImage that changes to
        /// Visible plays even when AutoStart is false, and both Hidden and Collapsed stop it.
        /// </summary>
        static GifImage()
        {
            VisibilityProperty.OverrideMetadata(typeof(GifImage), new FrameworkPropertyMetadata((o, e) =>
            {
                var value = (Visibility)e.NewValue;
                var gifImage = (GifImage)o;
                if (value == Visibility.Visible)
                {
                    gifImage.StartAnimation();
                }
                else
                {
                    gifImage.StopAnimation();
                }
            }));
        }

        private static void ChangingFrameIndex(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            var gifImage = obj as GifImage;
            // Needs a decoded GIF and a new value below its frame count.
            gifImage.Source = gifImage._gifDecoder.Frames[(int)ev.NewValue];
        }

        private static void AutoStartPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Setting AutoStart back to false does not stop a running animation.
            if ((bool)e.NewValue)
            {
                (sender as GifImage).StartAnimation();
            }
        }

        /// <summary>
        /// Each source change decodes again and builds a new animation. An animation that is
        /// already applied counts the old GIF's frames, so the new one replaces it.
        /// </summary>
        private static void GifSourcePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var gifImage = sender as GifImage;
            gifImage.Initialize();
            // An image that is stopped stays stopped after its source changes.
            if (DependencyPropertyHelper.GetValueSource(gifImage, FrameIndexProperty).IsAnimated)
            {
                gifImage.StartAnimation();
            }
        }

        public void StartAnimation()
        {
            if (!_isInitialized)
            {
                Initialize();
            }

            // BeginAnimation replaces any animation already on FrameIndex, so calling this again
            // restarts from frame 0.
            BeginAnimation(FrameIndexProperty, _animation);
        }

        public void StopAnimation()
        {
            // With the animation removed, FrameIndex returns to its base value, and the frame for
            // that index is shown if it differs from the current one.
            BeginAnimation(FrameIndexProperty, null);
        }
    }
}
