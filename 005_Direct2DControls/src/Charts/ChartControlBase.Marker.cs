using System;
using System.Collections.Generic;
using Helpers.Extensions;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;

namespace Direct2D.Controls.Charts
{
    public partial class ChartControlBase
    {
        protected bool m_bShowMarker = true;
        private List<MarkerPoint> m_lstMarkerData = new List<MarkerPoint>();
        private bool m_bShowMarkerArea = true;
        private List<MarkerArea> m_lstMarkerAreaData = new List<MarkerArea>();

        /// <summary>
        /// Gibt oder setzt an, ob die Linien von Marker gezeigt werden sollen
        /// </summary>
        public virtual bool ShowMarker
        {
            get { return m_bShowMarker; }
            set
            {
                m_bShowMarker = value;
                this.IsDirty = true;
            }
        }
        protected List<MarkerPoint> MarkerDataList
        {
            get { return m_lstMarkerData; }
            set { m_lstMarkerData = value; }
        }
        protected Dictionary<Int32, MarkerPoint> MarkerLineXDictionary
        {
            get { return m_dictMarkerLineX; }
            set { m_dictMarkerLineX = value; }
        }

        protected int TransformDataIndexToChartIndex(int dataIndex)
        {
            // Scales over the full data size; a size of 1 divides by zero, which gives an
            // overflowed or undefined int after the cast.
            return (int)((dataIndex * RenderAreaWidth) / (CompleteChartDataSize - 1));
        }

        /// <summary>
        /// Setzt die Punkte an denen ein Marker angezeigt werden soll
        /// </summary>
        /// <param name="lstMarkerData">Liste der Marker</param>
        /// <returns>True, wenn die Marker gesetzt werden konnten</returns>
        public virtual bool SetMarkerPoints(List<MarkerPoint> lstMarkerData)
        {
            if (lstMarkerData == null)
                return false;

            // The caller's list is stored by reference, so later changes by the caller affect what
            // is drawn. ClearMarker also empties this same list.
            MarkerDataList = lstMarkerData;
            // The pixel map starts empty and is refilled as markers are drawn.
            MarkerLineXDictionary = new System.Collections.Generic.Dictionary<int, MarkerPoint>();
            IsDirty = true;
            // Resets the back buffer so that old marker lines do not remain on screen.
            CanvasControl.ResetBackBuffer();
            return true;
        }
        /// <summary>
        /// Löscht alle Marker in diesem Chart, so dass keine Markerlinien angezeigt werden
        /// </summary>
        /// <returns>True, wenn alle Marker gelöscht wurden</returns>
        public virtual bool ClearMarker()
        {
            //Array leeren
            if (MarkerDataList != null)
                MarkerDataList.Clear();

            //Dictionary löschen
            MarkerLineXDictionary = null;
            IsDirty = true;
            return true;
        }
        protected virtual void RenderMarker(MarkerPoint marker)
        {
            if (marker == null)
                return;
            if (!marker.DoRender)
                return;

            //UI-Daten
            float chartWidth = (float)CanvasControl.ActualWidth;
            float chartHeight = (float)CanvasControl.ActualHeight;
            float renderingAreaStartX = 0f; //"Ränder und Benennungen"
            float renderingAreaStartY = 0f + Margin + BorderWith; //"Ränder und Benennungen"
            float renderingAreaBottomY = renderingAreaStartY + (float)RenderAreaHeight;
            float renderingAreaLeftX = renderingAreaStartX + Margin + YLegendWidth + BorderWith;
            float renderingAreaWidth = RenderAreaWidth;

            //Berechnung
            int dataIndex = marker.Index - CurrentChartDataStartIndex;
            // The position is relative to the visible window: the marker index minus the window
            // start, scaled over the current size.
            float x = renderingAreaLeftX + ((dataIndex * renderingAreaWidth) / (CurrentChartDataSize - 1));

            //Marker merken
            if (MarkerLineXDictionary != null)
                MarkerLineXDictionary[(int)(x)] = MarkerDataList.Find(it => it.Index == marker.Index);

            //Falls der erste bzw. letzte 
            if (marker.Index == 0)
            {
                //Halb der Breite nach rechts erhöhen
                x = x + (marker.Thickness / 2);
            }

            if (marker.Index == (CurrentChartDataSize - 1))
            {
                //Halb der Breite nach links erhöhen
                x = x - (marker.Thickness / 2);
            }

            //Markerlinie
            SolidColorBrush brush = CreateD2DSolidColorBrush(marker.Color);
            DrawingSession.DrawLine(new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(x, renderingAreaStartY), new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2F(x, renderingAreaBottomY - 1), brush, marker.Thickness);
            DisposeD2DSolidColorBrush(ref brush);

            //Anzeigebereich des Markers
            System.Windows.Size stringSize = StringExt.MeasureString(marker.Label, marker.FontSize, marker.FontFamily);
            // The label box is centred on the line, 1 px wider than the text on each side, and
            // sits 2 px below the top of the plot area.
            var stringRect = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.RectF(
                x - (float)((stringSize.Width / 2) + 1),
                renderingAreaStartY - 1 + 2,
                x + (float)((stringSize.Width / 2) + 1),
                renderingAreaStartY - 1 + (float)stringSize.Height + 2
            );
            //Rechteck um den Text
            var roundRect = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.RoundedRect(
                new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.RectF(
                    stringRect.Left - 3,
                    renderingAreaStartY - 1,
                    stringRect.Right + 3,
                    renderingAreaStartY - 1 + (float)(stringSize.Height) + 4
                ), 3f, 3f
            );
            SolidColorBrush brushOfRectangle = CreateD2DSolidColorBrush(marker.Color);
            DrawingSession.FillRoundedRectangle(roundRect, brushOfRectangle);
            DisposeD2DSolidColorBrush(ref brushOfRectangle);

            //Markertext
            SolidColorBrush txtBrush = CreateD2DSolidColorBrush(System.Windows.Media.Colors.White);
            var options = DrawTextOptions.Clip;
            // A new TextFormat is created on every draw and is never disposed here.
            this.DrawingSession.DrawText(marker.Label, CreateD2DTextFormat(marker.FontFamily, marker.FontSize),
                               stringRect,
                               txtBrush,
                               options);
            DisposeD2DSolidColorBrush(ref txtBrush);
        }


