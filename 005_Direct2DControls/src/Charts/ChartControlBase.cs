using Direct2D.Controls;
using Direct2D.Controls.Charts;
using Helpers.Extensions;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Microsoft.WindowsAPICodePack.DirectX.DirectWrite;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using VisuPress.Logging;

namespace Direct2D.Controls.Charts
{
    /// <summary>
    /// Diese Klasse stellt eine Basisklasse für Charts dar.
    /// </summary>
    public abstract partial class ChartControlBase : Scene, System.ComponentModel.INotifyPropertyChanged, IMouseDragable
    {
        ///<summary>
        ///Ein PropertyChanged Event, welches von der UI verwendet werden kann.
        ///</summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        ///<summary>
        ///Benachrichtigt die UI, dass eine bestimmte Eigenschaft geändert wurde
        ///</summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Raises PropertyChanged with the caller's member name, so a call without an argument
            // inside a property setter reports that property.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        //Variablen
        private Direct2DControl m_CanvasControl = null;
        /// <summary>
        /// Created once in the constructor and released only in Dispose(true); every TextFormat
        /// from CreateD2DTextFormat comes from this factory.
        /// </summary>
        private DWriteFactory m_WriteFactory = null;
        private bool m_DragPossible = false;
        private bool m_IsDragging = false;
        private bool m_IsPreDragging = false;
        private bool m_Rendering = false;
        private float m_Margin = 0;
        private float m_XLegendHeight = 0;
        private System.Collections.Generic.Dictionary<Int32, MarkerPoint> m_dictMarkerLineX = null;
        private System.Collections.Generic.Dictionary<Int32, MarkerPoint> m_dicMarkerAreaLineX = null;

        /// <summary>
        /// Erstellt ein Chart, welches in dem übergebenen Canvaselement gezeichnet wird
        /// </summary>
        /// <param name="chartCanvas">Das Canvaselement, welches das Chart enthält</param>
        public ChartControlBase(Direct2DControl chartCanvas)
        {
            // The factory is created before this scene is assigned to the canvas, so text formats
            // can be built as soon as the canvas starts calling the scene.
            m_WriteFactory = DWriteFactory.CreateFactory();
            m_CanvasControl = chartCanvas;
            // Registers this chart as the canvas scene; the canvas keeps a reference to it, so one
            // canvas serves exactly one chart at a time.
            m_CanvasControl.Scene = this;
        }

        ~ChartControlBase()
        {
        }

        //Eigenschaften
        /// <summary>
        ///  Gibt an, wie viele Datenpunkte aktuell gezeichnet werden
        /// </summary>         
        protected abstract int CurrentChartDataSize { get; }
        ///<summary>
        /// Gibt, wie viele Datenpunkt in diesem Chart möglich sind (entspricht der Gesamtanzahl)
        ///</summary>
        protected abstract int CompleteChartDataSize { get; set; }
        ///<summary>
        /// Gibt an, beginnend mit Null wie viele Datenpunkte bereits vor dem aktuellen liegen
        ///</summary>
        protected abstract int CurrentChartDataStartIndex { get; }
        ///<summary>
        /// Gibt an, beginnend mit Null wie viele Datenpunkte bereits vor dem aktuellen liegen
        ///</summary>
        protected abstract int CurrentChartDataEndIndex { get; }

        ///<summary>
        /// Überschreibe diese Methode, um auf bestimmte Bereiche als Dragbereich zu prüfen
        ///</summary>
        public abstract bool IsMouseOverDragArea(System.Windows.Point posPointer);

        /// <summary>
        /// Das Canvaselement welches das aktuelle Control enthält
        /// </summary>
        protected Direct2DControl CanvasControl
        { get { return m_CanvasControl; } }
        /// <summary>
        /// Alias for the scene's RenderTarget; it is null until the scene resources exist, so draw
        /// helpers must only run during rendering.
        /// </summary>
        protected RenderTarget DrawingSession
        { get { return this.RenderTarget; } }

        ///<summary>
        /// Liefert die verwendete TextFactory
        ///</summary>
        protected DWriteFactory TextFactory
        { get { return m_WriteFactory; } }

        #region "Update Methoden"
        ///<summary>
        /// Aktualisiert die Diagrammanzeige
        ///</summary>
        public virtual void UpdateContent()
        {
            try
            {
                // Only marks the scene dirty; nothing is drawn here. Without a render target or
                // after disposal the request is dropped silently.
                if ((RenderTarget != null) && !IsDisposed)
                    this.IsDirty = true;
            }
            catch (Exception ex)
            {
                Logger.LogException("Fail to render!", ex);
            }
        }

        #endregion

        #region "Scene-Handling for Direct2D"

        /// <summary>
        /// Enthält den Code zum Eintreten des Scene-Modes, falls dieser verlassen wurde, aber noch Ressourcen
        /// vorhanden waren
        /// </summary>
        protected override void OnUnexpectedFreeRessources()
        {
            // Re-enters render mode and sets the dirty flag, so the next frame rebuilds the
            // content.
            StartRender();
        }

        protected override void OnCreateResources()
        {
            try
            {
                // Exceptions from the base resource setup are logged and swallowed, so the control
                // stays alive but may render nothing.
                base.OnCreateResources();
            }
            catch (Exception ex)
            {
                Logger.LogException("OnCreateResources() failed!", ex);
            }
        }

        protected override void OnFreeResources()
        {
            try
            {
                base.OnFreeResources();
            }
            catch (Exception ex)
            {
                Logger.LogException("OnFreeResources() failed!", ex);
            }
        }

        /// <summary>
        /// The write factory is released only on an explicit Dispose, before the base releases its
        /// own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_WriteFactory != null)
                    m_WriteFactory.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
