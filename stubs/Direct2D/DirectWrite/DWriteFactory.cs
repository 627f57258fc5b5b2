// Stand-in for the DirectWrite factory and text format of Microsoft.WindowsAPICodePack.DirectX.DirectWrite.
using System;

namespace Microsoft.WindowsAPICodePack.DirectX.DirectWrite
{
    /// <summary>
    /// Factory for text formats.
    /// </summary>
    public class DWriteFactory : IDisposable
    {
        private DWriteFactory() { }

        public static DWriteFactory CreateFactory()
        {
            return new DWriteFactory();
        }

        public TextFormat CreateTextFormat(string fontFamilyName, float fontSize)
        {
            return new TextFormat();
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Font family and size used to draw text.
    /// </summary>
    public class TextFormat : IDisposable
    {
        internal TextFormat() { }

        public void Dispose() { }
    }
}