        /// <summary>
        /// Gibt oder setzt an, ob die Linien von Bereichsmarker gezeigt werden sollen
        /// </summary>
        public bool ShowMarkerArea
        {
            get { return m_bShowMarkerArea; }
            set
            {
                m_bShowMarkerArea = value;
                this.IsDirty = true;
            }
        }
        protected List<MarkerArea> MarkerAreaDataList
        {
            get { return m_lstMarkerAreaData; }
            set { m_lstMarkerAreaData = value; }
        }
        protected Dictionary<Int32, MarkerPoint> MarkerAreaLineXDictionary
        {
            get { return m_dicMarkerAreaLineX; }
            set { m_dicMarkerAreaLineX = value; }
        }

        /// <summary>
        /// Setzt die Punkte an denen ein Marker angezeigt werden soll
        /// </summary>
        /// <param name="lstMarkerAreaData">Liste der Marker</param>
        /// <returns>True, wenn die Marker gesetzt werden konnten</returns>
        public virtual bool SetMarkerAreas(List<MarkerArea> lstMarkerAreaData)
        {
            if (lstMarkerAreaData == null)
                return false;

            MarkerAreaDataList = lstMarkerAreaData;
            //Dictionary muss auch durch Rückgabe direkt abgefragt werden und benötigt dadurch Aktualisierung
            MarkerAreaLineXDictionary = new System.Collections.Generic.Dictionary<int, MarkerPoint>();
            this.IsDirty = true;
            return true;
        }

        /// <summary>
        /// Löscht alle Marker in diesem Chart, so dass keine Markerlinien angezeigt werden
        /// </summary>
        /// <returns>True, wenn alle Marker gelöscht wurden</returns>
        public virtual bool ClearMarkerArea()
        {
            //Array leeren
            if (MarkerAreaDataList != null)
                MarkerAreaDataList.Clear();

            //Dictionary löschen
            MarkerAreaLineXDictionary = null;
            IsDirty = true;
            return true;
        }
        /// <summary>
        /// Zeigts diesen Flächenmarker
        /// </summary>
        /// <param name="markerArea">Der Marker</param>
        protected virtual void RenderMarkerArea(MarkerArea markerArea)
        {
            if (markerArea == null)
                return;
            if (!markerArea.DoRender)
                return;

            //UI-Daten
            float chartWidth = (float)CanvasControl.ActualWidth;
            float chartHeight = (float)CanvasControl.ActualHeight;
            float renderingAreaStartX = 0f; //"Ränder und Benennungen"
            float renderingAreaStartY = 0f + Margin + BorderWith; //"Ränder und Benennungen"
            float renderingAreaBottomY = renderingAreaStartY + (float)RenderAreaHeight;
            float renderingAreaLeftX = renderingAreaStartX + Margin + YLegendWidth + BorderWith;
            float renderingAreaWidth = RenderAreaWidth;

            //Berechnung des Rechtecks
            int dataIndexStart = 0;
            //Falls der Startwert im aktuellen Bereich liegt
            if ((markerArea.StartIndex >= CurrentChartDataStartIndex) && (markerArea.StartIndex <= CurrentChartDataEndIndex))
            {
                dataIndexStart += markerArea.StartIndex - CurrentChartDataStartIndex;
            }
            //Falls der Startwert außerhalb des aktuellen Bereiches liegt
            else if (markerArea.StartIndex > CurrentChartDataEndIndex)
            {
                //Marker soll nicht gezeichnet werden
                return;
            }

            // Defaults to the window's end index, as an offset from the window start.
            int dataIndexEnd = CurrentChartDataEndIndex - CurrentChartDataStartIndex;
            //Falls der Endwert im aktuellen Bereich liegt
            if ((markerArea.EndIndex >= CurrentChartDataStartIndex) && (markerArea.EndIndex < CurrentChartDataEndIndex))
            {
                dataIndexEnd = markerArea.EndIndex - CurrentChartDataStartIndex;
            }
            //Falls der Endwert außerhalb des aktuellen Bereiches liegt
            else if (markerArea.EndIndex < CurrentChartDataStartIndex)
            {
                //Marker soll nicht gezeichnet werden
                return;
            }


            // Example: with 11 points and a width of 200, indexes 2 to 5 give xStart = left + 40
            // and xEnd = left + 100.
            float xStart = renderingAreaLeftX + ((dataIndexStart * renderingAreaWidth) / (CurrentChartDataSize - 1));
            float xEnd = renderingAreaLeftX + ((dataIndexEnd * renderingAreaWidth) / (CurrentChartDataSize - 1));

            //Flächenmarker anzeigen
            Microsoft.WindowsAPICodePack.DirectX.Direct2D1.RectF markerAreaRect = new Microsoft.WindowsAPICodePack.DirectX.Direct2D1.RectF(xStart, renderingAreaStartY, xEnd, renderingAreaBottomY - 1);
            SolidColorBrush brushMarkerArea = CreateD2DSolidColorBrush(markerArea.Color);
            this.DrawingSession.FillRectangle(markerAreaRect, brushMarkerArea);
            DisposeD2DSolidColorBrush(ref brushMarkerArea);
        }
    }
}
