using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MeasuringComponents.Pressure.GaitAnalysis
{

    /// <summary>
    /// The constructor always stores the earlier time as BlockStart, so BlockStart is never after
    /// BlockEnd.
    /// </summary>
    [DataContract(Name = "GaitAnalysisTimeBlock")]
    public class GaitAnalysisTimeBlock
    {
        /// <summary>
        /// This property stores the time of time block start
        /// </summary>
        [DataMember(Name = "BlockStart")]
        public TimeSpan BlockStart
        {
            get => m_tBlockStart;
            protected set { m_tBlockStart = value; }
        }

        /// <summary>
        /// This property stores the time of time block end
        /// </summary>
        [DataMember(Name = "BlockEnd")]
        public TimeSpan BlockEnd
        {
            get => m_tBlockEnd;
            protected set { m_tBlockEnd = value; }
        }

        private TimeSpan m_tBlockStart = TimeSpan.FromMilliseconds(0);
        private TimeSpan m_tBlockEnd = TimeSpan.FromMilliseconds(0);

        /// <summary>
        /// this CTOR will automatically rearrange <paramref name="tBlockStart"/> and <paramref name="tBlockEnd"/> when wrong arranged!
        /// </summary>
        /// <param name="tBlockStart"></param>
        /// <param name="tBlockEnd"></param>
        public GaitAnalysisTimeBlock(TimeSpan tBlockStart, TimeSpan tBlockEnd)
        {
            // check time block order, should be BlockStart to first and BlockEnd to last!
            if (tBlockStart <= tBlockEnd)
            {
                // Equal times are kept, giving a block with zero length.
                m_tBlockStart = tBlockStart;
                m_tBlockEnd = tBlockEnd;
            }
            else
            {
                // swaping block times!
                m_tBlockEnd = tBlockStart;
                m_tBlockStart = tBlockEnd;
            }
        }
    }


    /// <summary>
    /// The filter defaults to general contact, which means left and right contact are not told
    /// apart.
    /// </summary>
    [DataContract(Name = "GaitAnalysisFilter")]
    public abstract class GaitAnalysisFilterBase
    {
        public GaitAnalysisFilterBase()
        {
            AnalyseTarget = AnalyseTarget.GeneralContact;
        }

        /// <summary>
        /// this property indicates differentiation between left and right ground contact!
        /// </summary>
        [DataMember(Name = "AnalyseTarget")]
        public AnalyseTarget AnalyseTarget { get; set; }
    }


    /// <summary>
    /// provides interface for all gait analysis algorithms
    /// </summary>
    public abstract class GaitAnalysisBase
    {
        /// <summary>
        /// Returns the detected ground-contact time blocks for the given filter settings.
        /// </summary>
        public abstract List<GaitAnalysisTimeBlock> AnalyseGroundContact(GaitAnalysisFilterBase filter);

        public abstract List<GaitAnalysisTimeBlock> TaraSwingPhase(GaitAnalysisFilterBase filter);
    }
}
