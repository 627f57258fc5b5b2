/*
 * Checks CompareModel and ReferenceMarkerItem: the difference and percentage of marker B against
 * marker A, the co-marker links that selecting B sets and clearing it removes, and a marker's
 * round trip through a DataContractSerializer. Every marker comes from Marker.
 */
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.CoreTypes;
using Xunit;

namespace VisuPress.Desktop.Tests
{
    public class AppConstructionKitTests
    {
        /// <summary>
        /// Wraps value and unit in ReferenceMarkerData as the remark's Tag, with label "#1" and
        /// frame 4, which the serialization test expects back after the round trip.
        /// </summary>
        private static ReferenceMarkerItem Marker(float value, string unit)
        {
            var remark = new RemarkItem("#1", "reference") { Tag = new ReferenceMarkerData { SensorValue = value, SensorValueUnit = unit } };
            return new ReferenceMarkerItem(remark) { FrameIndex = 4 };
        }

        [Fact]
        public void CompareModel_DifferenceAndPercentOfBAgainstA()
        {
            CultureInfo previous = Thread.CurrentThread.CurrentCulture;
            // Invariant culture fixes the decimal point, so the formatted strings compare as
            // written; the finally block gives the thread its previous culture back.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var model = new CompareModel { SelectedA = Marker(10f, "N"), SelectedB = Marker(12.5f, "N") };

                // 12.5 − 10 gives +2.5, and 2.5 / 10 gives +25.0 % with one decimal; with only A
                // selected Diff is "-".
                Assert.Equal("+2.5", model.Diff);
                Assert.Equal("+2.5N", model.DiffWithUnit);
                Assert.Equal("+25.0%", model.DiffPercWithUnit);
                Assert.Equal("-", new CompareModel { SelectedA = Marker(1f, "N") }.Diff);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = previous;
            }
        }

        [Fact]
        public void CompareModel_SelectingBLinksCoMarkersAndReplacingUnlinks()
        {
            ReferenceMarkerItem a = Marker(1f, "N");
            ReferenceMarkerItem b = Marker(2f, "N");
            var model = new CompareModel { SelectedA = a, SelectedB = b };

            Assert.Contains(b.Id, ((ReferenceMarkerData)a.Tag).CoMarkerIds);
            Assert.Contains(a.Id, ((ReferenceMarkerData)b.Tag).CoMarkerIds);

            // Clearing B must take the link off both markers, so each CoMarkerIds ends up empty.
            model.SelectedB = null;

            Assert.Empty(((ReferenceMarkerData)a.Tag).CoMarkerIds);
            Assert.Empty(((ReferenceMarkerData)b.Tag).CoMarkerIds);
        }

        [Fact]
        public void ReferenceMarkerItem_CrossesTheComparisionPipeWithItsFrameAndData()
        {
            // the pipe between the comparison's instances serializes by data contract
            var serializer = new DataContractSerializer(typeof(ReferenceMarkerItem));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, Marker(3f, "N"));
            stream.Position = 0;

            var received = (ReferenceMarkerItem)serializer.ReadObject(stream);

            Assert.Equal(4, received.FrameIndex);
            Assert.Equal(3f, received.SensorValue);
            Assert.Equal("#1", received.Label);
        }
    }
}
