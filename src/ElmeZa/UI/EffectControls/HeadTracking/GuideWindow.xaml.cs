/*
 * Walks the user through a six-step head-tracking guide. Each step change swaps the guide image
 * and text, shows or hides highlight overlays on the shared HeadTrackingGuideControl, and on some
 * steps re-centres tracking or plays a looping test sound. stepPhase is the only navigation state.
 * Next and Prev change it, and both then call OnPhaseChange, which calls CheckStepState to gate
 * step 1. On step 1, Next stays disabled until isEnableHeadTrackingPressed is true. That flag is
 * read from the device on load and later set from outside through the public setter followed by
 * CheckStepState. Closing the window hides the overlay control.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls.HeadTracking
{
    /// <summary>
    /// Interaction logic for GuideWindow.xaml
    /// </summary>
    public partial class GuideWindow : Window
    {
        /// <summary>
        /// Mirrors whether head-tracking orientation is on, and step 1 cannot advance until it is
        /// true. The owning control writes it and then calls CheckStepState.
        /// </summary>
        public bool isEnableHeadTrackingPressed { get; set; }
        private Guid AudioEndpointUID = Guid.Empty;
        /// <summary>
        /// Stays between 1 and 6 while the window is shown. Next pushes it to 7, which closes the
        /// window.
        /// </summary>
        private int stepPhase;
        private const int stepPhaseMin = 1;
        private const int stepPhaseMax = 6;
        /// <summary>
        /// The overlay control is created outside this window, which only changes its visibility
        /// and the visibility of its highlight elements.
        /// </summary>
        private HeadTrackingGuideControl htGuide;

        /// <summary>
        /// Stays null when the test sound file is missing, which is why every use goes through ?.
        /// </summary>
        private MediaPlayer mediaPlayer;

        public GuideWindow(HeadTrackingGuideControl guide, Guid audioEndpointUID)
        {
            InitializeComponent();
            htGuide = guide;
            stepPhase = stepPhaseMin;
            AudioEndpointUID = audioEndpointUID;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Step 1 is applied before the device read below and disables Next. CheckStepState
            // then re-enables Next if orientation is already on.
            OnPhaseChange(stepPhase);

            htGuide.Visibility = Visibility.Visible;

            int status = 0;
            Zalrerel.XearSDK.CmErr err;
            Zalrerel.XearSDK.GetProperty(AudioEndpointUID, "HeadTracking_Orientation_Enable", out status, out err);
            // Only a value of exactly 1 counts as enabled.
            isEnableHeadTrackingPressed = (status == 1 ? true : false);
            CheckStepState();
            // The player is created after the first OnPhaseChange. It is only started on step 5
            // and stopped on steps 4 and 6.
            InitTestSound();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            mediaPlayer?.Stop();
            mediaPlayer?.Close();
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            htGuide.Visibility = Visibility.Hidden;
            Close();
        }

        private void Button_StepNext_Click(object sender, RoutedEventArgs e)
        {
            // This guard lets the counter reach 7, one past stepPhaseMax. For example, Next on
            // step 6 gives 7, and the check below then closes the window.
            if (stepPhase <= stepPhaseMax)
            {
                stepPhase++;
            }

            if (stepPhase > stepPhaseMin)
            {
                Button_Prev.IsEnabled = true;
            }
            // On reaching step 6 the Next button takes the finish style. Prev restores the normal
            // style when going back to 5.
            if (stepPhase == stepPhaseMax)
            {
                Button_Next.Style = (Style)FindResource("Button_StepFinish_Style");
            }
            // After closing, OnPhaseChange still runs with 7. No case matches, so all four overlay
            // flags stay false and every highlight is hidden, and the range check skips the text
            // lookup.
            if (stepPhase == 7) // Finished
            {
                Button_Close_Click(null, null);
            }

            OnPhaseChange(stepPhase);
        }

        private void Button_StepPrev_Click(object sender, RoutedEventArgs e)
        {
            if (stepPhase > stepPhaseMin)
            {
                stepPhase--;
            }

            if (stepPhase == 5)
            {
                Button_Next.Style = (Style)FindResource("Button_StepNext_Style");
            }

            if (stepPhase == stepPhaseMin)
            {
                Button_Prev.IsEnabled = false;
            }

            OnPhaseChange(stepPhase);
        }

        /// <summary>
        /// Rebuilds the view for one step: sets the step number, picks the image, decides which of
        /// four overlays show, and starts or stops the test sound. The flags default to false, so
        /// any step outside 1 to 6 hides all overlays.
        /// </summary>
        private void OnPhaseChange(int step)
        {
            label_Step.Content = step.ToString();

            bool isSwitch = false;
            bool isFrame = false;
            bool isReCenter = false;
            bool isWave = false;

            switch (step)
            {
                case 1:
                    Img_Guide.Source = (ImageSource)FindResource("Img_Step01");
                    isSwitch = true;
                    isFrame = false;
                    isReCenter = false;
                    isWave = false;
                    // Step 1 always disables Next here. CheckStepState, called after the switch,
                    // re-enables it when orientation is on.
                    Button_Next.IsEnabled = false;
                    break;
                case 2:
                    Img_Guide.Source = (ImageSource)FindResource("Img_Step02");
                    isSwitch = false;
                    isFrame = false;
                    isReCenter = true;
                    isWave = false;
                    // Entering step 2 from either direction re-centres tracking through the
                    // driver.
                    DriverInstance.getInstance().HeadTrackingReset();
                    break;
                case 3:
                    Img_Guide.Source = (ImageSource)FindResource("Img_Step03");
                    isSwitch = false;
                    isFrame = true;
                    isReCenter = false;
                    isWave = false;
                    break;
                case 4:
                    Img_Guide.Source = (ImageSource)FindResource("Img_Step04");
                    Label_Playing.Visibility = Visibility.Hidden;
                    isSwitch = false;
                    isFrame = true;
                    isReCenter = false;
                    isWave = false;
                    mediaPlayer?.Stop();
                    break;
                case 5:
                    // Steps 4 and 5 share an image. Step 5 adds the playing label, the wave
                    // overlay and the test sound.
                    Img_Guide.Source = (ImageSource)FindResource("Img_Step04");
                    Label_Playing.Visibility = Visibility.Visible;
                    isSwitch = false;
                    isFrame = true;
                    isReCenter = false;
                    isWave = true;
                    mediaPlayer?.Play();
                    break;
                case 6:
                    Img_Guide.Source = (ImageSource)FindResource("Img_Step05");
                    Label_Playing.Visibility = Visibility.Hidden;
                    isSwitch = false;
                    isFrame = false;
                    isReCenter = false;
                    isWave = false;
                    mediaPlayer?.Stop();
                    break;
            }
            CheckStepState();
            SetParameterToGuide(isSwitch, isFrame, isReCenter, isWave);

            if (stepPhaseMin <= step && step <= stepPhaseMax)
            {
                // Text resources are looked up by composed name, so Text_Step_1 to Text_Step_6
                // must exist, or FindResource throws.
                TextBlock_Content.Text = FindResource(string.Format("Text_Step_{0}", step.ToString())).ToString();
            }
        }

        private void SetParameterToGuide(bool isSwitch, bool isFrame, bool isReCenter, bool isWave)
        {
            htGuide.Rect_Switch.Visibility = isSwitch ? Visibility.Visible : Visibility.Hidden;
            htGuide.Rect_Frame.Visibility = isFrame ? Visibility.Visible : Visibility.Hidden;
            htGuide.Rect_ReCenter.Visibility = isReCenter ? Visibility.Visible : Visibility.Hidden;
            htGuide.Img_Wave.Visibility = isWave ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Only enables Next, never disables it, and only on step 1. Turning the flag off later
        /// leaves Next enabled until step 1 is entered again.
        /// </summary>
        public void CheckStepState()
        {
            if (stepPhase == 1)
            {
                if (isEnableHeadTrackingPressed == true)
                {
                    Button_Next.IsEnabled = true;
                }
            }
        }

        private void InitTestSound()
        {
            // The sound path is the app base folder plus Resources\Sound\HeadTracking plus the
            // file name from the driver. If the file is missing, the guide runs without sound.
            string filePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Sound\HeadTracking\", DriverInstance.getInstance().LoadTestSoundFileName());
            if (File.Exists(filePath))
            {
                mediaPlayer = new MediaPlayer();
                mediaPlayer.Open(new Uri(filePath, UriKind.RelativeOrAbsolute));
                // The MediaEnded handler rewinds and replays, so the sound loops until a step
                // change or unload stops it.
                mediaPlayer.MediaEnded += MediaPlayer_MediaEnded;
            }
        }

        private void MediaPlayer_MediaEnded(object sender, EventArgs e)
        {
            mediaPlayer.Position = TimeSpan.Zero;
            mediaPlayer.Play();
        }
    }
}
