using Direct2D.Controls;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Microsoft.WindowsAPICodePack.DirectX.DirectWrite;

namespace Direct2D.Controls.Charts
{
    public partial class ChartControlBase
    {
 
        /// <summary>
        /// Erstellt eine Direct2D-Farbe aus einer .NET-Farbe
        /// </summary>
        protected SolidColorBrush CreateD2DSolidColorBrush(System.Windows.Media.Color color)
        {
            // FromColor drops alpha, so the brush is opaque unless the caller sets Opacity.
            return RenderTarget.CreateSolidColorBrush(FromColor(color));
        }

        /// <summary>
        /// Gibt eine Direct2D-Farbe wieder frei. Nach diesem Aufruf ist die übergebene Farbe undefiniert
        /// und muss neu erstellt (einmalig) oder gebuffert (mehrmalig verwendet) werden
        /// </summary>
        protected void DisposeD2DSolidColorBrush(ref SolidColorBrush d2dBrush)
        {
            if (d2dBrush != null)
            {
                d2dBrush.Dispose();
                // Clearing through ref guarantees the caller cannot reuse the disposed brush.
                d2dBrush = null;
            }
        }

        /// <summary>
        /// Erstellt eine Direct2D-Schrift aus gegebenen Schriftinformationen
        /// </summary>
        protected TextFormat CreateD2DTextFormat(string fontFamilyName, float fontSize)
        {
            return m_WriteFactory.CreateTextFormat(fontFamilyName, fontSize);
        }

        /// <summary>
        /// Gibt eine Direct2D-Schrift wieder frei. Nach diesem Aufruf ist die übergebene Schrift undefiniert
        /// und muss neu erstellt (einmalig) oder gebuffert (mehrmalig verwendet) werden
        /// </summary>
        protected void DisposeD2DTextFormat(ref TextFormat textFormat)
        {
            if (textFormat != null)
            {
                textFormat.Dispose();
                textFormat = null;
            }
        }

        /// <summary>
        /// Konvertiert eine .NET-Farbe in eine Direct2D-Farbe
        /// </summary>
        protected static ColorF FromColor(System.Windows.Media.Color col)
        {
            // Alpha is not carried over; the colour is always created opaque.
            return new ColorF(((float)col.R / 255f), ((float)col.G / 255f), ((float)col.B / 255f));
        }

        /// <summary>
        /// Konvertiert eine Direct2D-Farbe in eine .NET-Farbe
        /// </summary>
        protected static System.Windows.Media.Color ToColor(ColorF d2dCol)
        {
            // The cast truncates, so a round trip can lose one step; for example, 0.999 × 255 =
            // 254.7 becomes 254.
            return System.Windows.Media.Color.FromRgb((byte)(d2dCol.Red * 255), (byte)(d2dCol.Green * 255), (byte)(d2dCol.Blue * 255));
        }
    }
}
