/*
 * Marks a marker item as an analyse marker. Every constructor sets MarkerType to AnalyseMarker.
 * After deserialization, a missing symbol text gets a default glyph and an Unknown marker type
 * becomes AnalyseMarker. The copy constructor passes the source to the base constructor, then
 * assigns identity, version, timestamps, removal settings, marker flag, type and symbol text from
 * it.
 */
using System;
using VisuPress.CoreTypes;

namespace Talmevio.AppConstructionKit.AppControls {
    public class AnalyseMarkerItem : LiveMarkerItem, IMarkerItem {
        public AnalyseMarkerItem() : base() {
            base.MarkerType = MarkerType.AnalyseMarker;
        }
        public AnalyseMarkerItem(string strLabel, string strText) : base(strLabel, strText) {
            base.MarkerType = MarkerType.AnalyseMarker;
        }
        /// <summary>
        /// A copy takes the source's Id and Version instead of getting its own.
        /// </summary>
        public AnalyseMarkerItem(AnalyseMarkerItem other) : base(other) {
            this.m_guid = other.Id;
            this.m_Version = other.Version;
            this.CreationDateTime = other.CreationDateTime;
            this.LastChangedDateTime = other.LastChangedDateTime;
            this.RemoveIconVisibility = other.RemoveIconVisibility;
            this.IsRemoveable = other.IsRemoveable;
            this.IsMarker = other.IsMarker;
            this.MarkerType = other.MarkerType;
            this.SymbolText = other.SymbolText;
        }



        [System.Runtime.Serialization.OnSerializing]
        void OnSerializing(System.Runtime.Serialization.StreamingContext context) {
        }
        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserialized(System.Runtime.Serialization.StreamingContext sc) {
            if (m_SymbolText == null || m_SymbolText == null) {
                // non ReferenceMarker-Item e.g. normal marker
                m_SymbolText = "\uE840";       //UnknownDevice
            }
            // A stored Unknown type is replaced here, so deserialized items of this class report
            // AnalyseMarker.
            if (m_MarkerType == MarkerType.Unknown) {
                this.MarkerType = MarkerType.AnalyseMarker;
            }

        }

    }
}
