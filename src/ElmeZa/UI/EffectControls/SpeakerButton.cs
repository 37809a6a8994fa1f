/*
 * A round-panel speaker icon for one channel, chosen by the numeric Tag that indexes the parallel
 * property-name, default-angle and rotation tables. Its place on a circle around (140,140) holds
 * two device settings: the polar angle becomes the speaker angle, and the distance from the
 * centre, clamped to 80..140, becomes a gain of -13..4 that a table maps to a device distance
 * value. Setting Position moves the icon and writes both settings at once, while setting Angle or
 * Gain queues a reposition that writes just that one. OnLoad reads both settings back from XearSDK
 * for the endpoint in audEndptUID, and OnDefault restores the table defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows;
using Zalrerel;

namespace ElmeZa.UI.EffectControls
{
    public class SpeakerButton : Button
    {
        private Guid _audEndptUID;
        private Slider _slider_gain;
        private Label _label_gain;
        /// <summary>
        /// Per-channel XearSDK property names; index i here, in the distance names and in the two
        /// tables below is the same channel, picked by the Tag.
        /// </summary>
        private string[] propertyName_SpkAngle = { "SS_LF_ANGLE", "SS_RF_ANGLE", "SS_LS_ANGLE", "SS_RS_ANGLE", "SS_LB_ANGLE", "SS_RB_ANGLE", "SS_C_ANGLE", "SS_LFE_ANGLE" };
        private string[] propertyName_SpkDist = { "SS_LF_DIST", "SS_RF_DIST", "SS_LS_DIST", "SS_RS_DIST", "SS_LB_DIST", "SS_RB_DIST", "SS_C_DIST", "SS_LFE_DIST" };
        /// <summary>
        /// Default angles in the device's front-zero convention; OnLoad and OnDefault subtract 90
        /// to get a screen angle where -90 points up.
        /// </summary>
        private int[] DefaultSpkAngle = { -45, 45, -90, 90, -135, 135, 0, 15 };

        /// <summary>
        /// Added to the screen angle to turn the icon; each entry is the negative of its channel's
        /// default screen angle mod 360, e.g. index 4 gives (-135-90) + (-135) = -360, so every
        /// icon sits unrotated at its default spot.
        /// </summary>
        private double[] RotateOffset = { 135, 45, 180, 0, -135, -45, 90, 75 };

        public Guid audEndptUID
        {
            get { return _audEndptUID; }
            set { _audEndptUID = value; }
        }
        public Slider Slider_gain
        {
            get { return _slider_gain; }
            set { _slider_gain = value; }
        }
        public Label Label_gain
        {
            get { return _label_gain; }
            set { _label_gain = value; }
        }

        private Point _position;

        public Point Position
        {
            get { return _position; }
            set { _position = value; OnPositionChanged(); }
        }
  
        /// <summary>
        /// OnPositionChanged writes these two fields directly, which skips the setters and queues
        /// no further handlers.
        /// </summary>
        private int _gain = -4;
        private int _angle;

        private const double CircleCenterX = 140; // 假设圆心在 MainCanvas 的中心
        private const double CircleCenterY = 140; // 假设圆心在 MainCanvas 的中心
        /// <summary>
        /// Distances from the centre are clamped to 80..140, a span of 60 that the -60 in both
        /// converters matches.
        /// </summary>
        private const double OuterCircleRadius = 140; // 外圆半径
        private const double InnerCircleRadius = 80;  // 内圆半径


    
        private double _outerCircleRadius;
        private double _innerCircleRadius;


        /// <summary>
        /// Same range as the keys of dicGainDistance; both converters clamp to it.
        /// </summary>
        private const int maxGain = 4;
        private const int minGain = -13;
        public int Gain
        {
            get { return _gain; }
            set
            {
                _gain = value;
                // The reposition is queued on the dispatcher and runs after the setter returns;
                // when OnLoad sets Angle and then Gain, the queued angle handler already sees the
                // new _gain.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    OnGainChanged();
                }));

            }
        }
        /// <summary>
        /// Maps each gain to the distance value the device stores; higher gain gives a smaller
        /// number, from 50 at -13 down to 19 at 4. OnLoad looks it up in reverse.
        /// </summary>
        private Dictionary<int, int> dicGainDistance = new Dictionary<int, int>()
        {
            {-13,50},
            {-12,47},
            {-11,44},
            {-10,42},
            {-9,40},
            {-8,37},
            {-7,35},
            {-6,33},
            {-5,31},
            {-4,30},
            {-3,28},
            {-2,26},
            {-1,25},
            {0,24},
            {1,22},
            {2,21},
            {3,20},
            {4,19}
        };
        public int Angle
        {
            get { return _angle; }
            set
            {
                _angle = value;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    OnAngleChanged();
                }));
            }
        }

        public void OnLoad()
        {
            // Tag must be a number 0..7; it indexes every per-channel array.
            int _Index = Convert.ToInt32(this.Tag.ToString());
            int angle;
            Zalrerel.XearSDK.CmErr rCmErr;
            if (!Zalrerel.XearSDK.GetProperty(_audEndptUID, propertyName_SpkAngle[_Index], out angle, out rCmErr))
            {
                // The defaults are front-zero angles (the device's minus 180), so the screen angle
                // is the default minus 90: -45 puts the icon at -135, stored as 135.
                Angle = DefaultSpkAngle[_Index] - 90;
            }else
            {
                // A stored angle is the front-zero angle plus 180, so subtract 180 and then 90:
                // device 135 gives screen -135.
                Angle = angle - 180 - 90;
            }

            int dist;
            if (!Zalrerel.XearSDK.GetProperty(_audEndptUID, propertyName_SpkDist[_Index], out dist, out rCmErr))
            {
                // With no stored distance the gain falls back to -4, the field's initial value.
                Gain = -4;
            }else
            {
                // Reverse lookup by value; a distance with no entry yields the default pair, so
                // Gain becomes 0.
                var Pare = dicGainDistance.FirstOrDefault(kvp =>kvp.Value == dist);
                Gain = Pare.Key;
            }
        }
        /// <summary>
        /// The two setters queue the handlers that reposition the icon and write both defaults to
        /// the device.
        /// </summary>
        public void OnDefault()
        {
            int _Index = Convert.ToInt32(this.Tag.ToString());
            Angle = DefaultSpkAngle[_Index] - 90;
            Gain = -4;
        }
        private void SetSpkAngle(int angle)
        {
            int _Index = Convert.ToInt32(this.Tag.ToString());
            // Inverse of OnLoad's shift: screen -135 gives 135, and screen 180 gives 450, wrapped
            // to 90.
            int _angle = angle + 90 + 180;
            if(_angle > 360)
            {
                _angle -= 360;
            }else if(_angle < (0-360))
            {
                _angle += 360;
            }
            Zalrerel.XearSDK.CmErr rCmErr;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_SpkAngle[_Index], _angle, out rCmErr);
        }
        private void SetSpkGain(int gain)
        {
            int _Index = Convert.ToInt32(this.Tag.ToString());
            int dist;
            if(!dicGainDistance.TryGetValue(gain, out dist))
            {
                dist =-4;
            }
            Zalrerel.XearSDK.CmErr rCmErr;
            Zalrerel.XearSDK.SetProperty(_audEndptUID, propertyName_SpkDist[_Index], dist, out rCmErr);

        }
        /// <summary>
        /// Called on each Position set: centres the icon on the point, derives angle and gain from
        /// its offset to the circle centre, turns the icon and writes both to the device.
        /// </summary>
        public void OnPositionChanged()
        {
            int _Index = Convert.ToInt32(this.Tag.ToString());
            double left = _position.X - this.ActualWidth / 2;
            double top = _position.Y - this.ActualHeight / 2;
            Canvas.SetLeft(this, left);
            Canvas.SetTop(this, top);
            // Since left and top came from _position, x and y equal the position's offset from the
            // centre.
            double x = left + this.ActualWidth / 2 - CircleCenterX;
            double y = top + this.ActualHeight / 2 - CircleCenterY;


            // Atan2 gives -180..180 degrees with y growing downward, so offset (0,-60) gives -90,
            // straight up.
            double radians = Math.Atan2(y, x);
            _angle = (int)Math.Round(radians * 180 / Math.PI);
            double rotate = _angle + RotateOffset[_Index];
            // The template needs a RotateTransform named RotateAngle; without it the icon moves
            // but does not turn.
            RotateTransform rt = this.Template.FindName("RotateAngle", this) as RotateTransform;
            if (rt != null)
            {
                rt.Angle = rotate;
            }


            double distance = Math.Sqrt(x * x + y * y);
            _gain = ConvertDistanceToGain(distance);
            // Slider_gain and Label_gain must be assigned before this queued update runs.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Slider_gain.Value = _gain;
                Label_gain.Content = _gain.ToString();
            }));
            Console.WriteLine($"OnPositionChanged() Spk: {this.Name}, Angle: {_angle}, Gain: {_gain}");
            SetSpkAngle(_angle);
            SetSpkGain(_gain);
        }

        
        /// <summary>
        /// Moves the icon to the distance for the current gain along the current angle and writes
        /// only the gain; rotation stays, as the angle is unchanged.
        /// </summary>
        public void OnGainChanged()
        {
            Console.WriteLine($"OnGainChanged() Spk: {this.Name}, Gain: {_gain}");
            int _Index = Convert.ToInt32(this.Tag.ToString());
            double distance = ConvertGainToDistance(_gain);
            Point pos = GetPosByDistanceDegree(distance, _angle);

            double newLeft = pos.X - this.ActualWidth / 2;
            double newTop = pos.Y - this.ActualHeight / 2;
            Canvas.SetLeft(this, newLeft);
            Canvas.SetTop(this, newTop);

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Slider_gain.Value = _gain;
                Label_gain.Content = _gain.ToString();
            }));

            SetSpkGain(_gain);
        }

        /// <summary>
        /// Same placement as OnGainChanged, but it also turns the icon and writes the angle; slider
        /// and label are left alone.
        /// </summary>
        public void OnAngleChanged()
        {
            Console.WriteLine($"OnAngleChanged() Spk: {this.Name}, Angle: {_angle}");

            //get distance
            int _Index = Convert.ToInt32(this.Tag.ToString());
            double distance = ConvertGainToDistance(_gain);
            Point pos = GetPosByDistanceDegree(distance, _angle);

            double newLeft = pos.X - this.ActualWidth / 2;
            double newTop = pos.Y - this.ActualHeight / 2;
            Canvas.SetLeft(this, newLeft);
            Canvas.SetTop(this, newTop);

            //set rotate
            double rotate = _angle + RotateOffset[_Index];
            RotateTransform rt = this.Template.FindName("RotateAngle", this) as RotateTransform;
            if (rt != null)
            {
                rt.Angle = rotate;
            }
            SetSpkAngle(_angle);
        }

        /// <summary>
        /// Polar to canvas point around the centre, degrees with y down: distance 60 at -90 gives
        /// (140,80).
        /// </summary>
        private Point GetPosByDistanceDegree(double distance, double angle)
        {
            double rad = angle * Math.PI / 180;
            double x_offset = distance * Math.Cos(rad);
            double y_offset = distance * Math.Sin(rad);
            return new Point(x_offset + CircleCenterX, y_offset + CircleCenterY);
        }

        /// <summary>
        /// Linear map with the outer radius quietest and the inner loudest: 140 gives -13, 80 gives
        /// 4. For 110 the scale is 0.5, -13 + 8.5 = -4.5, and Math.Round's round-half-to-even gives
        /// -4.
        /// </summary>
        private int ConvertDistanceToGain(double distance)
        {
            if (distance < InnerCircleRadius) distance = InnerCircleRadius;
            if (distance > OuterCircleRadius) distance = OuterCircleRadius;

            double gainScale = (distance - OuterCircleRadius) / (0-60);
            int gain = (int)Math.Round(minGain + gainScale * (maxGain - minGain));
            return gain;
        }

        /// <summary>
        /// Inverse of ConvertDistanceToGain: gain -4 gives scale 9/17, 140 - 31.8 = 108.2, rounded
        /// to 108, and 108 maps back to -4.
        /// </summary>
        private double ConvertGainToDistance(int gain)
        {
            if (gain < minGain) gain = minGain;
            if (gain > maxGain) gain = maxGain;

            double distanceScale = (gain - minGain) / (double)(maxGain - minGain);
            double distance = Math.Round(OuterCircleRadius + distanceScale * (0 - 60));
            return (int)distance;
        }
     


       
    }
}
