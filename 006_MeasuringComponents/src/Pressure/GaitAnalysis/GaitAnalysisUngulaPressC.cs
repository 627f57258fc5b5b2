/*
 * Detects ground-contact intervals in one pressure-over-time series and turns them into time
 * blocks and summary values. AnalyseGroundContact and TaraSwingPhase first let CheckFilterValues
 * fill in or clamp the threshold and contact-time limits on the filter object. They then run
 * GeneralContactList. It finds threshold crossings, widens each pulse to a nearby quiet point or
 * local minimum, and drops or merges false contacts using a moving average of the between-contact
 * pressures and each contact's pressure range. AnalyseGroundContact narrows the resulting
 * frame-index pairs by duration through TimeDependendContact and converts them with
 * GenerateReturnList, TaraSwingPhase picks one gap between contacts, and AnalysisAverageValues
 * averages times and pressures. Threshold, maximum contact time and moving-average period are
 * written back into the filter, so values derived in one call carry into later calls with the same
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VisuPress.Logging;

namespace MeasuringComponents.Pressure.GaitAnalysis
{
    /// <summary>
    /// Holds one series of frame time keys and matching pressure values; every analysis indexes
    /// both arrays with the same frame index, so entry i of each describes the same frame.
    /// </summary>
    public class GaitAnalysisUngulaPressC : GaitAnalysisBase
    {
        /// <summary>
        /// Time stamp of each frame; durations are differences of these keys in TotalMilliseconds,
        /// and the largest key serves as the record length.
        /// </summary>
        private TimeSpan[] m_arrTimeKeysFrames;
        /// <summary>
        /// Pressure sample of each frame, stored at the same index as its time key.
        /// </summary>
        private double[] m_arrValuesFrames;

        public TimeSpan[] TimeKeysFrames
        {
            get
            {
                return m_arrTimeKeysFrames;
            }
            protected set
            {
                m_arrTimeKeysFrames = value;
            }
        }
        public double[] ValuesFrames
        {
            get
            {
                return m_arrValuesFrames;
            }
            protected set
            {
                m_arrValuesFrames = value;
            }
        }
        /// <summary>
        /// True only when both arrays exist and have equal length, the condition under which a
        /// frame index found in the pressure data is also a valid time-key index.
        /// </summary>
        public bool ReadyToAnalyze
        {
            get
            {
                if (TimeKeysFrames != null && ValuesFrames != null && TimeKeysFrames.Length == ValuesFrames.Length)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Keeps the caller's array references without copying, so later changes to those arrays
        /// are seen by the analyses.
        /// </summary>
        public GaitAnalysisUngulaPressC(TimeSpan[] arrTimeKeysFrames, double[] arrValuesFrames)
        {
            m_arrTimeKeysFrames = arrTimeKeysFrames;
            m_arrValuesFrames = arrValuesFrames;
        }

        /// <summary>
        /// Returns contact time blocks for the filter's AnalyseTarget: an empty list for None, for
        /// Custom, or when detection fails; the long contacts for Stand; the duration-bounded
        /// contacts, optionally only in runs, for Step; and every detected contact for any other
        /// target. A wrong filter type or empty arrays throw out of the method, because the cast
        /// and Min/Max run before the try. Exceptions inside the try are logged instead.
        /// </summary>
        public override List<GaitAnalysisTimeBlock> AnalyseGroundContact(GaitAnalysisFilterBase filter)
        {
            GaitAnalysisFilterUngulaPressC FilterPara = (GaitAnalysisFilterUngulaPressC)filter;
            List<GaitAnalysisTimeBlock> arrTimeBlocks = new List<GaitAnalysisTimeBlock>();

            // Pressure range and record length feed the clamping in CheckFilterValues;
            // recordLength is the largest time key, so it equals the recording's duration only
            // when keys start at zero.
            double maximumPressure = m_arrValuesFrames.Max();
            double minimumPressure = m_arrValuesFrames.Min();
            double recordLength = m_arrTimeKeysFrames.Max().TotalMilliseconds;
            // Shortest gap between consecutive frames. It starts from the record length, so a
            // single-frame record keeps that value; e.g. keys 0, 10 and 25 ms give 10.
            double minFrameLength = recordLength;

            for (int i = 0; i < m_arrTimeKeysFrames.Length; i++)
            {
                if (i > 0)
                {
                    double dFrameLength = (m_arrTimeKeysFrames[i] - m_arrTimeKeysFrames[i - 1]).TotalMilliseconds;
                    if (dFrameLength < minFrameLength)
                        minFrameLength = dFrameLength;
                }
            }

            List<int> Start = new List<int>();
            List<int> End = new List<int>();
            List<int> Time1= new List<int>();
            List<int> Time2 = new List<int>();

            // Must run before detection: it may set MinimumThreshold when that is zero, and it
            // clamps MinimumThreshold and MaximumContactTime, writing into the filter object
            // itself.
            CheckFilterValues(FilterPara, maximumPressure, minimumPressure, recordLength, minFrameLength);

            try
            {
                // None and Custom produce no blocks and skip detection entirely.
                switch (FilterPara.AnalyseTarget)
                {
                    case AnalyseTarget.None: 
                        return new List<GaitAnalysisTimeBlock>();
                    case AnalyseTarget.Custom:
                        return new List<GaitAnalysisTimeBlock>();
                }

                // A false return means no rise or no fall was found, or detection threw; Start and
                // End are null then, so the method stops here.
                if (!GeneralContactList(m_arrValuesFrames, FilterPara, out Start, out End))
                    return new List<GaitAnalysisTimeBlock>();

                switch (FilterPara.AnalyseTarget)
                {
                    case AnalyseTarget.None: 
                        arrTimeBlocks = null; 
                        break;
                    case AnalyseTarget.Custom: 
                        arrTimeBlocks = null; 
                        break;
                    // Stand keeps only contacts lasting at least MaximumContactTime (see
                    // TimeDependendContact); with no contacts, Time1 and Time2 stay the empty
                    // lists created above.
                    case AnalyseTarget.Stand: 
                        if (Start.Count > 0)
                        { 
                            TimeDependendContact(m_arrTimeKeysFrames, ref Start, ref End, FilterPara, out Time1, out Time2);
                        }
                        arrTimeBlocks = GenerateReturnList(Time1, Time2, m_arrTimeKeysFrames); 
                        break;
                    // Step keeps contacts whose duration lies within the minimum and maximum
                    // contact time; when nothing was detected, the empty Start and End lists are
                    // used directly.
                    case AnalyseTarget.Step:
                        if (Start.Count > 0)
                        {
                            TimeDependendContact(m_arrTimeKeysFrames, ref Start, ref End, FilterPara, out Time1, out Time2);
                        }
                        else
                        {
                            Time1 = Start;
                            Time2 = End;
                        }

                        int Steps = 0;

                        // Keeps only runs of at least MinimumAmountSteps consecutive contacts no
                        // longer than MaximumContactTime and no shorter than MinimumContactTime.
                        // This loop walks the unfiltered Start/End
                        // lists, not Time1/Time2. MaximumContactTime may already have been derived
                        // from the median by TimeDependendContact.
                        if (FilterPara.MinimumAmountSteps != 0 && Time1.Count > 0)
                        {
                            // Example with MinimumAmountSteps 3 and contacts in, in, out, in, in,
                            // in, in range: Steps runs 1, 2, 0, 1, 2, 3, 4, so contacts 3 to 5 are
                            // added together when the count hits 3, contact 6 is added at 4, and
                            // the first two are dropped.
                            List<int> Time1Correct = new List<int>();
                            List<int> Time2Correct = new List<int>();
                            for (int i = 0; i < Start.Count; i++)
                            {
                                TimeSpan duration = (m_arrTimeKeysFrames[End[i]] - m_arrTimeKeysFrames[Start[i]]);
                                if (duration.TotalMilliseconds > FilterPara.MaximumContactTime || duration.TotalMilliseconds < FilterPara.MinimumContactTime)
                                    Steps = 0;
                                else
                                    Steps++;

                                // When a run first reaches the required length, the whole run is
                                // added at once by stepping back MinimumAmountSteps-1 contacts.
                                if (Steps == FilterPara.MinimumAmountSteps)
                                {
                                    for (int j = i - (FilterPara.MinimumAmountSteps - 1); j <= i; j++)
                                    {
                                        Time1Correct.Add(Start[j]);
                                        Time2Correct.Add(End[j]);
                                    }
                                }
                                else if (Steps > FilterPara.MinimumAmountSteps)
                                {
                                    // Once the run is longer than required, each further in-range
                                    // contact is added on its own, since the earlier ones are
                                    // already in.
                                    Time1Correct.Add(Start[i]);
                                    Time2Correct.Add(End[i]);
                                }                                
                            }                            
                            // The result comes from the run filter, so Time1 and Time2 from
                            // TimeDependendContact only decide whether this branch runs.
                            arrTimeBlocks = GenerateReturnList(Time1Correct, Time2Correct, m_arrTimeKeysFrames);
                        } 
                        else
                        {
                            arrTimeBlocks = GenerateReturnList(Time1, Time2, m_arrTimeKeysFrames);
                        }
                        break;
                    // Any other target, such as GeneralContact, returns every detected contact
                    // without duration filtering.
                    default: arrTimeBlocks = GenerateReturnList(Start, End, m_arrTimeKeysFrames); break;

                }                
            }
            catch (Exception ex)
            {
                Logger.LogException("AnalyseWithFilter(...) failed with exception!", ex);
            }
            // After a logged failure this is still the empty list from the top, because each case
            // assigns arrTimeBlocks only as its last step.
            return arrTimeBlocks;
        }
        /// <summary>
        /// Returns one time block between contacts, or null when detection succeeds but finds no
        /// contact. With one contact, the block runs from the first frame to that contact's start.
        /// With more, it runs from the end of contact Count/2-1 to the start of contact Count/2;
        /// e.g. five contacts give End[1] to Start[2]. Failed detection gives an empty list instead
        /// of null.
        /// </summary>
        public override List<GaitAnalysisTimeBlock> TaraSwingPhase(GaitAnalysisFilterBase filter)
        {
            List<GaitAnalysisTimeBlock> arrTimeBlocks = new List<GaitAnalysisTimeBlock>();
            GaitAnalysisFilterUngulaPressC FilterPara = (GaitAnalysisFilterUngulaPressC)filter;

            double maximumPressure = m_arrValuesFrames.Max();
            double minimumPressure = m_arrValuesFrames.Min();
            double recordLength = m_arrTimeKeysFrames.Max().TotalMilliseconds;
            double minFrameLength = recordLength;

            List<int> Start = new List<int>();
            List<int> End = new List<int>();

            for (int i = 0; i < m_arrTimeKeysFrames.Length; i++)
            {
                if (i > 0)
                {
                    double dFrameLength = (m_arrTimeKeysFrames[i] - m_arrTimeKeysFrames[i - 1]).TotalMilliseconds;
                    if (dFrameLength < minFrameLength)
                        minFrameLength = dFrameLength;
                }
            }

            // Same preparation as in AnalyseGroundContact, so the filter is adjusted the same way
            // before detection.
            CheckFilterValues(FilterPara, maximumPressure, minimumPressure, recordLength, minFrameLength);

            if (!GeneralContactList(m_arrValuesFrames, FilterPara, out Start, out End))
                return new List<GaitAnalysisTimeBlock>();


            if (Start.Count == 0)
                arrTimeBlocks = null;
            else if (Start.Count == 1)
                arrTimeBlocks.Add(new GaitAnalysisTimeBlock(m_arrTimeKeysFrames[0], m_arrTimeKeysFrames[Start[0]]));
            else
                arrTimeBlocks.Add(new GaitAnalysisTimeBlock(m_arrTimeKeysFrames[End[(Start.Count/2)-1]], m_arrTimeKeysFrames[Start[Start.Count / 2]]));

            return arrTimeBlocks;
        }

        /// <summary>
        /// Finds contacts as index pairs startContactTimes[i] to endContactTimes[i]. Each rise
        /// above MinimumThreshold is widened back to a quiet or near-minimum frame before it, and
        /// each fall is extended forward to one after it. Contacts are then merged or dropped by a
        /// moving average of gap pressures and by pressure range. Returns false with null lists
        /// when no rise or no fall exists or something throws, and true with empty lists when rises
        /// and falls cannot be paired.
        /// </summary>
        protected bool GeneralContactList(double [] Press, GaitAnalysisFilterUngulaPressC FilterPara, out List<int> startContactTimes, out List<int> endContactTimes)
        {
            int i, j;
            int k = 0;
            // Per frame: +1 below the threshold, -1 above it, 0 exactly on it.
            int[] diff_sign = new int[Press.Length];
            // Minimum pressure of each searched gap. k indexes it and advances only when a start
            // is found, so entry k holds the minimum seen while looking for start k, and the last
            // written entry holds that of the gap after the final fall.
            double[] fPressMinTimes;                           
            double fPressMin;
            double fPressMax;
            // Running sum of the values currently inside the moving-average window.
            double SMA = 0;
            double meanDiff;
            double[] diffLocalMinPressesMins;
            double[] PressMovingAverage;
            double[] diffPressMax;
            // Set once a boundary is found in the current search, so only the first matching frame
            // of a loop counts.
            bool isTargetPeak = false;            

            List<double> FirstMinPressVals;            
            List<int> sign_times = new List<int>();
            List<int> sign_vals = new List<int>();
            List<int> temp_startContactTimes = new List<int>();
            List<int> temp_endContactTimes = new List<int>();                          
            List<int> diff_sign_away = new List<int>();
            List<int> diff_sign_towards = new List<int>();
            List<int> temp_startContactTimesCorrect = new List<int>();
            List<int> temp_endContactTimesCorrect = new List<int>();
            List<double> pressValBlock = new List<double>();
            List<double> avaregePressBlock = new List<double>();
            // Holds the window's values so the oldest can be subtracted from SMA when the window
            // moves on.
            Queue<double> myQ = new Queue<double>();

            // Slots for up to three successive absolute differences used by the flatness tests.
            diffLocalMinPressesMins = new double[3];


            try
            {           
                //Zero crossing method   
                for (i = 0; i < Press.Length; i++)
                {
                    // Math.Sign gives 0 for a sample exactly on the threshold. Such a sample is
                    // never a crossing itself, but the next sample counts as one whenever its sign
                    // is nonzero, even if it is back on the same side.
                    diff_sign[i] = Math.Sign(FilterPara.MinimumThreshold - Press[i]);
                    // Index 0 is never a crossing. Example with threshold 10 and pressures 5, 5,
                    // 20, 20, 5, 5, 20, 5: crossings at 2 (-1), 4 (+1), 6 (-1) and 7 (+1), giving
                    // rises 2 and 6 and falls 4 and 7.
                    if (i > 0 && diff_sign[i] != diff_sign[i - 1] && diff_sign[i] != 0)
                    {
                        sign_times.Add(i);
                        sign_vals.Add(diff_sign[i]);
                        // -1 means pressure rose above the threshold (a pulse begins); +1 means it
                        // fell below (a pulse ends).
                        if (diff_sign[i].Equals(-1))
                        {
                            diff_sign_away.Add(i);
                        }
                        else
                        {
                            diff_sign_towards.Add(i);
                        }
                    }
                }                

                // Without at least one rise and one fall, the method falls through to the false
                // return.
                if (diff_sign_away.Count > 0 && diff_sign_towards.Count > 0)
                {
                    // A fall as the first crossing belongs to a pulse already running when the
                    // record starts, so that fall is discarded.
                    if (sign_vals[0] == 1)
                    {
                        diff_sign_towards.RemoveAt(0);
                    }

                    // Likewise, a rise as the last crossing opens a pulse that never ends within
                    // the record, so that rise is discarded.
                    if (sign_vals.Last() == -1)
                    {
                        diff_sign_away.RemoveAt(diff_sign_away.Count - 1);
                    }
                    
                    //Ignore contact, when steps are not comprehensible
                    if (diff_sign_away.Count == diff_sign_towards.Count && diff_sign_away.Count > 0)
                    {
                        // After trimming, rise i and fall i bound the same pulse; any other count
                        // means the pairing is lost and no contact is reported. One extra slot
                        // holds the gap after the last fall.
                        fPressMinTimes = new double[diff_sign_away.Count + 1];
                        k = 0;
                        //Determine local minimum before heel strike
                        for (i = 0; i <= diff_sign_away.Count; i++)
                        {
                            // Iteration 0 handles the stretch before the first rise, the last
                            // iteration the stretch after the last fall, and the others the gap
                            // from fall i-1 to rise i. Each iteration resets isTargetPeak, so one
                            // boundary can be found per search.
                            isTargetPeak = false;                                                      
                            if(i == 0)
                            {
                                //determine presure minimum 
                                fPressMinTimes[k] = Press[diff_sign_away[i]];
                                // Walks back from the first rise to frame 1, recording the lowest
                                // pressure and every step size; their mean is the yardstick for a
                                // flat stretch.
                                FirstMinPressVals = new List<double>();
                                for(j = diff_sign_away[0]; j > 0; j--) 
                                {                                                                       
                                    //determine minmal presure
                                    if (Press[j] < fPressMinTimes[k])
                                    {
                                        fPressMinTimes[k] = Press[j];
                                    }
                                    FirstMinPressVals.Add(Math.Abs(Press[j] - Press[j - 1]));                                    
                                }
                                //Determine start of contact (local min)
                                if(FirstMinPressVals.Count != 0)
                                {
                                    // Walking back from the rise, the first frame that is a flat
                                    // step (difference below meanDiff/factorIncrease), or that
                                    // lies within factorLocalMin of the minimum without exceeding
                                    // the frame before it, becomes the start of the first contact.
                                    meanDiff = FirstMinPressVals.Average();
                                    for(j = diff_sign_away[0]; j > 1; j--)
                                    {                                                                    
                                        diffLocalMinPressesMins[0] = Math.Abs(Press[j] - Press[j - 1]);                                        
                                        // A zero minimum would make the relative tolerance band
                                        // zero wide, so localMinTreshold replaces it; e.g. a
                                        // minimum of 2 with factorLocalMin 0.5 accepts samples up
                                        // to 3.
                                        if (fPressMinTimes[k] == 0)
                                        {
                                            fPressMinTimes[k] = FilterPara.localMinTreshold;
                                        }
                                        if ((Press[j] <= fPressMinTimes[k] + (fPressMinTimes[k] * FilterPara.factorLocalMin) && (Press[j] <= Press[j - 1] || diffLocalMinPressesMins[0] < meanDiff / FilterPara.factorIncrease) && !isTargetPeak)
                                             || (diffLocalMinPressesMins[0] < meanDiff / FilterPara.factorIncrease && !isTargetPeak))
                                        {
                                            temp_startContactTimes.Add(j);
                                            isTargetPeak = true;                                            
                                            // k advances only with a found start, keeping
                                            // fPressMinTimes aligned with the starts.
                                            k++;
                                        }                                        
                                    }
                                }                             
                            }
                            else if(i == diff_sign_away.Count)
                            {
                                // After the last fall, scans forward to the second-last frame for
                                // the minimum and step sizes. The first matching frame, searched
                                // up to one frame earlier, becomes the end of the last open
                                // contact.
                                fPressMinTimes[k] = Press[diff_sign_towards[i - 1]];
                                FirstMinPressVals = new List<double>();
                                //Determine presure minimum
                                for (j = diff_sign_towards[i - 1]; j < Press.Length - 1; j++)
                                {
                                    //determine minmal presure
                                    if (Press[j] < fPressMinTimes[k])
                                    {
                                        fPressMinTimes[k] = Press[j];
                                    }
                                    FirstMinPressVals.Add(Math.Abs(Press[j] - Press[j + 1]));
                                }
                                if (FirstMinPressVals.Count != 0)
                                {
                                    meanDiff = FirstMinPressVals.Average();
                                    //Determine start of contact (local min)
                                    for (j = diff_sign_towards[i-1]; j < Press.Length -2; j++)
                                    {                                        
                                        diffLocalMinPressesMins[0] = Math.Abs(Press[j] - Press[j + 1]);                                        
                                        if (fPressMinTimes[k] == 0)
                                        {
                                            fPressMinTimes[k] = FilterPara.localMinTreshold;
                                        }
                                        if ((Press[j] <= fPressMinTimes[k] + (fPressMinTimes[k] * FilterPara.factorLocalMin) && (Press[j] <= Press[j + 1] || diffLocalMinPressesMins[0] < meanDiff / FilterPara.factorIncrease) && !isTargetPeak)
                                             || (diffLocalMinPressesMins[0] < meanDiff / FilterPara.factorIncrease && !isTargetPeak))
                                        {
                                            temp_endContactTimes.Add(j);
                                            isTargetPeak = true;                                            
                                        }
                                    }

                                }
                                //if no local minimum was detected
                                if (!isTargetPeak)
                                {
                                    // When no end is found after the last fall, the newest start
                                    // has no partner and is removed.
                                    temp_startContactTimes.RemoveAt(temp_startContactTimes.Count - 1);
                                }
                            }
                            else if(temp_startContactTimes.Count == temp_endContactTimes.Count + 1)
                            {
                                // A contact is open here, with one more start than ends. The code
                                // first looks forward from the previous fall for that contact's
                                // end, requiring a non-rising near-minimum sample or three flat
                                // steps in a row. If an end is found, it then looks backward from
                                // this rise for the next start, using the mirrored test.
                                FirstMinPressVals = new List<double>();
                                fPressMinTimes[k] = Press[diff_sign_away[i]];
                                // Statistics stop two frames before the rise; the end search below
                                // stops four before it, so Press[j+3] stays inside the gap.
                                for (j = diff_sign_towards[i - 1]; j < diff_sign_away[i] - 1; j++)
                                {
                                    if (Press[j] < fPressMinTimes[k])
                                    {
                                        fPressMinTimes[k] = Press[j];
                                    }
                                    FirstMinPressVals.Add(Math.Abs(Press[j] - Press[j + 1]));
                                }
                                if (FirstMinPressVals.Count != 0)
                                {
                                    meanDiff = FirstMinPressVals.Average();
                                    for (j = diff_sign_towards[i - 1]; j < diff_sign_away[i] - 3; j++)
                                    {
                                        diffLocalMinPressesMins[0] = Math.Abs(Press[j] - Press[j + 1]);
                                        diffLocalMinPressesMins[1] = Math.Abs(Press[j + 1] - Press[j + 2]);
                                        diffLocalMinPressesMins[2] = Math.Abs(Press[j + 2] - Press[j + 3]);
                                        if (fPressMinTimes[k] == 0)
                                        {
                                            fPressMinTimes[k] = FilterPara.localMinTreshold;
                                        }
                                        if ((Press[j] <= fPressMinTimes[k] + (fPressMinTimes[k] * FilterPara.factorLocalMin) && Press[j] <= Press[j + 1] && !isTargetPeak)
                                             || (diffLocalMinPressesMins[0] < meanDiff / FilterPara.factorIncrease 
                                             && diffLocalMinPressesMins[1] < meanDiff / FilterPara.factorIncrease
                                             && diffLocalMinPressesMins[2] < meanDiff / FilterPara.factorIncrease
                                             && !isTargetPeak))
                                        {
                                            temp_endContactTimes.Add(j);
                                            isTargetPeak = true;
                                        }
                                    }
                                    // Without an end, the contact stays open and the next gap is
                                    // searched for its end, so pulses without a quiet gap between
                                    // them merge into one contact.
                                    if (isTargetPeak)
                                    {
                                        isTargetPeak = false;
                                        for (j = diff_sign_away[i]; j > diff_sign_towards[i - 1]; j--)
                                        {
                                            diffLocalMinPressesMins[0] = Math.Abs(Press[j] - Press[j - 1]);
                                            diffLocalMinPressesMins[1] = Math.Abs(Press[j - 1] - Press[j - 2]);
                                            diffLocalMinPressesMins[2] = Math.Abs(Press[j - 2] - Press[j - 3]);
                                            if (fPressMinTimes[k] == 0)
                                            {
                                                fPressMinTimes[k] = FilterPara.localMinTreshold;
                                            }
                                            if ((Press[j] <= fPressMinTimes[k] + (fPressMinTimes[k] * FilterPara.factorLocalMin) && Press[j] <= Press[j - 1] && !isTargetPeak)
                                                 || (diffLocalMinPressesMins[0] < meanDiff / FilterPara.factorIncrease
                                                 && diffLocalMinPressesMins[1] < meanDiff / FilterPara.factorIncrease
                                                 && diffLocalMinPressesMins[2] < meanDiff / FilterPara.factorIncrease
                                                 && !isTargetPeak))
                                            {
                                                temp_startContactTimes.Add(j);
                                                isTargetPeak = true;
                                                k++;                                                
                                            }
                                        }
                                    }
                                }                                
                            }
                            else
                            {                                
                                // No contact is open, as after a failed start search. Only the
                                // start of the contact beginning at this rise is sought, walking
                                // back from the rise and accepting a near-minimum sample or two
                                // flat steps.
                                fPressMinTimes[k] = Press[diff_sign_away[i]];
                                FirstMinPressVals = new List<double>();
                                for (j = diff_sign_away[i]; j > diff_sign_towards[i - 1]; j--)
                                {                                    
                                    if (Press[j] < fPressMinTimes[k])
                                    {
                                        fPressMinTimes[k] = Press[j];
                                    }
                                    FirstMinPressVals.Add(Math.Abs(Press[j] - Press[j - 1]));
                                }
                                if (FirstMinPressVals.Count != 0)
                                {
                                    meanDiff = FirstMinPressVals.Average();
                                    for (j = diff_sign_away[i]; j > diff_sign_towards[i - 1]; j--)
                                    {                                        
                                        diffLocalMinPressesMins[0] = Math.Abs(Press[j] - Press[j - 1]);
                                        diffLocalMinPressesMins[1] = Math.Abs(Press[j - 1] - Press[j - 2]);                                        
                                        if (fPressMinTimes[k] == 0)
                                        {
                                            fPressMinTimes[k] = FilterPara.localMinTreshold;
                                        }
                                        if ((Press[j] <= fPressMinTimes[k] + (fPressMinTimes[k]* FilterPara.factorLocalMin) && Press[j] <= Press[j+1] && !isTargetPeak) 
                                            || (diffLocalMinPressesMins[0] < meanDiff / FilterPara.factorIncrease 
                                                && diffLocalMinPressesMins[1] < meanDiff / FilterPara.factorIncrease                                                
                                                && !isTargetPeak))
                                        {
                                            temp_startContactTimes.Add(j);
                                            isTargetPeak = true;
                                            k++;                                            
                                        }
                                    }
                                }
                            }                                                                                                            
                        }                                                                        
                        // The clean-up passes need exactly one end per start.
                        if (temp_startContactTimes.Count == temp_endContactTimes.Count)
                        {                            
                            //delete non temp_startContactTimes with pressure peak after
                            for (i = 0; i <= temp_startContactTimes.Count; i++)
                            {
                                // Averages the pressure of each stretch outside contacts: before
                                // the first start, between end i-1 and start i, and after the last
                                // end. n contacts give n+1 averages, except that empty stretches
                                // are skipped.
                                if (i == 0)
                                {
                                    for (j = 0; j < temp_startContactTimes[i]; j++)
                                    {
                                        pressValBlock.Add(Press[j]);
                                    }
                                }
                                else if (i == temp_startContactTimes.Count)
                                {
                                    for (j = temp_endContactTimes[temp_endContactTimes.Count - 1]; j < Press.Length; j++)
                                    {
                                        pressValBlock.Add(Press[j]);
                                    }
                                }
                                else
                                {
                                    // Starts at the previous end itself, so that boundary frame
                                    // counts toward the gap average.
                                    for (j = temp_endContactTimes[i-1]; j < temp_startContactTimes[i]; j++)
                                    {
                                        pressValBlock.Add(Press[j]);
                                    }
                                }
                                if(pressValBlock.Count != 0)
                                {
                                    avaregePressBlock.Add(pressValBlock.Average());
                                }
                                // The buffer is reused for each stretch, so it is emptied after
                                // averaging.
                                pressValBlock.Clear();
                            }
                            
                            //delte False peaks through moving average
                            if (avaregePressBlock.Count > 1)
                            {
                                k = 0;
                                // The window cannot exceed the number of averages; when it would,
                                // it becomes one less than that count, and the shortened value is
                                // written back into the filter. E.g. four averages with
                                // periodLength 5 give a window of 3.
                                if (avaregePressBlock.Count < FilterPara.periodLength) FilterPara.periodLength = avaregePressBlock.Count - 1;                                
                                // One output per full window: entry k is the mean of averages k to
                                // k+periodLength-1; e.g. averages 2, 4, 6, 8 with window 2 give 3,
                                // 5, 7.
                                PressMovingAverage = new double[avaregePressBlock.Count - FilterPara.periodLength + 1];
                                for (i = 0; i < avaregePressBlock.Count; i++)
                                {
                                    SMA += avaregePressBlock[i];
                                    myQ.Enqueue(avaregePressBlock[i]);

                                    if (myQ.Count > FilterPara.periodLength)
                                    {
                                        SMA -= myQ.Dequeue();
                                    }

                                    // Output begins once the window is full, at index
                                    // periodLength-1.
                                    if (i > FilterPara.periodLength - 2)
                                    {
                                        PressMovingAverage[k] = SMA / FilterPara.periodLength;
                                        k++;
                                    }
                                }


                                k = 0;
                                // Entries added to the Correct lists here mark indexes for
                                // removal. A gap whose average exceeds factorMovingAvg times the
                                // moving average is not treated as a real lift, so end i-1 and
                                // start i are removed and the two neighbouring contacts join into
                                // one. For the first and last stretch, the gap minimum is compared
                                // instead, and the whole first or last contact is dropped.
                                for (i = 0; i < avaregePressBlock.Count; i++)
                                {
                                    if (i == 0)
                                    {
                                        if (Math.Abs(fPressMinTimes[i]) > Math.Abs(PressMovingAverage[k] * FilterPara.factorMovingAvg))
                                        {
                                            temp_startContactTimesCorrect.Add(temp_startContactTimes[i]);
                                            temp_endContactTimesCorrect.Add(temp_endContactTimes[i]);
                                        }
                                    }
                                    else if (i == avaregePressBlock.Count - 1)
                                    {
                                        // The last stretch lies after contact i-1, so that
                                        // contact's start and end are dropped.
                                        if (Math.Abs(fPressMinTimes[i]) > Math.Abs(PressMovingAverage[k] * FilterPara.factorMovingAvg))
                                        {
                                            temp_startContactTimesCorrect.Add(temp_startContactTimes[i - 1]);
                                            temp_endContactTimesCorrect.Add(temp_endContactTimes[i - 1]);
                                        }
                                    }
                                    else if (i < FilterPara.periodLength)
                                    {
                                        if (Math.Abs(avaregePressBlock[i]) > Math.Abs(PressMovingAverage[k] * FilterPara.factorMovingAvg))
                                        {
                                            temp_startContactTimesCorrect.Add(temp_startContactTimes[i]);
                                            temp_endContactTimesCorrect.Add(temp_endContactTimes[i - 1]);
                                        }
                                    }
                                    else
                                    {
                                        // Early stretches use the first window; from index
                                        // periodLength on, k advances so each stretch is compared
                                        // with the window ending at itself.
                                        k++;
                                        if (Math.Abs(avaregePressBlock[i]) > Math.Abs(PressMovingAverage[k] * FilterPara.factorMovingAvg))
                                        {
                                            temp_startContactTimesCorrect.Add(temp_startContactTimes[i]);
                                            temp_endContactTimesCorrect.Add(temp_endContactTimes[i - 1]);
                                        }
                                    }
                                }
                                

                                // Removes the marked indexes and empties the removal lists for
                                // reuse in the delta-P pass.
                                temp_startContactTimes = CleanContactList(temp_startContactTimes, ref temp_startContactTimesCorrect);
                                temp_endContactTimes = CleanContactList(temp_endContactTimes, ref temp_endContactTimesCorrect);

                                // If removals left unequal counts, the unmatched boundary goes: a
                                // leading end before the first start, otherwise the trailing end;
                                // surplus starts are handled the same way, mirrored.
                                if(temp_startContactTimes.Count < temp_endContactTimes.Count)
                                {
                                    if(temp_endContactTimes[0] < temp_startContactTimes[0])
                                        temp_endContactTimes.RemoveAt(0);
                                    else
                                        temp_endContactTimes.RemoveAt(temp_endContactTimes.Count - 1);
                                }
                                else if(temp_startContactTimes.Count > temp_endContactTimes.Count)
                                {
                                    if (temp_startContactTimes[0] > temp_endContactTimes[0])
                                        temp_startContactTimes.RemoveAt(0);
                                    else
                                        temp_startContactTimes.RemoveAt(temp_startContactTimes.Count - 1);
                                }
                            }

                            //delete False peaks through delta P 

                            if (temp_startContactTimes.Count > 0)
                            {                                
                                // Pressure range (maximum minus minimum) within each contact, both
                                // boundaries included.
                                diffPressMax = new double[temp_startContactTimes.Count];
                                for (i = 0; i < temp_startContactTimes.Count; i++)
                                {
                                    fPressMin = Press[temp_startContactTimes[i]];
                                    fPressMax = Press[temp_startContactTimes[i]];
                                    for (j = temp_startContactTimes[i]; j <= temp_endContactTimes[i]; j++)
                                    {
                                        if (fPressMin > Press[j]) fPressMin = Press[j];
                                        if (fPressMax < Press[j]) fPressMax = Press[j];
                                    }
                                    diffPressMax[i] = fPressMax - fPressMin;
                                }
                                // fPressMin is reused as the mean range. Contacts whose range is
                                // below factorDeltaP times that mean are removed; e.g. ranges 40,
                                // 42 and 5 with factor 0.5 give a limit of 14.5, so the third
                                // goes.
                                fPressMin = diffPressMax.Average();
                                for (i = 0; i < temp_startContactTimes.Count; i++)
                                {
                                    if (diffPressMax[i] < fPressMin * FilterPara.factorDeltaP)
                                    {
                                        temp_startContactTimesCorrect.Add(temp_startContactTimes[i]);
                                        temp_endContactTimesCorrect.Add(temp_endContactTimes[i]);
                                    }
                                }
                               
                                temp_startContactTimes = CleanContactList(temp_startContactTimes, ref temp_startContactTimesCorrect);
                                temp_endContactTimes = CleanContactList(temp_endContactTimes, ref temp_endContactTimesCorrect);
                            }
                        }
                    }
                    
                    //Convert List to Array
                    int[] temp_Contacts_Arr = temp_startContactTimes.ToArray();                    
                    temp_startContactTimes.CopyTo(temp_Contacts_Arr);
                    startContactTimes = temp_Contacts_Arr.ToList<int>();

                    temp_Contacts_Arr = temp_endContactTimes.ToArray();                    
                    temp_endContactTimes.CopyTo(temp_Contacts_Arr);
                    endContactTimes = temp_Contacts_Arr.ToList<int>();

                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("GeneralContactList(...) failed with exception!", ex);                
            }
            // Reached after an exception or when no rise or no fall was found.
            startContactTimes = null;
            endContactTimes = null;            
            return false;
        }
        /// <summary>
        /// Returns the entries of contactList not present in removeInContactList, in first-seen
        /// order; Enumerable.Except also drops duplicate values. The removal list is cleared so the
        /// caller can fill it again for the next pass, while the input list itself is left
        /// untouched.
        /// </summary>
        protected List<int> CleanContactList(List<int> contactList, ref List<int> removeInContactList)
        {
            contactList = contactList.Except(removeInContactList).ToList();
            removeInContactList.Clear();
            return contactList;
        }
        /// <summary>
        /// Same removal as CleanContactList for two list pairs at once, returning both filtered
        /// lists with their emptied removal lists.
        /// </summary>
        protected Tuple<List<int>, List<int>, List<int>, List<int>> DeleteLists(List<int> List1, List<int> removeList1, List<int> List2, List<int> removeList2)
        {
            List1 = List1.Except(removeList1).ToList();
            List2 = List2.Except(removeList2).ToList();
            removeList1.Clear();
            removeList2.Clear();
            
      
            return Tuple.Create(List1, removeList1, List2, removeList2);
        }

        /// <summary>
        /// Filters contacts by duration, returning the sorted durations and passing the kept pairs
        /// out through CurrentStart and CurrentEnd; Start and End keep their contents despite ref.
        /// A MaximumContactTime of 0 becomes the median duration times factorTime and stays in the
        /// filter. Stand keeps contacts at least that long; other targets keep those within
        /// MinimumContactTime and MaximumContactTime inclusive. On an exception, such as Average on
        /// an empty Start, it logs and returns null, leaving unfiltered copies in the outputs.
        /// </summary>
        protected double[] TimeDependendContact(TimeSpan[] Time, ref List<int> Start, ref List<int> End, GaitAnalysisFilterUngulaPressC FilterPara, out List<int> CurrentStart, out List<int> CurrentEnd)
        {
            int i;
            double[] TimeDuration = new double[Start.Count];
            List<int> Start_Correct = new List<int>();
            List<int> End_Correct = new List<int>();
            double meanTime;
            double[] orderdDuration;

            // Copies are assigned first, so the out parameters hold the unfiltered contacts even
            // if the try block fails.
            int[] Contacts_Arr = Start.ToArray();
            Start.CopyTo(Contacts_Arr);
            CurrentStart = Contacts_Arr.ToList<int>();

            Contacts_Arr = End.ToArray();
            End.CopyTo(Contacts_Arr);
            CurrentEnd = Contacts_Arr.ToList<int>();
            try
            {
                //Searching for TimeSpans 
                //   1. Time period under max contact time - in milliseconds
                //   2. Time period over min contact time -  in milliseconds
                //      => Correct arrays
                for (i = 0; i < Start.Count; i++)
                {
                    TimeDuration[i] = (Time[End[i]] - Time[Start[i]]).TotalMilliseconds;
                }
                meanTime = TimeDuration.Average();
                orderdDuration = new double[TimeDuration.Length];
                // Sorting happens in place, so TimeDuration no longer lines up with Start and End;
                // the filters below recompute each duration from Time.
                Array.Sort(TimeDuration);
                int l = TimeDuration.Length;


                // Median: an odd length takes the middle value, an even length the mean of the two
                // middle ones. E.g. 300, 310, 320 and 900 ms give 315, and with factorTime 1.5 the
                // derived maximum is 472.5 ms.
                if (l % 2 != 0)
                {
                    orderdDuration[l / 2] = TimeDuration[(l + 1) / 2 - 1];
                }
                else
                {
                    orderdDuration[l / 2] = (TimeDuration[(l / 2) - 1] + TimeDuration[l / 2]) / 2.0;
                }
                if (FilterPara.MaximumContactTime == 0)
                {
                    FilterPara.MaximumContactTime = orderdDuration[l / 2] * FilterPara.factorTime;                    
                }
                if(FilterPara.AnalyseTarget == AnalyseTarget.Stand)
                {
                    for (i = 0; i < TimeDuration.Length; i++)
                    {               
                        // Short contacts are marked for removal, so only contacts lasting at least
                        // MaximumContactTime remain.
                        if ((Time[End[i]] - Time[Start[i]]).TotalMilliseconds < FilterPara.MaximumContactTime)
                        {
                            Start_Correct.Add(Start[i]);
                            End_Correct.Add(End[i]);
                        }
                    }
                }
                else
                {
                    for (i = 0; i < TimeDuration.Length; i++)
                    {
                        // Contacts outside the minimum-to-maximum range are marked for removal.
                        if ((Time[End[i]] - Time[Start[i]]).TotalMilliseconds > FilterPara.MaximumContactTime)
                        {
                            Start_Correct.Add(Start[i]);
                            End_Correct.Add(End[i]);
                        } else if ((Time[End[i]] - Time[Start[i]]).TotalMilliseconds < FilterPara.MinimumContactTime)
                        {
                            Start_Correct.Add(Start[i]);
                            End_Correct.Add(End[i]);
                        }
                    }
                }
                

                // Removal works by index value, so the start and end lists are filtered
                // separately.
                CurrentStart = CleanContactList(Start, ref Start_Correct);
                CurrentEnd = CleanContactList(End, ref End_Correct);

                return TimeDuration;
            }
            catch (Exception ex)
            {
                Logger.LogException("TimeDependendContact(...) failed with exception!", ex);
            }
            return null;
        }
        /// <summary>
        /// Turns each index pair into a block from Time[Start[i]] to Time[End[i]]; End needs at
        /// least as many entries as Start.
        /// </summary>
        protected List<GaitAnalysisTimeBlock> GenerateReturnList(List<int> Start, List<int> End, TimeSpan[] Time)
        {
            int i;
            List<GaitAnalysisTimeBlock> arrTimeBlocks = new List<GaitAnalysisTimeBlock>();
            for (i = 0; i < Start.Count; i++)
            {
                arrTimeBlocks.Add(new GaitAnalysisTimeBlock(Time[Start[i]], Time[End[i]]));
            }
            return arrTimeBlocks;
        }

        /// <summary>
        /// Computes mean contact duration, the share of detected contact time covered by
        /// TimeBlocks, and mean pressure inside them. It reruns GeneralContactList with the filter
        /// as it stands, without CheckFilterValues. Outputs start at -1 and keep that value if
        /// detection fails; an empty TimeBlocks gives zeros with a true return, and exceptions are
        /// logged and give false.
        /// </summary>
        public bool AnalysisAverageValues(GaitAnalysisFilterBase filter, List<GaitAnalysisTimeBlock> TimeBlocks, out double MeanContactTime, out double PercentageContactTime, out double MeanContactPress)
        {
            int i, j;
            int In = 0;
            int All = 0;
            MeanContactTime = -1;
            PercentageContactTime = -1;
            MeanContactPress = -1;
            double[] AllContacts;
            double[] AllContact;
            double[] collectPressures;

            List<int> Start = new List<int>();
            List<int> End = new List<int>();

            try
            {
                GaitAnalysisFilterUngulaPressC FilterPara = (GaitAnalysisFilterUngulaPressC)filter;

                if (!GeneralContactList(m_arrValuesFrames, FilterPara, out Start, out End))
                    return false;
                
                if (Start == null || End == null)
                    return false;

                // Durations of all detected contacts; their sum is the 100 percent reference
                // below. All counts frames inside contacts, both ends included; e.g. indexes 10 to
                // 14 add 5.
                AllContact = new double[Start.Count];

                if (TimeBlocks.Count > 0)
                {
                    for (i = 0; i < Start.Count; i++)
                    {
                        AllContact[i] = m_arrTimeKeysFrames[End[i]].TotalMilliseconds - m_arrTimeKeysFrames[Start[i]].TotalMilliseconds;
                        All += End[i] - Start[i] + 1;
                    }                    

                    // For GeneralContact the detected contacts themselves stand for the blocks, so
                    // the percentage is fixed at 100 and pressure is averaged over all contact
                    // frames.
                    if (FilterPara.AnalyseTarget == AnalyseTarget.GeneralContact)
                    {
                        AllContacts = new double[Start.Count];
                        collectPressures = new double[All];
                        AllContacts = AllContact;
                        MeanContactTime = AllContact.Average();
                        PercentageContactTime = 100;

                        for (i = 0; i < Start.Count; i++)
                        {
                            for (j = Start[i]; j <= End[i]; j++)
                            {
                                collectPressures[In] = m_arrValuesFrames[j];
                                In++;
                            }
                        }
                        // With no contact frames, Average throws and the method reports failure
                        // through the catch.
                        MeanContactPress = collectPressures.Average();
                    }
                    else
                    {                        
                        // Other targets map each block back to frame indexes by exact millisecond
                        // equality with the time keys; that equality holds for blocks built from
                        // those same keys by GenerateReturnList.
                        Start.Clear();
                        End.Clear();
                        All = 0;
                        AllContacts = new double[TimeBlocks.Count];
                        //searching time
                        for (i = 0; i < TimeBlocks.Count; i++)
                        {
                            AllContacts[i] = TimeBlocks[i].BlockEnd.TotalMilliseconds - TimeBlocks[i].BlockStart.TotalMilliseconds;
                            for (j = 0; j < m_arrTimeKeysFrames.Length; j++)
                            {
                                if (TimeBlocks[i].BlockStart.TotalMilliseconds == m_arrTimeKeysFrames[j].TotalMilliseconds)
                                {
                                    Start.Add(j);
                                }

                                if (TimeBlocks[i].BlockEnd.TotalMilliseconds == m_arrTimeKeysFrames[j].TotalMilliseconds)
                                {
                                    End.Add(j);
                                }

                            }
                            All += End[i] - Start[i] + 1;
                        }
                        collectPressures = new double[All];
                        
                        for (i = 0; i < Start.Count; i++)
                        {
                            
                            for (j = Start[i]; j <= End[i]; j++)
                            {
                                collectPressures[In] = m_arrValuesFrames[j];
                                In++;
                            }
                        }
                        MeanContactPress = collectPressures.Average();
                        // Share of block time in the detected contact time; e.g. blocks totalling
                        // 500 ms out of 1000 ms of contacts give 50.
                        PercentageContactTime = 100 * AllContacts.Sum() / AllContact.Sum();
                    }
                    // For GeneralContact, AllContacts refers to the same array as AllContact, so
                    // this repeats the mean computed above.
                    MeanContactTime = AllContacts.Average();
                }
                else
                {                    
                    MeanContactPress = 0;
                    PercentageContactTime = 0;
                    MeanContactTime = 0;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("AnalysisAverageValues(...) failed with exception!", ex);
            }
            return false;
        }

        /// <summary>
        /// Check filter parameters
        /// Mainly for making sure the parameters are always valid
        /// </summary>
        /// <param name="FilterPara"></param>
        public void CheckFilterValues(GaitAnalysisFilterUngulaPressC FilterPara, double maxPressure, double minPressure, double recordLength, double minFrameLength)
        {          
            // A zero threshold is derived. When all pressures are positive, it is factorTreshMin
            // of the span above the minimum; e.g. minimum 10, maximum 110 and factor 0.2 give 30.
            // Otherwise it is a third of the maximum. A threshold already set is clamped into the
            // pressure range.
            if (FilterPara.MinimumThreshold == 0)
            {
                if (m_arrValuesFrames.Min() > 0)
                {
                    FilterPara.MinimumThreshold = ((m_arrValuesFrames.Max() - m_arrValuesFrames.Min()) * FilterPara.factorTreshMin) + m_arrValuesFrames.Min();
                }
                else
                    FilterPara.MinimumThreshold = m_arrValuesFrames.Max() / 3;

            } 
            else if (FilterPara.MinimumThreshold > maxPressure)
            {
                FilterPara.MinimumThreshold = maxPressure;
            } else if (FilterPara.MinimumThreshold < minPressure)
            {
                FilterPara.MinimumThreshold = m_arrValuesFrames.Min();
            }

            // A MaximumContactTime that is set but exceeds the record length, or is shorter than
            // the shortest frame gap, becomes the record length; zero is left for
            // TimeDependendContact to derive from the median.
            if (FilterPara.MaximumContactTime != 0)
            {
                if (FilterPara.MaximumContactTime > recordLength)
                {
                    FilterPara.MaximumContactTime = recordLength;
                    return;
                }
                if (FilterPara.MaximumContactTime < minFrameLength)
                {
                    FilterPara.MaximumContactTime = recordLength;
                    return;
                }
            }
        }
    }
}
