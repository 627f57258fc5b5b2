/*
 * Mouse handlers keep the drag state in step with the pointer. Press, release and enter ask the
 * derived class's IsMouseOverDragArea about the position relative to CanvasControl and set
 * IsDragPossible and IsDragging from the answer; exit clears both flags. The setters of these
 * flags pick the drag-area colour. OnPointerMove only restyles and leaves both flags alone. A
 * separate move handler looks up a marker line near the pointer in MarkerLineXDictionary, which
 * RenderMarker fills with the truncated x positions of drawn markers, and shows that marker's
 * tooltip text with a hand cursor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Direct2D.Controls.Charts
{
    public abstract partial class ChartControlBase
    {
        /// <summary>
        /// Dragging only starts when the press lands on the drag area; a press elsewhere sets
        /// IsDragPossible to false and leaves IsDragging as it was.
        /// </summary>
        public virtual void OnPointerPressed(object sender, MouseButtonEventArgs e)
        {
            IsDragPossible = IsMouseOverDragArea(e.GetPosition(CanvasControl));
            if (IsDragPossible)
                IsDragging = true;
        }
        public virtual void OnPointerReleased(object sender, MouseButtonEventArgs e)
        {
            // IsDragging is cleared before IsDragPossible is set, so IsDragPossible's setter picks
            // the final style: the drag-possible colour if the release is over the drag area,
            // otherwise the not-possible colour.
            IsDragging = false;
            System.Windows.Point posPointer = e.GetPosition(CanvasControl);
            bool IsMouseOverDragElement = IsMouseOverDragArea(posPointer);

            if (IsMouseOverDragElement)
                IsDragPossible = true;
            else
                IsDragPossible = false;
        }
        public virtual void OnPointerEntered(object sender, MouseEventArgs e)
        {
            System.Windows.Point posPointer = e.GetPosition(CanvasControl);
            bool IsMouseOverDragElement = IsMouseOverDragArea(posPointer);
            if (IsMouseOverDragElement)
            {
                IsDragPossible = true;
            }
            else
                IsDragPossible = false;
        }
        public virtual void OnPointerExited(object sender, MouseEventArgs e)
        {
            // IsDragging is set last, so its setter sees IsDragPossible already false and ends on
            // the not-possible colour.
            IsDragPossible = false;
            IsDragging = false;
        }
        public virtual void OnPointerMove(object sender, MouseEventArgs e)
        {
            Point pointerPosition = e.GetPosition(CanvasControl);
            // Only the colour changes here. The flags set on press and release stay as they are,
            // so a drag that leaves the area keeps IsDragging true until release or exit.
            if (IsMouseOverDragArea(pointerPosition))
            {
                if (IsDragging)
                {
                    ChangeStyleForDragging();
                }
                else
                    ChangeStyleForDragPossible();
            }
            else
                ChangeStyleForDragNotPossible();
        }

        #region "MouseMove with Tooltips"
        protected void OnPointerMoveForTooltip(object sender, MouseEventArgs e)
        {
            Point pointerPosition = e.GetPosition(CanvasControl);
            MarkerPoint tooltipPointOwner = TryGetMarkerPoint(pointerPosition);
            // Any marker near the pointer gets a hand cursor, but a tooltip opens only when the
            // marker has non-empty ToolTip text. One ToolTip object is reused, and only its
            // Content is swapped as the pointer moves between markers.
            if (tooltipPointOwner != null)
            {
                CanvasControl.Cursor = System.Windows.Input.Cursors.Hand;

                if (tooltipPointOwner.ToolTip != null && tooltipPointOwner.ToolTip != "")
                {
                    if (CanvasControl.ToolTip == null)
                        CanvasControl.ToolTip = new ToolTip() { Content = tooltipPointOwner.ToolTip };
                    else
                        (CanvasControl.ToolTip as ToolTip).Content = tooltipPointOwner.ToolTip;
                    (CanvasControl.ToolTip as ToolTip).IsOpen = true;
                }
            }
            else
            {
                // Away from every marker the tooltip is closed and removed, so the next hit
                // creates a fresh one.
                if (CanvasControl.ToolTip != null)
                {
                    (CanvasControl.ToolTip as ToolTip).IsOpen = false;
                    CanvasControl.ToolTip = null;
                }
                CanvasControl.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }
        public MarkerPoint TryGetMarkerPoint(Point posPointer)
        {
            // The dictionary is null before the first SetMarkerPoints and after ClearMarker, and
            // in that case no marker can be hit.
            if (MarkerLineXDictionary == null)
                return null;

            //Abstand 3 Pixel prüfen
            for (int i = 0; i < 3; i++)
            {
                // Keys are x positions truncated to int. The search checks the pointer x and the
                // two pixels to its right first, then the two to its left. With lines at 100 and
                // 103 and the pointer at 101.5, the checks for 101 and 102 miss, and 103 is found
                // before 100 is ever tried.
                int indexRight = (int)(posPointer.X + i);
                if (MarkerLineXDictionary.ContainsKey(indexRight))
                {
                    return MarkerLineXDictionary[indexRight];
                }
            }
            for (int i = 0; i < 3; i++)
            {
                int indexLeft = (int)(posPointer.X - i);
                if (MarkerLineXDictionary.ContainsKey(indexLeft))
                {
                    return MarkerLineXDictionary[indexLeft];
                }
            }
            return null;
        }
        #endregion
    }
}
