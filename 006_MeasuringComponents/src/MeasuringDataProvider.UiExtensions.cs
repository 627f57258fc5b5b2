/*
 * Defines small data types for measurement display: a paired X/Y coordinate store that yields
 * Direct2D points, a heat-map sample that scales a value into a color intensity, a
 * color-replacement record tied to a screen position, and a bitmap holder that raises change
 * notification for WPF binding. None of these types calls another.
 */
using Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Talmevio.AppConstructionKit;
using VisuPressBaseComponents;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using System.Windows.Controls;

namespace MeasuringComponents
{
    public class CoordinateArray
    {
        public bool Initialized { get; protected set; }
        int[] XCoords = new int[0];
        int[] YCoords = new int[0];

        /// <summary>
        /// Both lists are copied only when their counts match. Otherwise both arrays stay empty and
        /// Initialized is false, so Count is 0 and every lookup returns its fallback.
        /// </summary>
        public CoordinateArray(List<int> xCoords, List<int> yCoords)
        {
            if (xCoords.Count == yCoords.Count)
            {
                XCoords = xCoords.ToArray();
                YCoords = yCoords.ToArray();
                Initialized = true;
            }
            else
            {
                XCoords = new int[0];
                YCoords = new int[0];
                Initialized = false;
            }
        }

        public int Count
        {
            get => XCoords.Length;
        }

        /// <summary>
        /// Returns null instead of a point when idx is at or past Count.
        /// </summary>
        public Point2F? GetPoint(int idx)
        {
            if(idx < Count)
            {
                return new Point2F(XCoords[idx], YCoords[idx]);
            }
            return null;
        }

        /// <summary>
        /// Returns -1 when idx is at or past Count, so callers cannot tell this apart from a stored
        /// -1.
        /// </summary>
        public int X(int idx)
        {
            if(idx < Count)
            {
                return XCoords[idx];
            }
            return -1;
        }

        public int Y(int idx)
        {
            if (idx < Count)
            {
                return YCoords[idx];
            }
            return -1;
        }
    }

    public struct HeatPoint
    {
        public int X;
        public int Y;
        public int Intensity;

        public HeatPoint(int iX, int iY, float currValue, float maxValue)
        {
            X = iX;
            Y = iY;
            // Scales currValue relative to maxValue into the 0..MaxColor range. For example, a
            // currValue that is half of maxValue gives half of MaxColor, truncated toward zero by
            // the int cast.
            Intensity = (int)((currValue * ColorUtil.MaxColor) / maxValue);
        }
    }

    public class ColorFilter
    {
        public System.Windows.Point Pos;
        public Color NewColor;
        public Color OldColor;

        public ColorFilter(System.Windows.Point pos, Color newColor, Color oldColor)
        {
            Pos = pos;
            NewColor = newColor;
            OldColor = oldColor;
        }
    }

    public class ObservableBitmapSource : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with an error image loaded from resources, so bindings show a placeholder until
        /// Value is assigned.
        /// </summary>
        private BitmapSource _Value = (BitmapSource)ImageUtil.GetImageSourceFromResource("errorImage.png", null);
        public BitmapSource Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Notification fires on every assignment, even when the same bitmap is set again.
                _Value = value;
                this.OnPropertyChanged("Value");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list, even if the last subscriber detaches in between.
            var changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
}
