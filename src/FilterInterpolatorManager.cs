/*
 * Keeps a set of filter interpolators that a calibration file describes, and answers which filter
 * states must be measured and which are computed. Init reads the header items and builds one
 * interpolator per entry; each interpolator reads its own data block, and the blocks follow the
 * entry block. Bind subscribes to item changes, so later edits reach the same fields through
 * CalFileItemChanged. Every state query and operation first gives each interpolator the zone size,
 * which is the state count divided by the zone count, and only then asks it for states or work.
 * CreateCoeffs and CheckTestStates write the resulting error back into the header.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Manages a collection of IFilterInterpolators
    /// </summary>
    public class FilterInterpolatorManager
        : LogicalMeasHW
    {
        /// <summary>
        /// Item indices of the header at the start of the cal file. Interpolator entries begin at
        /// FirstInterpolatorEntry and take four items each. With three interpolators the entries
        /// fill items 21 to 32, and the first interpolator's data block starts at 33.
        /// </summary>
        private struct CalFileHeader
        {
            public const int TimeAndTempIntervalIndex = 0;

            public const int TimeStampYear = 1;
            public const int TimeStampMonth = 2;
            public const int TimeStampDay = 3;
            public const int TimeIntervalDays = 4;

            public const int NumberOfInterpolators = 5;

            public const int MaxError = 6;
            public const int ErrorBudget = 7;

            public const int Zones = 8;
            public const int HighestSNRZone = 9;
            public const int HighestSNROffset = 10;
            public const int AverageAdjust = 11;

            public const int Reserved1 = 12;
            public const int Reserved2 = 13;
            public const int Reserved3 = 14;
            public const int Reserved4 = 15;
            public const int Reserved5 = 16;
            public const int Reserved6 = 17;
            public const int Reserved7 = 18;
            public const int Reserved8 = 19;
            public const int Reserved9 = 20;

            public const int FirstInterpolatorEntry = 21;
        }

        /// <summary>
        /// Item offsets within one four-item interpolator entry. Only Type is read, and NextEntry
        /// matches the step of 4 that the loaders use.
        /// </summary>
        private struct InterpolatorEntryOffset
        {
            public const int Type = 0;
            public const int Reserved1 = 1;
            public const int Reserved2 = 2;
            public const int Reserved3 = 3;
            public const int NextEntry = 4;
        }

        /// <summary>
        /// Values of an entry's Type item. The cal file stores them as numbers, and the code casts
        /// them back through int; any other value makes loading throw.
        /// </summary>
        private enum InterpolateType
        {
            Linear = 0,
            Ratio = 1,
        };

        #region Private Data Members

        /// <summary>
        /// Name of the cal file. Every method fetches the file from AlignDataFactory by this name,
        /// and Init reads from the result directly, so this must name an existing BasicCalFile
        /// before Init runs.
        /// </summary>
        public string m_CalTable;
        /// <summary>
        /// Date of the last coefficient generation, kept as three parts that Healthy puts back
        /// together with DateTime.
        /// </summary>
        private int m_timeStampYear;
        private int m_timeStampMonth;
        private int m_timeStampDay;
        /// <summary>
        /// How long after the time stamp the coefficients still count as current; the cal file
        /// gives it in days, possibly fractional.
        /// </summary>
        private TimeSpan m_timeInterval = new TimeSpan();

        /// <summary>
        /// One interpolator per header entry, in entry order. Init rebuilds the whole array, and so
        /// does a change of the interpolator count.
        /// </summary>
        private IFilterInterpolator[] m_interpolators;
        /// <summary>
        /// Largest model error recorded for the current coefficients. CreateCoeffs replaces it,
        /// CheckTestStates only raises it, and a header edit copies it in.
        /// </summary>
        private double m_maxError;
        /// <summary>
        /// A budget of zero or less turns off health checking in both Healthy and CheckTestStates.
        /// </summary>
        private double m_errorBudget;

        /// <summary>
        /// Number of equal zones the state table is split into. Every state count is divided by it,
        /// so a value of zero makes those divisions throw.
        /// </summary>
        private int m_zones;
        private int m_highestSNRZone;
        private int m_highestSNROffset;
        private int m_averageAdjust;

        /// <summary>
        /// False while the interpolator array is being rebuilt. It stays false if an unknown entry
        /// type throws before the rebuild completes.
        /// </summary>
        bool m_valid;

        #endregion

        #region Public Methods

        public FilterInterpolatorManager()
        {
            m_valid = false;
        }

        public bool Valid
        {
            get
            {
                return m_valid;
            }
        }
        public bool Healthy
        {
            get
            {
                // Needs a valid stored date. If year, month or day is still zero, as before Init,
                // the DateTime constructor throws ArgumentOutOfRangeException.
                TimeSpan timeDiff = DateTime.Today - new DateTime(m_timeStampYear, m_timeStampMonth, m_timeStampDay);
                // The result is healthy when checking is off. Otherwise the stamp must be no older
                // than the interval and the recorded error strictly under the budget. Example:
                // with a 30-day interval, a stamp 10 days old and error 0.2 against budget 0.5,
                // the result is true; a stamp 31 days old gives false.
                return m_errorBudget <= 0 ||
                       (timeDiff <= m_timeInterval &&
                       m_maxError < m_errorBudget);
            }
        }
        public double Error
        {
            get
            {
                return m_maxError;
            }
        }
        public double ErrorBudget
        {
            get
            {
                return m_errorBudget;
            }
        }

        public int AverageAdjust
        {
            get
            {
                return m_averageAdjust;
            }
        }


        /// <summary>
        /// Only subscribes to item changes. If the lookup returns nothing or a file that is not a
        /// BasicCalFile, the subscription is simply skipped.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile(m_CalTable) as BasicCalFile;
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(CalFileChanged);
            }
        }

        public override void Init()
        {
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile(m_CalTable) as BasicCalFile;
            m_timeStampYear = (int)calFile[CalFileHeader.TimeStampYear];
            m_timeStampMonth = (int)calFile[CalFileHeader.TimeStampMonth];
            m_timeStampDay = (int)calFile[CalFileHeader.TimeStampDay];
            m_timeInterval = TimeSpan.FromDays(calFile[CalFileHeader.TimeIntervalDays]);
            int numInterpolators = (int)calFile[CalFileHeader.NumberOfInterpolators];

            m_valid = false;
            m_interpolators = new IFilterInterpolator[numInterpolators];
            // index walks the four-item entries, while tableIndex starts just past them. Each
            // interpolator constructor reads its data block at tableIndex and advances it through
            // the ref parameter, so the blocks lie back to back in entry order.
            int index = CalFileHeader.FirstInterpolatorEntry;
            int tableIndex = index + (m_interpolators.Length * 4);
            for (int i = 0; i < m_interpolators.Length; i++)
            {
                InterpolateType type = (InterpolateType)(int)calFile[index];
                switch (type)
                {
                    case InterpolateType.Linear:
                        m_interpolators[i] = new FilterLinearInterpolator(m_CalTable, ref tableIndex);
                        break;
                    case InterpolateType.Ratio:
                        m_interpolators[i] = new FilterRatioInterpolator(m_CalTable, ref tableIndex);
                        break;
                    default:
                        throw new Exception(string.Format(
                            "FilterInterpolatorManager: encountered an unknown filter type.  Cal file-{0} maybe corrupted.",
                            m_CalTable));
                }

                // Step to the next entry, InterpolatorEntryOffset.NextEntry items on.
                index += 4;
            }
            // Marked valid before the remaining header items are read; those reads do not involve
            // the interpolators.
            m_valid = true;

            m_maxError = calFile[CalFileHeader.MaxError];
            m_errorBudget = calFile[CalFileHeader.ErrorBudget];

            m_zones = (int)calFile[CalFileHeader.Zones];
            m_highestSNRZone = (int)calFile[CalFileHeader.HighestSNRZone];
            m_highestSNROffset = (int)calFile[CalFileHeader.HighestSNROffset];
            m_averageAdjust = (int)calFile[CalFileHeader.AverageAdjust];
        }

        /// <summary>
        /// Integer division happens first, then scaling. With 100 states, 4 zones, zone 2 and
        /// offset 5, the result is 25 * 2 + 5 = 55.
        /// </summary>
        public int GetHighestSNRState(int numStates)
        {
            return (numStates / m_zones) * m_highestSNRZone + m_highestSNROffset;
        }

        public int[] GetRequiredStates(int numStates)
        {
            // Returns, in ascending order, the states that no interpolator produces; these are the
            // states to measure. Example: 10 states with interpolator outputs 3 and 4 give 0, 1,
            // 2, 5, 6, 7, 8, 9.
            List<int> allStates = new List<int>();
            IEnumerator interpolatorsEnumerator = m_interpolators.GetEnumerator();
            int zoneSize = numStates / m_zones;

            // build list of all states
            for (int i = 0; i < numStates; i++)
            {
                allStates.Add(i);
            }

            // remove state values that are generated by an interpolator
            while (interpolatorsEnumerator.MoveNext())
            {
                IFilterInterpolator interpolator = interpolatorsEnumerator.Current as IFilterInterpolator;

                // The zone size must be set before GetOutputStates, because the interpolator turns
                // its zone and offset pairs into state numbers with it.
                interpolator.SetZoneSize(zoneSize);
                List<int> outputStates = interpolator.GetOutputStates();
                List<int>.Enumerator outputStateEnumerator = outputStates.GetEnumerator();

                while (outputStateEnumerator.MoveNext())
                {
                    int state = outputStateEnumerator.Current;
                    // An output shared by several interpolators is removed once; later hits fail
                    // the Contains check and are skipped.
                    if (allStates.Contains(state))
                    {
                        allStates.Remove(state);
                    }
                }
            }

            return allStates.ToArray();
        }

        public int[] GetOutputStates(int numStates)
        {
            // Builds the union of all interpolators' output states without duplicates, in order of
            // first appearance rather than sorted.
            List<int> allStates = new List<int>();
            IEnumerator interpolatorsEnumerator = m_interpolators.GetEnumerator();
            int zoneSize = numStates / m_zones;

            // collect state values that are generated by an interpolator
            while (interpolatorsEnumerator.MoveNext())
            {
                IFilterInterpolator interpolator = interpolatorsEnumerator.Current as IFilterInterpolator;

                interpolator.SetZoneSize(zoneSize);
                List<int> outputStates = interpolator.GetOutputStates();
                List<int>.Enumerator outputStateEnumerator = outputStates.GetEnumerator();

                while (outputStateEnumerator.MoveNext())
                {
                    int state = outputStateEnumerator.Current;
                    if (!allStates.Contains(state))
                    {
                        allStates.Add(state);
                    }
                }
            }

            return allStates.ToArray();
        }

        public void Interpolate(StepCalComplexResult[] stepCalFilterTable)
        {
            IEnumerator interpolatorsEnumerator = m_interpolators.GetEnumerator();
            // The zone size comes from the table length, so the table must hold every state.
            // Interpolators write their outputs into the table in array order, so a later
            // interpolator reads any states an earlier one has already written.
            int zoneSize = stepCalFilterTable.Length / m_zones;

            while (interpolatorsEnumerator.MoveNext())
            {
                IFilterInterpolator interpolator = interpolatorsEnumerator.Current as IFilterInterpolator;

                interpolator.SetZoneSize(zoneSize);
                interpolator.Interpolate(stepCalFilterTable);
            }
        }

        public double CreateCoeffs(StepCalComplexResult[] stepCalFilterTable, List<int> measuredStates, double Fs)
        {
            // Refits only those interpolators whose inputs and outputs were all measured, because
            // fitting compares interpolated values against measured ones. The result is the
            // largest error among the refits. If nothing was refit, the stored error is returned
            // unchanged.
            bool alignDataUpdated = false;
            double maxError = 0;

            int zoneSize = stepCalFilterTable.Length / m_zones;
            IEnumerator interpolatorsEnumerator = m_interpolators.GetEnumerator();
            while (interpolatorsEnumerator.MoveNext())
            {
                IFilterInterpolator interpolator = interpolatorsEnumerator.Current as IFilterInterpolator;

                interpolator.SetZoneSize(zoneSize);
                List<int> requiredStates = interpolator.GetCoeffGenStates();

                // Every state the fit reads must be in measuredStates; a single missing state
                // skips this interpolator.
                bool allAvailable = true;
                for (int i = 0; i < requiredStates.Count; i++)
                {
                    if (!measuredStates.Contains(requiredStates[i]))
                    {
                        allAvailable = false;
                        break;
                    }
                }

                if (allAvailable)
                {
                    maxError = Math.Max(interpolator.CreateCoeffs(stepCalFilterTable, Fs), maxError);
                    alignDataUpdated = true;
                }
            }

            // Any refit restamps today's date and stores the new maximum error. The interpolators
            // have already written their own blocks; Update is then called on the file after these
            // header writes.
            if (alignDataUpdated)
            {
                // update the date stamp
                DateTime today = DateTime.Today;
                m_timeStampYear = today.Year;
                m_timeStampMonth = today.Month;
                m_timeStampDay = today.Day;
                m_maxError = maxError;

                BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile(m_CalTable) as BasicCalFile;
                calFile[CalFileHeader.TimeStampYear] = m_timeStampYear;
                calFile[CalFileHeader.TimeStampMonth] = m_timeStampMonth;
                calFile[CalFileHeader.TimeStampDay] = m_timeStampDay;
                calFile[CalFileHeader.MaxError] = m_maxError;
                ((BaseCalFile)calFile).Update();
            }

            return m_maxError;
        }

        // returns true if filter is healthy relative to the error budget
        public bool CheckTestStates(StepCalComplexResult[] stepCalFilterTable, double Fs)
        {
            // With checking on, each interpolator checks its test state against the present
            // coefficients. The largest error is compared to the budget, and an error equal to the
            // budget still counts as healthy. The method returns true when the budget is zero or
            // less.
            bool healthy = true;
            if (m_errorBudget > 0)
            {
                double maxError = 0;
                int zoneSize = stepCalFilterTable.Length / m_zones;
                IEnumerator interpolatorsEnumerator = m_interpolators.GetEnumerator();
                while (interpolatorsEnumerator.MoveNext())
                {
                    IFilterInterpolator interpolator = interpolatorsEnumerator.Current as IFilterInterpolator;

                    interpolator.SetZoneSize(zoneSize);
                    maxError = Math.Max(interpolator.CheckTestStates(stepCalFilterTable, Fs), maxError);
                }

                // The stored error only grows here, and the header item is written to match.
                if (maxError > m_maxError)
                {
                    m_maxError = maxError;

                    BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile(m_CalTable) as BasicCalFile;
                    calFile[CalFileHeader.MaxError] = m_maxError;
                }
                healthy = maxError <= m_errorBudget;
            }

            return healthy;
        }

        #endregion

        #region Cal File Updated Event Handler

        private void CalFileChanged(object sender, CalFileChangedEventArgs e)
        {
            // Adapts the single-item event to the array form of CalFileItemChanged.
            int[] indices = new int[1];
            double[] values = new double[1];
            indices[0] = e.Index;
            values[0] = e.Value;

            CalFileItemChanged(indices, values);
        }

        private void CalFileItemChanged(int[] indices, double[] values)
        {
            // Mirrors header edits into the fields, so changes made through the cal file take
            // effect without another Init. Indices that match no header case, such as interpolator
            // data, are ignored.
            for (int i = 0; i < indices.Length; i++)
            {
                switch (indices[i])
                {
                    case CalFileHeader.TimeStampYear:
                        m_timeStampYear = (int)values[i];
                        break;
                    case CalFileHeader.TimeStampMonth:
                        m_timeStampMonth = (int)values[i];
                        break;
                    case CalFileHeader.TimeStampDay:
                        m_timeStampDay = (int)values[i];
                        break;
                    case CalFileHeader.TimeIntervalDays:
                        m_timeInterval = TimeSpan.FromDays(values[i]);
                        break;

                    case CalFileHeader.NumberOfInterpolators:
                        // A new interpolator count rebuilds every interpolator from the file, the
                        // same way Init does but with the count from the event. The entries and
                        // data blocks in the file are read as they stand at this point.
                        BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile(m_CalTable) as BasicCalFile;

                        m_valid = false;
                        int numInterpolators = (int)values[i];
                        m_interpolators = new IFilterInterpolator[numInterpolators];
                        int index = CalFileHeader.FirstInterpolatorEntry;
                        int tableIndex = index + (m_interpolators.Length * 4);

                        for (int j = 0; j < m_interpolators.Length; j++)
                        {
                            InterpolateType type = (InterpolateType)(int)calFile[index];
                            switch (type)
                            {
                                case InterpolateType.Linear:
                                    m_interpolators[j] = new FilterLinearInterpolator(m_CalTable, ref tableIndex);
                                    break;
                                case InterpolateType.Ratio:
                                    m_interpolators[j] = new FilterRatioInterpolator(m_CalTable, ref tableIndex);
                                    break;
                                default:
                                    throw new Exception(string.Format(
                                        "FilterInterpolatorManager: encountered an unknown filter type.  Cal file-{0} maybe corrupted.",
                                        m_CalTable));
                            }

                            index += 4;
                        }

                        m_valid = true;
                        break;

                    case CalFileHeader.MaxError:
                        m_maxError = values[i];
                        break;
                    case CalFileHeader.ErrorBudget:
                        m_errorBudget = values[i];
                        break;

                    case CalFileHeader.Zones:
                        // Changing the zone count changes the zone size that later calls pass to
                        // the interpolators.
                        m_zones = (int)values[i];
                        break;
                    case CalFileHeader.HighestSNRZone:
                        m_highestSNRZone = (int)values[i];
                        break;
                    case CalFileHeader.HighestSNROffset:
                        m_highestSNROffset = (int)values[i];
                        break;
                    case CalFileHeader.AverageAdjust:
                        m_averageAdjust = (int)values[i];
                        break;
                }
            }
        }

        #endregion
    }
}
