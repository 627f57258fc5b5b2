using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MeasuringComponents;
using VisuPress.CoreTypes;
using VisuPress.Logging;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Comparison mode on the seat-mat page: two records of the start view's list are compared (the
    /// page's data the other instance asks for is answered through VisuPressAppPage), and the
    /// page follows the other instance's tara switch.
    /// </summary>
    public partial class Measurement : SeatMatPageBase
    {
        /// <summary>
        /// Compares the two records selected in the record list: the newer one is shown here, the
        /// older one by the reference instance that StartComparision starts.
        /// </summary>
        private async void CompareRecordButton_ClickAsync(object sender, RoutedEventArgs e)
        {
            lock (AsyncStartViewBtnLock)
            {
                if (!SeatMat_IsAsyncStartViewBtnClickFinished)
                    return;
                SeatMat_IsAsyncStartViewBtnClickFinished = false;
            }
            try
            {
                List<RecordInfo> selected = DBRecordListView.SelectedItems.Cast<RecordInfo>().ToList();
                if (selected.Count == 2)
                {
                    VisuPressApp.IsComparisionModeStarting = true;
                    RecordInfoCore[] records = await Task.WhenAll(selected.Select(RecordInfo.ToCore));
                    // StartComparision takes the newer record first; of equal ones the first.
                    int newer = (records[0].OriginalTimeStamp.Value < records[1].OriginalTimeStamp.Value) ? 1 : 0;
                    VisuPressApp.StartComparision(CurrentMasterData.Id, records[newer], records[1 - newer]);
                    await OpenRecordAsync(selected[newer]);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("CompareRecordButton_ClickAsync() failed!", ex);
            }
            finally
            {
                SeatMat_IsAsyncStartViewBtnClickFinished = true;
            }
        }

        /// <summary>
        /// The other instance switched its tara: SwitchTaraButton_Click called without sender takes
        /// the new state from e.Handled and sends this record's overall values back.
        /// </summary>
        protected override Task<bool> PressVisCmdMenuButtonForComparision(string btnName, bool newState)
        {
            if (btnName != SwitchTaraButton.Name)
                return Task.FromResult(false);
            SwitchTaraButton_Click(null, new RoutedEventArgs(Button.ClickEvent) { Handled = newState });
            return Task.FromResult(true);
        }
    }
}
