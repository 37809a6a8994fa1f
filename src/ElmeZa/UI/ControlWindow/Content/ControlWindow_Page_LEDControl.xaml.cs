/*
 * Drives an LED settings page: the user picks a color on a hue/saturation map, a lightness strip,
 * RGB sliders or preset buttons, chooses a mode and speed, and switches the LED on or off. Every
 * change goes through the locked property setters, which update shared state, flag it as queued
 * and repaint the UI, while each handler also persists the value through the driver's SaveLED
 * calls. A background loop started on Loaded polls that flag, snapshots the state under the same
 * lock and pushes it to the device as a disable, mode, color array, enable sequence. Unloaded
 * stops the loop only after it has sent the last queued state, and RefreshAllControls reloads
 * everything from the driver on load and on UpdateUI.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using ElmeZa.UI.Driver;
using ElmeZa.UI.Helpers;
using DeviceInfo = ElmeZa.UI.Driver.DeviceInfo;
using WindowConstantDefinition;


namespace ElmeZa.UI.ControlWindow.Content
{
    public partial class LEDControl : UserControl, IUsrCtrlProperty
    {
        #region Constructor

        /// <summary>
        /// Fixes the per-command delay and trims the mode list before any handler runs; _cmdDelay
        /// is read only by the send loop. The combo index is cast directly to LEDMode elsewhere, so
        /// removing the heartbeat item keeps that mapping only because HeartBeat is the enum's last
        /// value.
        /// </summary>
        public LEDControl(DeviceInfo.JackDeviceInfo devInfo)
        {
            InitializeComponent();
            this.Name = "LEDControl";

            //Store from devInfo
            _devInfo = devInfo;

            //CMA206: Delay time set 50ms
            if (_devInfo.string50.Contains("CMA206")) _cmdDelay = 50;

            //CMA201 does not support heartbeat mode
            if (_devInfo.string50.Contains("CMA201")) 
                ComboBox_LEDMode.Items.Remove(Mode_HeartBeat);

            //Create color helper
            _colorHelper = new();
        }

        #endregion

        #region  Implement of IusrCtrlProperty Interface

        /// <summary>
        /// Can be called from any thread: Dispatcher.Invoke runs the refresh synchronously on the
        /// UI thread, which the property setters need because they touch controls.
        /// </summary>
        void IUsrCtrlProperty.UpdateUI()
        {
            Console.WriteLine($"{GetType().ToString()}: UpdateUI()");
            Dispatcher.Invoke(() => UpdateUI());
        }
        private void UpdateUI()
        {
            RefreshAllControls();
        }

        #endregion

        #region Member variable

        /// <summary>
        /// Hue/saturation map built in Loaded; ColorCanvas_MouseAction samples picked pixels from
        /// it.
        /// </summary>
        private WriteableBitmap _colorBitmap;
        /// <summary>
        /// Lightness strip, rebuilt for the current hue and saturation on every color change.
        /// </summary>
        private WriteableBitmap _valueBitmap;
        private ColorHelper _colorHelper;
        /// <summary>
        /// Only l gets the 0.5 initializer; h and s start at 0. OnColorChanged overwrites all three
        /// from the RGB value, and the value strip and its click handler read them.
        /// </summary>
        private double h, s, l = 0.5;
        /// <summary>
        /// Preset colors indexed by each preset button's Tag, so valid tags are 0 to 6.
        /// </summary>
        private readonly List<Color> defColorList = [
            Color.FromRgb(254, 3, 3),   Color.FromRgb(255, 160, 3),
            Color.FromRgb(254, 246, 5), Color.FromRgb(3, 255, 4),
            Color.FromRgb(4, 193, 255), Color.FromRgb(4, 102, 217),
            Color.FromRgb(253, 59, 232),
        ];

        /// <summary>
        /// Guards the color, mode, speed, enable state and queue flag that the UI-thread setters
        /// write and the send loop reads.
        /// </summary>
        private readonly object _dataExchangeLock = new();
        /// <summary>
        /// True when state changed since the send loop's last snapshot; set by UpdateExchangedData
        /// and Unloaded, cleared by the loop.
        /// </summary>
        private bool _dataQueuing;
        private DeviceInfo.JackDeviceInfo _devInfo;

        private bool _isLedEnabled = true;
        private Color _color = Color.FromRgb(254, 3, 3);
        private enum LEDMode { Static = 0, Blink, Breathe, HeartBeat }
        private LEDMode _mode = LEDMode.Static;
        private int _speed = 50;

        /// <summary>
        /// Each setter stores the value under the lock and queues a send, then refreshes the color
        /// UI and slider on the calling thread, so setters must run on the UI thread. Setting R, G
        /// and B one at a time means a snapshot between them can see a partly changed color; the
        /// later assignment queues another pass, so the final color is still sent.
        /// </summary>
        private byte ColorR { get { lock (_dataExchangeLock) { return _color.R; } } set { UpdateExchangedData(() => _color.R = value); OnColorChanged(); Slider_Color_R.Value = ColorR; } }
        private byte ColorG { get { lock (_dataExchangeLock) { return _color.G; } } set { UpdateExchangedData(() => _color.G = value); OnColorChanged(); Slider_Color_G.Value = ColorG; } }
        private byte ColorB { get { lock (_dataExchangeLock) { return _color.B; } } set { UpdateExchangedData(() => _color.B = value); OnColorChanged(); Slider_Color_B.Value = ColorB; } }
        /// <summary>
        /// Mode and Speed setters push the value back into the combo box and speed slider.
        /// </summary>
        private LEDMode Mode { get { lock (_dataExchangeLock) { return _mode; } } set { UpdateExchangedData(() => _mode = value); OnModeChanged(); } }
        private int Speed { get { lock (_dataExchangeLock) { return _speed; } } set { UpdateExchangedData(() => _speed = value); OnSpeedChanged(); } }
        /// <summary>
        /// Unlike the others, this setter updates no control; callers set Btn_Enable themselves.
        /// </summary>
        private bool IsLedEnabled { get { lock (_dataExchangeLock) { return _isLedEnabled; } } set { UpdateExchangedData(() => _isLedEnabled = value); } }
        private IntPtr CmLedObj { get { lock (_dataExchangeLock) { return _devInfo.ZalreRelLEDObj; } } }

        /// <summary>
        /// _sendTaskLock serializes starting and stopping the loop; _sendTaskRunning keeps it alive
        /// while the control is loaded.
        /// </summary>
        private readonly object _sendTaskLock = new();
        private Task? _sendTask;
        private bool _sendTaskRunning;
        /// <summary>
        /// Pause in milliseconds after each driver command; a nonzero value also makes the loop
        /// send each state twice.
        /// </summary>
        private int _cmdDelay = 0;

        #endregion

        #region Event handler

        //This driver is only for UsrControl
        private void LEDControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Setting _dataQueuing before clearing _sendTaskRunning forces one more pass, so a
            // change made just before unload still reaches the device. Wait blocks the UI thread
            // until that pass ends, about 800 ms with a 50 ms command delay.
            lock (_sendTaskLock)
            {
                _dataQueuing = true;
                _sendTaskRunning = false;
                // Waits for the loop's last send; a driver error that ended the loop is logged here.
                try
                {
                    _sendTask?.Wait();
                }
                catch (AggregateException ex)
                {
                    LogHelper.Warning(ex.InnerException?.Message);
                }
                // Clearing the task lets the next Loaded start a fresh loop through the ??= below.
                _sendTask = null;
            }
        }

        //This driver is only for UsrControl
        private void LEDControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds the bitmap the color mouse handler samples; RefreshAllControls then loads
            // device state, and its setters queue the first send for the loop started below.
            InitColorCanvas();
            RefreshAllControls();

            //Start the deThread
            lock (_sendTaskLock)
            {
                _sendTaskRunning = true;
                // ??= keeps a single loop: a second Loaded without Unloaded only sets the running
                // flag again and reuses the task. Awaits inside Task.Run resume on pool threads,
                // so the loop never needs the UI thread that Unloaded blocks.
                _sendTask ??= Task.Run(async () => {
                    // Keeps looping while data is still queued even after _sendTaskRunning is
                    // cleared. Unloaded sets _dataQueuing to true first, so the last state is
                    // still sent once before the loop exits.
                    while (_dataQueuing || _sendTaskRunning)
                    {
                        if (_dataQueuing == false)
                        {
                            // Polls every 25 ms while nothing is queued.
                            await Task.Delay(25);
                            continue;
                        }

                        // Locals hold the snapshot so the driver calls and their delays run
                        // outside the lock and don't hold up the UI-thread setters.
                        IntPtr cmLedObj = IntPtr.Zero; bool ledEnabled = false; byte r = 0, g = 0, b = 0; int mode = 0, speed = 0; int delay = 0; 
                        // Takes the snapshot under the exchange lock on this thread, not the UI
                        // thread, which Unloaded holds while it waits for this loop.
                        // _dataQueuing is cleared in the same lock, so a change made after this
                        // point queues another pass instead of being lost.
                        lock (_dataExchangeLock)
                        {
                            // The getters below take _dataExchangeLock again; Monitor locks are
                            // re-entrant, so this thread doesn't block itself. A disabled LED is
                            // sent as black whatever color is stored.
                            _dataQueuing = false;
                            cmLedObj = CmLedObj;
                            ledEnabled = IsLedEnabled;
                            r = ledEnabled ? ColorR : (byte)0;
                            g = ledEnabled ? ColorG : (byte)0;
                            b = ledEnabled ? ColorB : (byte)0;
                            mode = (int)Mode;
                            speed = Speed;
                            delay = _cmdDelay;
                        }
                        //Send the LED command twice when a command delay is set
                        for (int i = 0; i < 2; ++i)
                        {
                            // Each pass turns the LED off, sets mode and colors, then turns it
                            // back on. With delay 0, Task.Delay(0) completes at once and the loop
                            // breaks after one pass.
                            DriverInstance.getInstance().SetLEDStatus(cmLedObj, false);
                            await Task.Delay(delay);

                            // Static sends a single color entry; the animated modes send 128
                            // entries.
                            int arraySize = (mode == (int)LEDMode.Static) ? 1 : 128;
                            switch ((LEDMode)mode)
                            {
                                case LEDMode.Static:
                                    DriverInstance.getInstance().SetLEDMode(cmLedObj, arraySize, mode, speed);
                                    await Task.Delay(delay);
                                    DriverInstance.getInstance().SetLEDColorArray(cmLedObj, r, g, b);
                                    await Task.Delay(delay);
                                    break;
                                case LEDMode.Blink:
                                    DriverInstance.getInstance().SetLEDMode(cmLedObj, arraySize, mode, speed);
                                    await Task.Delay(delay);
                                    // Blink ignores the chosen color and uses the driver's preset
                                    // red, green and blue arrays, or its black arrays when
                                    // disabled.
                                    if (ledEnabled)
                                        DriverInstance.getInstance().SetLEDColorArray(cmLedObj, arraySize, DriverInstance.getInstance().redColor, DriverInstance.getInstance().greenColor, DriverInstance.getInstance().blueColor);
                                    else
                                        DriverInstance.getInstance().SetLEDColorArray(cmLedObj, arraySize, DriverInstance.getInstance().blackColor, DriverInstance.getInstance().blackColor, DriverInstance.getInstance().blackColor);
                                    await Task.Delay(delay);
                                    break;
                                case LEDMode.Breathe:
                                    DriverInstance.getInstance().SetLEDMode(cmLedObj, arraySize, mode, speed);
                                    await Task.Delay(delay);
                                    // Breathe sends the 128-entry arrays ColorHelper derives from
                                    // the snapshot color, which is already black when the LED is
                                    // disabled.
                                    _colorHelper.CalculateRGBtoZero(arraySize, r, g, b, out byte[] rData, out byte[] gData, out byte[] bData);
                                    DriverInstance.getInstance().SetLEDColorArray(cmLedObj, arraySize, rData, gData, bData);
                                    await Task.Delay(delay);
                                    break;
                                case LEDMode.HeartBeat:
                                    // Heartbeat always sends speed 0, which is why
                                    // UpdateControlStatus disables the speed slider in this mode.
                                    speed = 0;
                                    DriverInstance.getInstance().SetLEDMode(cmLedObj, arraySize, mode, speed);
                                    await Task.Delay(delay);
                                    _colorHelper.CalculateRGBtoZero(arraySize, r, g, b, out byte[] rData1, out byte[] gData1, out byte[] bData1);
                                    DriverInstance.getInstance().SetLEDColorArray(cmLedObj, arraySize, rData1, gData1, bData1);
                                    await Task.Delay(delay);
                                    break;
                            }

                            DriverInstance.getInstance().SetLEDStatus(cmLedObj, true);
                            await Task.Delay(delay);

                            //Wait 200ms between the two sends
                            if (delay == 0) break;
                            // This wait also runs after the second send: with delay 50 each send
                            // takes four 50 ms pauses plus 200 ms, about 800 ms per outer pass.
                            // Changes made meanwhile only set the flag and go out on the next
                            // pass.
                            await Task.Delay(200);
                        }
                    }
                });
            }
        }

        #endregion

        #region Callback function

        /// <summary>
        /// The change and the flag are set in one lock, and the loop clears the flag in the same
        /// lock while snapshotting, so a change is either in that snapshot or left queued for the
        /// next pass.
        /// </summary>
        private void UpdateExchangedData(Action cb)
        {
            lock (_dataExchangeLock)
            {
                cb();
                _dataQueuing = true;
            }
        }
        private void RefreshAllControls()
        {
            byte r = 0, g = 0, b = 0;
            int mode = 0, speed = 50;
            bool ledEnabled = false;
            // A disabled LED shows black in the UI; the stored color stays in the driver, and
            // Btn_Enable_Click reads it back.
            DriverInstance.getInstance().LoadLED(CmLedObj, ref ledEnabled, ref r, ref g, ref b, ref mode, ref speed);
            IsLedEnabled = ledEnabled;
            Btn_Enable.IsChecked = IsLedEnabled;
            if (IsLedEnabled)
            {
                ColorR = r; ColorG = g; ColorB = b;
            }
            else
                ColorR = ColorG = ColorB = 0;

            // Speed first: setting Mode runs the combo's SelectionChanged, which saves the mode
            // with the current speed.
            Speed = speed;
            Mode = (LEDMode)mode;

            // Called directly because WPF raises SelectionChanged only when the index actually
            // changes, so setting Mode to the current mode wouldn't update the enabled controls.
            UpdateControlStatus();
        }

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            // Re-enabling reloads the color from the driver because disabling zeroed the UI colors
            // without saving them; only the enabled flag is saved here, so the stored color
            // survives a disable.
            IsLedEnabled = (bool)Btn_Enable.IsChecked;
            if (IsLedEnabled) 
            {
                byte r = 0, g = 0, b = 0;
                DriverInstance.getInstance().LoadLED(CmLedObj, ref r, ref g, ref b);
                ColorR = r; ColorG = g; ColorB = b;
            }
            else
                ColorR = ColorG = ColorB = 0;

            DriverInstance.getInstance().SaveLED(CmLedObj, IsLedEnabled);
        }

        private void ColorCanvas_MouseAction(object sender, MouseEventArgs e)
        {
            // Handles both the press and moves with the left button held, so clicking and dragging
            // both pick colors; positions outside the bitmap are dropped.
            if (e.LeftButton == MouseButtonState.Pressed || e.RoutedEvent == Mouse.MouseDownEvent)
            {
                //Get coordinates and check range
                Point position = e.GetPosition(ColorCanvas);
                int x = (int)position.X;
                int y = (int)position.Y;
                if (x < 0 || x >= _colorBitmap.PixelWidth
                    || y < 0 || y >= _colorBitmap.PixelHeight)
                    return;

                //Read the new color value from the image. It seems to have different color values from the original
                int colorArgb = _colorHelper.ReadPixelColor(_colorBitmap, x, y);

                //Set R and G and B  and Value
                l = 0.5;
                // Unpacks the ARGB int, e.g. 0xFF3366CC gives R 51, G 102, B 204.
                ColorR = (byte)((colorArgb >> 16) & 0xFF);
                ColorG = (byte)((colorArgb >> 8) & 0xFF);
                ColorB = (byte)(colorArgb & 0xFF);

                DriverInstance.getInstance().SaveLED(CmLedObj, ColorR, ColorG, ColorB);
            }
        }

        private void ValueCanvas_MouseAction(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed || e.RoutedEvent == Mouse.MouseDownEvent)
            {
                //Get frame position offset
                Point position = e.GetPosition(ValueCanvas);
                int y = (int)position.Y;
                if (y < 0 || y >= _valueBitmap.PixelHeight)
                    return;

                //Set Value and then set the new R and G and B
                double tmpVal = 1.0 - (position.Y / ValueCanvas.ActualHeight);
                // Top of the strip is lightness 1, bottom 0: with ActualHeight 200, a click at y
                // 50 gives 0.75. Hue and saturation come from the last OnColorChanged, so only
                // lightness changes.
                l = Math.Max(0.0, Math.Min(1.0, tmpVal)); //Limit the range
                // Going back through the setters recomputes h, s and l from the rounded RGB color.
                Color color = _colorHelper.HslToColor(h, s, l);
                ColorR = color.R;
                ColorG = color.G;
                ColorB = color.B;

                DriverInstance.getInstance().SaveLED(CmLedObj, ColorR, ColorG, ColorB);
            }
        }

        private void Slider_Color_PreviewMouseAction(object sender, MouseEventArgs e)
        {
            // Runs only on moves with the button down, so a plain click on a slider changes
            // nothing here. All three sliders are read together; Convert.ToInt16 rounds each
            // double to the nearest integer before the byte cast.
            if (e.LeftButton == MouseButtonState.Pressed && e.RoutedEvent == Mouse.PreviewMouseMoveEvent)
            {
                ColorR = (byte)Convert.ToInt16(Slider_Color_R.Value);
                ColorG = (byte)Convert.ToInt16(Slider_Color_G.Value);
                ColorB = (byte)Convert.ToInt16(Slider_Color_B.Value);

                DriverInstance.getInstance().SaveLED(CmLedObj, ColorR, ColorG, ColorB);
            }
        }

        private void Button_DefColor_Click(object sender, RoutedEventArgs e)
        {
            // The preset button's Tag is parsed as an index into defColorList.
            int index = Convert.ToInt32((sender as Button).Tag.ToString());
            ColorR = defColorList[index].R;
            ColorG = defColorList[index].G;
            ColorB = defColorList[index].B;

            DriverInstance.getInstance().SaveLED(CmLedObj, ColorR, ColorG, ColorB);
        }

        private void ComboBox_LEDMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is cast directly, so combo items must be in LEDMode order. Setting Mode
            // writes the same index back, which raises no second SelectionChanged.
            var index = ComboBox_LEDMode.SelectedIndex;
            Mode = (LEDMode)index;
            // Saves mode and speed, then, for an enabled LED, the color for the new mode: the
            // current color for Static and Blink, the first entry of the 128-entry array for
            // Breathe and HeartBeat.
            DriverInstance.getInstance().SaveLED(CmLedObj, (int)Mode, Speed);

            if (Mode == LEDMode.Static)
            {
                if (IsLedEnabled) 
                    DriverInstance.getInstance().SaveLED(CmLedObj, ColorR, ColorG, ColorB);
            }
            else if (Mode == LEDMode.Blink)
            {
                if (IsLedEnabled)
                    DriverInstance.getInstance().SaveLED(CmLedObj, ColorR, ColorG, ColorB);
            }
            else if (Mode == LEDMode.Breathe)
            {
                _colorHelper.CalculateRGBtoZero(128, ColorR, ColorG, ColorB, out byte[] rData, out byte[] gData, out byte[] bData);
                if (IsLedEnabled)
                    DriverInstance.getInstance().SaveLED(CmLedObj, rData[0], gData[0], bData[0]);
            }
            else if (Mode == LEDMode.HeartBeat)
            {
                _colorHelper.CalculateRGBtoZero(128, ColorR, ColorG, ColorB, out byte[] rData, out byte[] gData, out byte[] bData);
                if (IsLedEnabled)
                    DriverInstance.getInstance().SaveLED(CmLedObj, rData[0], gData[0], bData[0]);
            }

            UpdateControlStatus();
        }

        private void Slider_Speed_PreviewMouseAction(object sender, MouseEventArgs e)
        {
            // Comparing with Speed first means a drag that stays on the same integer neither
            // queues a send nor writes the driver again.
            if (e.LeftButton == MouseButtonState.Pressed && e.RoutedEvent == Mouse.PreviewMouseMoveEvent
                && Speed != Convert.ToInt16(Slider_Speed.Value))
            {
                Speed = Convert.ToInt16(Slider_Speed.Value);

                DriverInstance.getInstance().SaveLED(CmLedObj, (int)Mode, Speed);
            }
        }
        #endregion
        /// <summary>
        /// Enables only what each mode uses: Blink sends the driver's fixed colors, so the color
        /// pickers are off, while Static and HeartBeat turn the speed slider off. A mode outside
        /// the enum leaves the controls as they were.
        /// </summary>
        private void UpdateControlStatus()
        {
            switch (Mode)
            {
                case LEDMode.Static:
                    {
                        ColorCanvas.IsEnabled = true;
                        ValueCanvas.IsEnabled = true;

                        Grid_ColorSlider.IsEnabled = true;
                        Grid_ColorButton.IsEnabled = true;
                        Grid_Speed.IsEnabled = false;
                    }
                    break;
                case LEDMode.Blink:
                    {
                        ColorCanvas.IsEnabled = false;
                        ValueCanvas.IsEnabled = false;

                        Grid_ColorSlider.IsEnabled = false;
                        Grid_ColorButton.IsEnabled = false;
                        Grid_Speed.IsEnabled = true;
                    }
                    break;
                case LEDMode.Breathe:
                    {
                        ColorCanvas.IsEnabled = true;
                        ValueCanvas.IsEnabled = true;

                        Grid_ColorSlider.IsEnabled = true;
                        Grid_ColorButton.IsEnabled = true;
                        Grid_Speed.IsEnabled = true;
                    }
                    break;
                case LEDMode.HeartBeat:
                    {
                        ColorCanvas.IsEnabled = true;
                        ValueCanvas.IsEnabled = true;

                        Grid_ColorSlider.IsEnabled = true;
                        Grid_ColorButton.IsEnabled = true;
                        Grid_Speed.IsEnabled = false;
                    }
                    break;
            }   
        }
        /// <summary>
        /// Keeps every color view in step with the RGB fields: h, s and l, the lightness strip,
        /// swatch, labels, crosshair and lightness cursor.
        /// </summary>
        private void OnColorChanged()
        {
            //Get the current Hue and Value from the color
            _colorHelper.RGBtoHSL(ColorR, ColorG, ColorB, out h, out s, out l);

            //Inform the Value canvas that the color is changed.
            RepaintValueCanvas();

            //Synchronize selected color image
            SelectedColorRect.Fill = new SolidColorBrush(Color.FromRgb(ColorR, ColorG, ColorB));

            //Synchronize slider value string
            Label_Color_R.Content = ColorR.ToString();
            Label_Color_G.Content = ColorG.ToString();
            Label_Color_B.Content = ColorB.ToString();

            //Calculate the position of the cross hair
            Point crosshairPosition = _colorHelper.RgbToCanvasCoordinates(ColorR, ColorG, ColorB,
                ColorCanvas.Width, ColorCanvas.Height);
            // Subtracts half the image size so the crosshair's center, not its top-left corner,
            // sits on the color.
            double crosshairX = crosshairPosition.X - Img_Crosshair.ActualWidth / 2;
            double crosshairY = crosshairPosition.Y - Img_Crosshair.ActualHeight / 2;

            //Set the position of CrosshairImage
            Canvas.SetLeft(Img_Crosshair, crosshairX);
            Canvas.SetTop(Img_Crosshair, crosshairY);

            //Get the new Value from the color and move cursor to specified position
            _colorHelper.RGBtoHSL(ColorR, ColorG, ColorB, out h, out s, out l);
            // Centers the lightness cursor on the strip coordinate for the current l.
            double TopPosition = _colorHelper.LToCoordinate(l, ValueCanvas.Height)
                - Img_ValueCursor.ActualHeight / 2;
            Canvas.SetTop(Img_ValueCursor, TopPosition);
        }

        private void OnModeChanged()
        {
            ComboBox_LEDMode.SelectedIndex = (int)Mode;
        }

        private void OnSpeedChanged()
        {
            Slider_Speed.Value = Speed;
        }

        /// <summary>
        /// Builds the hue/saturation map at lightness 0.5. The canvas needs explicit Width and
        /// Height, since the bitmap is sized from those and not from the layout size.
        /// </summary>
        private void InitColorCanvas()
        {
            //Initialize the bitmap
            int width = (int)ColorCanvas.Width;
            int height = (int)ColorCanvas.Height;
            _colorBitmap = new(width, height, 96, 96, PixelFormats.Pbgra32, null);

            // Lock the back buffer for pixel manipulation
            _colorBitmap.Lock();
            unsafe
            {
                // Indexing x + y * width relies on each row being exactly width * 4 bytes.
                int* backBuffer = (int*)_colorBitmap.BackBuffer;
                for (int y = 0; y < height; y++)
                {
                    // Saturation falls from 1 on the top row to 1/height on the bottom row, so the
                    // last row is not fully gray.
                    double tempS = 1.0 - ((double)y / height);
                    for (int x = 0; x < width; x++)
                    {
                        //Fill the image with hsl color which contain 6 major color
                        double tempH = (((double)x / width) * 360);
                        // Hue spans 0 to just under 360 across the width; with width 360, x 180
                        // gives hue 180.
                        Color color = _colorHelper.HslToColor(tempH, tempS, 0.5);
                        // Packing A, R, G, B into one int puts the bytes in B, G, R, A order in
                        // memory on little-endian machines, matching Pbgra32.
                        backBuffer[x + y * width] = (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
                    }
                }
            }
            // Register the entire bitmap as dirty to flush it to the screen
            _colorBitmap.AddDirtyRect(new(0, 0, width, height));

            // Unlock the back buffer
            _colorBitmap.Unlock();

            //Sets the source bitmap for the Img_ColorBrush Image
            Img_ColorBrush.Source = _colorBitmap;
        }

        /// <summary>
        /// Rebuilds the strip for the current h and s on every color change, allocating a new
        /// bitmap each time.
        /// </summary>
        private void RepaintValueCanvas()
        {
            //Initialize the bitmap
            int width = (int)ValueCanvas.Width;
            int height = (int)ValueCanvas.Height;
            _valueBitmap = new(width, height, 96, 96, PixelFormats.Pbgra32, null);

            // Lock the back buffer for pixel manipulation
            _valueBitmap.Lock();
            unsafe
            {
                int* backBuffer = (int*)_valueBitmap.BackBuffer;
                for (int y = 0; y < height; y++)
                {
                    //Fill each row with the current hue and saturation at its lightness
                    double L = 1.0 - ((double)y / (height - 1));
                    // Lightness divides by height - 1 so the top row is exactly 1 and the bottom
                    // exactly 0; with height 101, row 50 gets 0.5. One color is computed per row,
                    // then copied across it.
                    Color color = _colorHelper.HslToColor(h, s, L);
                    for (int x = 0; x < width; x++)
                    {
                        backBuffer[x + y * width] = (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
                    }
                }
            }
            // Register the entire bitmap as dirty to flush it to the screen
            _valueBitmap.AddDirtyRect(new(0, 0, width, height));

            // Unlock the back buffer
            _valueBitmap.Unlock();

            //Sets the source bitmap for the Img_ValueBrush Image
            Img_ValueBrush.Source = _valueBitmap;
        }
    }
}
