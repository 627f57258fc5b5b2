/*
 * Carries the tuning values for one gait analysis filter, with defaults set in the parameterless
 * constructor and a constructor that copies another instance. Only MinimumThreshold,
 * MinimumAmountSteps, MinimumContactTime and MaximumContactTime here, plus the inherited
 * AnalyseTarget, are data members; the factor properties are left out of the data contract.
 */
using System.Runtime.Serialization;


namespace MeasuringComponents.Pressure.GaitAnalysis
{
    [DataContract(Name = "GaitAnalysisFilterUngulaPressC")]
    [KnownType(typeof(GaitAnalysisFilterBase))]
    public class GaitAnalysisFilterUngulaPressC : GaitAnalysisFilterBase
    {
        /// <summary>
        /// The four data member limits are not set here, so a new instance starts with them at 0.
        /// </summary>
        public GaitAnalysisFilterUngulaPressC()
        {
            AnalyseTarget = AnalyseTarget.GeneralContact;

            // set algorithm parameters to default!
            // for local minima minimal diff between max and min Value
            factorLocalMin = 0.09f;
            // minimal change of pressure
            factorDeltaP = 0.25f;
            // time period for movingAverage
            factorTime = 2;
            factorTreshMin = 0.15f;
            // This copies the value factorTime has at this point, 2, so a later change to
            // factorTime does not carry over.
            factorMovingAvg = factorTime;
            // periode length
            periodLength = 50;
            // Calc local Minima , factor increase threshold by % * startVal
            factorIncrease = 5;
            localMinTreshold = 0.1;
        }

        /// <summary>
        /// Copies each property by hand, so any property added later has to be added here as well
        /// or copies will lose it. A null otherInstance throws NullReferenceException at the first
        /// read.
        /// </summary>
        public GaitAnalysisFilterUngulaPressC(GaitAnalysisFilterUngulaPressC otherInstance)
        {
            this.AnalyseTarget = otherInstance.AnalyseTarget;
            this.factorLocalMin = otherInstance.factorLocalMin;
            this.factorDeltaP = otherInstance.factorDeltaP;
            this.factorTime = otherInstance.factorTime;
            this.factorTreshMin = otherInstance.factorTreshMin;
            this.factorMovingAvg = otherInstance.factorMovingAvg;
            this.periodLength = otherInstance.periodLength;
            this.factorIncrease = otherInstance.factorIncrease;
            this.localMinTreshold = otherInstance.localMinTreshold;

            this.MinimumThreshold = otherInstance.MinimumThreshold;
            this.MinimumAmountSteps = otherInstance.MinimumAmountSteps;
            this.MinimumContactTime = otherInstance.MinimumContactTime;
            this.MaximumContactTime = otherInstance.MaximumContactTime;
        }

        [DataMember(Name = "MinimumThreshold")]
        public double MinimumThreshold { get; set; }

        [DataMember(Name = "MinimumAmountSteps")]
        public int MinimumAmountSteps { get; set; }
        [DataMember(Name = "MinimumContactTime")]
        public double MinimumContactTime { get; set; }
        [DataMember(Name = "MaximumContactTime")]
        public double MaximumContactTime { get; set; }

        /// <summary>
        /// These properties have no DataMember attribute, so the data contract serializer neither
        /// writes nor reads them.
        /// </summary>
        public double factorLocalMin { get; set; }
        public double factorDeltaP { get; set; }
        public double factorTime { get; set; }
        public double factorTreshMin { get; set; }
        public double factorMovingAvg { get; set; }
        public int periodLength { get; set; }

        public double factorIncrease { get; set; }
        public double localMinTreshold { get; set; }
    }
}
