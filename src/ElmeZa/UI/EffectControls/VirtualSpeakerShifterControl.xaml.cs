/*
 * Provides the speaker-placement panel for one audio endpoint: eight SpeakerButton controls on a
 * canvas, each wired in the constructor to the endpoint and to its own gain slider and label.
 * Loading reads the enable flag and tells every button to load its own state, while the enable
 * toggle writes the flag back and also sends it to the HID driver. A drag mode picked with radio
 * buttons decides how speakers move: Manual drags one speaker inside a ring, ManualClockwise turns
 * all speakers together by the dragged one's angle change, and the two automatic modes step every
 * angle on a timer. The timer is restarted or stopped whenever the mode or enable state changes,
 * and it is stopped on unload.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalrerel;
using ElmeZa.UI.Driver;
using Newtonsoft.Json.Serialization;
using static Zalrerel.XearSDK;
using Newtonsoft.Json.Linq;
using System.Threading;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// VirtualSpeakerShifterControl.xaml 的互動邏輯
    /// </summary>
    public partial class VirtualSpeakerShifterControl : UserControl, IUsrCtrlProperty
    {
        /// <summary>
        /// Names of the endpoint properties this panel covers, filled once by InitPropertyNames: an
        /// enable flag plus an angle and a distance entry per channel.
        /// </summary>
        public List<string> propertyNames { get; set; } = new List<string>();
        private Guid _audEndptUID;
        private const string propertyName_VSS_Enable = "Enable_SS_LFX";

        /// <summary>
        /// The numeric values matter, because Button_DragMode_Click casts each radio button's Tag
        /// straight to this enum, so Clockwise=0, CounterClockwise=1, ManualClockwise=2 and
        /// Manual=3 must match those Tags.
        /// </summary>
        enum DragMode
        {
            Clockwise,
            CounterClockwise,
            ManualClockwise,
            Manual,
        }
        /// <summary>
        /// Kept only in memory: RefreshAllControls shows it but never reads it from the endpoint,
        /// so each new control starts in Manual.
        /// </summary>
        private DragMode dragMode = DragMode.Manual;

        /// <summary>
        /// Snapshot of the eight speaker angles taken when a ManualClockwise drag starts, in the
        /// order L, R, LS, RS, LB, RB, C, W, and indexed by the dragged speaker button's Tag.
        /// </summary>
        int[] speakerAngle = new int[8];
        private const int maxGain = 4;
        private const int minGain = -13;

        private System.Threading.Timer spinTimer;

        // 外圆的中心点和半径
        double CircleCenterX = 140;
        double CircleCenterY = 140;
        private const double OuterCircleRadius = 140;
        private const double InnerCircleRadius = 80;
        /// <summary>
        /// Working radii that Speaker_Move clamps a drag to; Speaker_ButtonDown resets them to the
        /// constants in Manual mode or narrows them to the pressed button's current radius in
        /// ManualClockwise mode.
        /// </summary>
        private double _outerCircleRadius = OuterCircleRadius;
        private double _innerCircleRadius = InnerCircleRadius;

        // 是否正在拖拽按钮
        private bool isMouseDown = false;
        /// <summary>
        /// Automatic spin rate: every 200 ms each speaker moves 2 degrees, which is about 10
        /// degrees per second.
        /// </summary>
        private const int spinInterval = 200;
        private const int spinStepAngle = 2;

        /// <summary>
        /// Each speaker button gets the endpoint id plus the slider and label that show its gain;
        /// this wiring must exist before Loaded fires, because RefreshAllControls then calls OnLoad
        /// on every button.
        /// </summary>
        public VirtualSpeakerShifterControl(Guid audEndptUID)
        {
            InitializeComponent();
            InitPropertyNames();
            _audEndptUID = audEndptUID;
            Button_Speaker_L.audEndptUID = _audEndptUID;
            Button_Speaker_L.Slider_gain = Slider_Gain_L;
            Button_Speaker_L.Label_gain = Label_Gain_L;
            Button_Speaker_R.audEndptUID = _audEndptUID;
            Button_Speaker_R.Slider_gain = Slider_Gain_R;
            Button_Speaker_R.Label_gain = Label_Gain_R;
            Button_Speaker_LS.audEndptUID = _audEndptUID;
            Button_Speaker_LS.Slider_gain = Slider_Gain_LS;
            Button_Speaker_LS.Label_gain = Label_Gain_LS;
            Button_Speaker_RS.audEndptUID = _audEndptUID;
            Button_Speaker_RS.Slider_gain = Slider_Gain_RS;
            Button_Speaker_RS.Label_gain = Label_Gain_RS;
            Button_Speaker_LB.audEndptUID = _audEndptUID;
            Button_Speaker_LB.Slider_gain = Slider_Gain_LB;
            Button_Speaker_LB.Label_gain = Label_Gain_LB;
            Button_Speaker_RB.audEndptUID = _audEndptUID;
            Button_Speaker_RB.Slider_gain = Slider_Gain_RB;
            Button_Speaker_RB.Label_gain = Label_Gain_RB;
            Button_Speaker_C.audEndptUID = _audEndptUID;
            Button_Speaker_C.Slider_gain = Slider_Gain_C;
            Button_Speaker_C.Label_gain = Label_Gain_C;
            Button_Speaker_W.audEndptUID = _audEndptUID;
            Button_Speaker_W.Slider_gain = Slider_Gain_W;
            Button_Speaker_W.Label_gain = Label_Gain_W;
        }

        private void VirtualSpeakerShifterControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }

        /// <summary>
        /// Stops any running spin timer so it does not keep stepping angles after the control
        /// leaves the visual tree.
        /// </summary>
        private void VirtualSpeakerShifterControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SetSpinTimer(false, spinInterval);
        }

        /// <summary>
        /// Re-reads the enable flag, and if GetProperty reports failure the toggle keeps its
        /// current state. The drag-mode radio buttons are set from the in-memory mode, and then
        /// each speaker button loads its own values.
        /// </summary>
        public void RefreshAllControls()
        {
            int iValue = 0;
            CmErr cmerr;

            if (GetProperty(_audEndptUID, propertyName_VSS_Enable, out iValue, out cmerr))
            {
                Btn_Enable.IsChecked = (iValue == 1) ? true : false;
            }

            switch (dragMode)
            {
                case DragMode.Clockwise:
                    RadioButton_Clockwise.IsChecked = true;
                    break;
                case DragMode.CounterClockwise:
                    RadioButton_CounterClockwise.IsChecked = true;
                    break;
                case DragMode.ManualClockwise:
                    RadioButton_ManualClockwise.IsChecked = true;
                    break;
                case DragMode.Manual:
                    RadioButton_Manual.IsChecked = true;
                    break;
            }
            Button_Speaker_L.OnLoad();
            Button_Speaker_R.OnLoad();
            Button_Speaker_LS.OnLoad();
            Button_Speaker_RS.OnLoad();
            Button_Speaker_LB.OnLoad();
            Button_Speaker_RB.OnLoad();
            Button_Speaker_C.OnLoad();
            Button_Speaker_W.OnLoad();
        }

        /// <summary>
        /// Seventeen names in total: the enable flag, eight angles and eight distances.
        /// </summary>
        public void InitPropertyNames()
        {
            propertyNames.Add(propertyName_VSS_Enable);
            propertyNames.Add("SS_LF_ANGLE");
            propertyNames.Add("SS_RF_ANGLE");
            propertyNames.Add("SS_LS_ANGLE");
            propertyNames.Add("SS_RS_ANGLE");
            propertyNames.Add("SS_LB_ANGLE");
            propertyNames.Add("SS_RB_ANGLE");
            propertyNames.Add("SS_C_ANGLE");
            propertyNames.Add("SS_LFE_ANGLE");
            propertyNames.Add("SS_LF_DIST");
            propertyNames.Add("SS_RF_DIST");
            propertyNames.Add("SS_LS_DIST");
            propertyNames.Add("SS_RS_DIST");
            propertyNames.Add("SS_LB_DIST");
            propertyNames.Add("SS_RB_DIST");
            propertyNames.Add("SS_C_DIST");
            propertyNames.Add("SS_LFE_DIST");
        }

        /// <summary>
        /// Writes the new enable state, starts or stops the spin timer only when an automatic mode
        /// is active, and then sends the same 0 or 1 as a byte to the HID driver through the shared
        /// DriverInstance.
        /// </summary>
        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int iValue;
            iValue = Btn_Enable.IsChecked == true ? 1 : 0;
            CmErr cmerr;
            SetProperty(_audEndptUID, propertyName_VSS_Enable, iValue, out cmerr);
            if (iValue == 1)
            {
                if (dragMode == DragMode.Clockwise || dragMode == DragMode.CounterClockwise)
                {
                    SetSpinTimer(true, spinInterval);
                }
            }
            else
            {
                if (dragMode == DragMode.Clockwise || dragMode == DragMode.CounterClockwise)
                {
                    SetSpinTimer(false, spinInterval);
                }
            }
            ElmeZa.UI.Driver.DriverInstance.getInstance().SetHIDStatus(_audEndptUID, propertyName_VSS_Enable, (byte)iValue);
        }

        /// <summary>
        /// Returns every speaker to its default through OnDefault, then switches to Manual mode by
        /// calling the mode handler directly, which also stops any spin timer, and checks the
        /// Manual radio button to match. This relies on RadioButton_Manual's Tag parsing to 3.
        /// </summary>
        private void Button_Reset_Click(object sender, RoutedEventArgs e)
        {
            Button_Speaker_L.OnDefault();
            Button_Speaker_R.OnDefault();
            Button_Speaker_LS.OnDefault();
            Button_Speaker_RS.OnDefault();
            Button_Speaker_LB.OnDefault();
            Button_Speaker_RB.OnDefault();
            Button_Speaker_C.OnDefault();
            Button_Speaker_W.OnDefault();
            Button_DragMode_Click(RadioButton_Manual, null);
            RadioButton_Manual.IsChecked = true;
        }

        /// <summary>
        /// The Tag string is parsed to an int and cast to DragMode with no range check. Choosing an
        /// automatic mode starts the timer even when the effect is disabled, and any other mode
        /// stops it.
        /// </summary>
        private void Button_DragMode_Click(object sender, RoutedEventArgs e)
        {
            int enumValue = Convert.ToInt32((sender as RadioButton).Tag.ToString());
            dragMode = (DragMode)enumValue;
            Console.WriteLine("dragMode: {0}", dragMode.ToString());

            if (dragMode == DragMode.Clockwise || dragMode == DragMode.CounterClockwise)
            {
                SetSpinTimer(true, spinInterval);
            }
            else
            {
                SetSpinTimer(false, spinInterval);
            }
        }

        /// <summary>
        /// Tag 1 raises every speaker's gain by one step, and any other Tag lowers it. Each speaker
        /// is held on its own to the range -13 to 4, so a press at the limit only changes speakers
        /// not yet there: with L at 4 and R at 2, a raise leaves L at 4 and sets R to 3.
        /// </summary>
        private void Button_Gain_Click(object sender, RoutedEventArgs e)
        {
            int gain;
            if (Convert.ToInt32((sender as Button).Tag.ToString()) == 1)
            {
                gain = Button_Speaker_L.Gain;
                if (gain < maxGain)
                {
                    Button_Speaker_L.Gain = ++gain;
                }
                gain = Button_Speaker_R.Gain;
                if (gain < maxGain)
                {
                    Button_Speaker_R.Gain = ++gain;
                }
                gain = Button_Speaker_LS.Gain;
                if (gain < maxGain)
                {
                    Button_Speaker_LS.Gain = ++gain;
                }
                gain = Button_Speaker_RS.Gain;
                if (gain < maxGain)
                {
                    Button_Speaker_RS.Gain = ++gain;
                }
                gain = Button_Speaker_LB.Gain;
                if (gain < maxGain)
                {
                    Button_Speaker_LB.Gain = ++gain;
                }
                gain = Button_Speaker_RB.Gain;
                if (gain < maxGain)
                {
                    Button_Speaker_RB.Gain = ++gain;
                }
                gain = Button_Speaker_C.Gain;
                if (gain < maxGain)
                {
                    Button_Speaker_C.Gain = ++gain;
                }
                gain = Button_Speaker_W.Gain;
                if (gain < maxGain)
                {
                    Button_Speaker_W.Gain = ++gain;
                }
            }
            else
            {
                gain = Button_Speaker_L.Gain;
                if (gain > minGain)
                {
                    Button_Speaker_L.Gain = --gain;
                }
                gain = Button_Speaker_R.Gain;
                if (gain > minGain)
                {
                    Button_Speaker_R.Gain = --gain;
                }
                gain = Button_Speaker_LS.Gain;
                if (gain > minGain)
                {
                    Button_Speaker_LS.Gain = --gain;
                }
                gain = Button_Speaker_RS.Gain;
                if (gain > minGain)
                {
                    Button_Speaker_RS.Gain = --gain;
                }
                gain = Button_Speaker_LB.Gain;
                if (gain > minGain)
                {
                    Button_Speaker_LB.Gain = --gain;
                }
                gain = Button_Speaker_RB.Gain;
                if (gain > minGain)
                {
                    Button_Speaker_RB.Gain = --gain;
                }
                gain = Button_Speaker_C.Gain;
                if (gain > minGain)
                {
                    Button_Speaker_C.Gain = --gain;
                }
                gain = Button_Speaker_W.Gain;
                if (gain > minGain)
                {
                    Button_Speaker_W.Gain = --gain;
                }
            }
        }

        /// <summary>
        /// Acts only between Speaker_ButtonDown and Speaker_ButtonUp. The pointer is turned into
        /// canvas coordinates by adding its offset inside the button to the button's left and top,
        /// then pushed along its radius onto the ring between the working inner and outer radii.
        /// </summary>
        private void Speaker_Move(object sender, MouseEventArgs e)
        {
            if (isMouseDown)
            {
                SpeakerButton button = sender as SpeakerButton;
                int index = Convert.ToInt32(button.Tag.ToString());
                double x = Canvas.GetLeft(button) + e.GetPosition(button).X;
                double y = Canvas.GetTop(button) + e.GetPosition(button).Y;

                // 计算按钮与外圆和内圆的距离
                double deltaX = x - CircleCenterX;
                double deltaY = y - CircleCenterY;
                double distance = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);

                // Example with center (140,140) and outer radius 140: a pointer at (420,140) is
                // 280 away, so the scale is 0.5 and the result is (280,140).
                if (distance > _outerCircleRadius)
                {
                    // 按钮超出外圆，将按钮位置限制在外圆半径范围内
                    var scale = _outerCircleRadius / distance;
                    x = CircleCenterX + deltaX * scale;
                    y = CircleCenterY + deltaY * scale;
                }
                else if (distance < _innerCircleRadius)
                {
                    // A pointer at (160,140) is 20 inside an inner radius of 80, so the scale is 4
                    // and the result is (220,140). A pointer exactly at the center has no
                    // direction, so it is treated as lying along +X, which also avoids dividing by
                    // zero, and it lands at (220,140).
                    if (distance == 0)
                    {
                        deltaX = 1;
                        deltaY = 0;
                        distance = 1;
                    }
                    // 按钮小于内圆，将按钮位置限制在内圆半径范围内
                    var scale = _innerCircleRadius / distance;
                    x = CircleCenterX + deltaX * scale;
                    y = CircleCenterY + deltaY * scale;
                }
                // 按钮在外圆和内圆之间，按钮位置不变
                button.Position = new Point(x, y);

                // In ManualClockwise the ring is one pixel wide, so the drag can only turn the
                // pressed speaker. The difference between its saved angle and the Angle it reports
                // after the new Position is applied to all eight speakers, including the dragged
                // one: saved 30 and now 40 gives -10, so every speaker ends at its saved angle
                // plus 10.
                if (dragMode == DragMode.ManualClockwise)
                {
                    // 围绕外圆旋转微调旋转
                    int deltaAngle = speakerAngle[index] - button.Angle;
                    DeltaAllSpkAngle(deltaAngle);
                }
            }
        }

        /// <summary>
        /// Captures the mouse so moves and the release still reach this button when the pointer
        /// leaves it. In the automatic modes it returns before setting isMouseDown, so Speaker_Move
        /// ignores the drag.
        /// </summary>
        private void Speaker_ButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 鼠标按下，记录按钮的位置并捕获鼠标
            Button button = sender as Button;
            button.CaptureMouse();

            if (dragMode == DragMode.Clockwise || dragMode == DragMode.CounterClockwise)
            {
                // 自动旋转模式 do nothing
                return;
            }
            else if (dragMode == DragMode.ManualClockwise)
            {
                // Center of the button in canvas coordinates. The working radii become its
                // distance from the ring center plus and minus 0.5, so 110 gives a ring from 109.5
                // to 110.5, and the current angles are saved as the starting point for the drag.
                double x = Canvas.GetLeft(button) + button.ActualWidth / 2;
                double y = Canvas.GetTop(button) + button.ActualHeight / 2;
                double dx = x - CircleCenterX;
                double dy = y - CircleCenterY;
                double distance = Math.Sqrt(dx * dx + dy * dy);
                _outerCircleRadius = distance + 0.5;
                _innerCircleRadius = distance - 0.5;
                SaveAllSpkAngle();
            }
            else if (dragMode == DragMode.Manual)
            {
                // 手动移动模式
                _outerCircleRadius = OuterCircleRadius;
                _innerCircleRadius = InnerCircleRadius;
            }
            // 超出Canvas边界的按钮显示在Canvas之上
            Panel.SetZIndex(button, 1);
            isMouseDown = true;
        }

        /// <summary>
        /// Clears the drag flag, releases the capture and puts the button back into the normal
        /// stacking order.
        /// </summary>
        private void Speaker_ButtonUp(object sender, MouseButtonEventArgs e)
        {
            // 鼠标抬起，释放鼠标捕获
            isMouseDown = false;
            Button button = sender as Button;
            button.ReleaseMouseCapture();
            Panel.SetZIndex(button, 0);
        }

        /// <summary>
        /// The index order here must match the speaker buttons' Tag values, because Speaker_Move
        /// looks up speakerAngle by Tag.
        /// </summary>
        private void SaveAllSpkAngle()
        {
            speakerAngle[0] = Button_Speaker_L.Angle;
            speakerAngle[1] = Button_Speaker_R.Angle;
            speakerAngle[2] = Button_Speaker_LS.Angle;
            speakerAngle[3] = Button_Speaker_RS.Angle;
            speakerAngle[4] = Button_Speaker_LB.Angle;
            speakerAngle[5] = Button_Speaker_RB.Angle;
            speakerAngle[6] = Button_Speaker_C.Angle;
            speakerAngle[7] = Button_Speaker_W.Angle;
        }

        /// <summary>
        /// Sets each speaker to its saved angle minus the same delta, so the layout keeps its
        /// relative spacing while it turns as a whole.
        /// </summary>
        private void DeltaAllSpkAngle(int deltaAngle)
        {
            Button_Speaker_L.Angle = speakerAngle[0] - deltaAngle;
            Button_Speaker_R.Angle = speakerAngle[1] - deltaAngle;
            Button_Speaker_LS.Angle = speakerAngle[2] - deltaAngle;
            Button_Speaker_RS.Angle = speakerAngle[3] - deltaAngle;
            Button_Speaker_LB.Angle = speakerAngle[4] - deltaAngle;
            Button_Speaker_RB.Angle = speakerAngle[5] - deltaAngle;
            Button_Speaker_C.Angle = speakerAngle[6] - deltaAngle;
            Button_Speaker_W.Angle = speakerAngle[7] - deltaAngle;
        }

        /// <summary>
        /// Stops and disposes any existing timer before optionally creating a new one, so at most
        /// one spin timer exists. A due time of 0 runs the first step at once, and after that a
        /// step runs every updateInterval milliseconds.
        /// </summary>
        private void SetSpinTimer(bool monitor, int updateInterval = spinInterval)
        {
            spinTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            spinTimer?.Dispose();
            spinTimer = null;
            if (monitor)
            {
                spinTimer = new System.Threading.Timer(obj => OnSpin(), this, 0, updateInterval);
            }
        }

        /// <summary>
        /// Each tick moves every speaker by spinStepAngle and wraps the result into -180..180:
        /// clockwise, 180 becomes 182 and wraps to -178; counterclockwise, -180 becomes -182 and
        /// wraps to 178. In the manual modes a tick changes nothing.
        /// </summary>
        private void OnSpin()
        {
            int angle;
            if (dragMode == DragMode.Clockwise)
            {
                angle = Button_Speaker_L.Angle;
                angle += spinStepAngle;
                if (angle > 180) angle -= 360;
                Button_Speaker_L.Angle = angle;
                angle = Button_Speaker_R.Angle;
                angle += spinStepAngle;
                if (angle > 180) angle -= 360;
                Button_Speaker_R.Angle = angle;
                angle = Button_Speaker_LS.Angle;
                angle += spinStepAngle;
                if (angle > 180) angle -= 360;
                Button_Speaker_LS.Angle = angle;
                angle = Button_Speaker_RS.Angle;
                angle += spinStepAngle;
                if (angle > 180) angle -= 360;
                Button_Speaker_RS.Angle = angle;
                angle = Button_Speaker_LB.Angle;
                angle += spinStepAngle;
                if (angle > 180) angle -= 360;
                Button_Speaker_LB.Angle = angle;
                angle = Button_Speaker_RB.Angle;
                angle += spinStepAngle;
                if (angle > 180) angle -= 360;
                Button_Speaker_RB.Angle = angle;
                angle = Button_Speaker_C.Angle;
                angle += spinStepAngle;
                if (angle > 180) angle -= 360;
                Button_Speaker_C.Angle = angle;
                angle = Button_Speaker_W.Angle;
                angle += spinStepAngle;
                if (angle > 180) angle -= 360;
                Button_Speaker_W.Angle = angle;
            }
            else if (dragMode == DragMode.CounterClockwise)
            {
                angle = Button_Speaker_L.Angle;
                angle -= spinStepAngle;
                if (angle < -180) angle += 360;
                Button_Speaker_L.Angle = angle;
                angle = Button_Speaker_R.Angle;
                angle -= spinStepAngle;
                if (angle < -180) angle += 360;
                Button_Speaker_R.Angle = angle;
                angle = Button_Speaker_LS.Angle;
                angle -= spinStepAngle;
                if (angle < -180) angle += 360;
                Button_Speaker_LS.Angle = angle;
                angle = Button_Speaker_RS.Angle;
                angle -= spinStepAngle;
                if (angle < -180) angle += 360;
                Button_Speaker_RS.Angle = angle;
                angle = Button_Speaker_LB.Angle;
                angle -= spinStepAngle;
                if (angle < -180) angle += 360;
                Button_Speaker_LB.Angle = angle;
                angle = Button_Speaker_RB.Angle;
                angle -= spinStepAngle;
                if (angle < -180) angle += 360;
                Button_Speaker_RB.Angle = angle;
                angle = Button_Speaker_C.Angle;
                angle -= spinStepAngle;
                if (angle < -180) angle += 360;
                Button_Speaker_C.Angle = angle;
                angle = Button_Speaker_W.Angle;
                angle -= spinStepAngle;
                if (angle < -180) angle += 360;
                Button_Speaker_W.Angle = angle;
            }
        }
    }
}
