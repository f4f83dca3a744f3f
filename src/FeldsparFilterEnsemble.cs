using System;
using System.Collections.Generic;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using HWFilter = Agilent.CommonBaseband.HWControl.Filter;

namespace HADS
{
	// Matches the Feldspar hardware filter logic exactly - allows us to predict what
	// filters the Feldspar will apply for a given configuration, plus limit the filter
	// length to maximum allowed by the hardware.
	public class FeldsparFilterEnsemble
	{
		/// <summary>
		/// Filters are combined in list order, and the first one sets the starting delay, tap count
		/// and mode.
		/// </summary>
		private List<IFilterSpec> m_filters;
        /// <summary>
        /// Filters added since the last Reset. CalculateFilter removes any filter in m_filters that
        /// is not listed here.
        /// </summary>
        private List<IFilterSpec> m_filterCheckList;   // For filters that must used, as reported by the channel...
		private CustomFilterSpec m_custom;
		private StandardFilterSpec m_standard;
		private CustomFilterSpec m_lastFilterSpec;
		/// <summary>
		/// Coefficient buffer shared by the combined result and by LimitTaps, holding up to 512
		/// values, which is 256 complex taps stored as pairs.
		/// </summary>
		private double[] m_lastFilter;
		private bool m_stale;
		/// <summary>
		/// Set by Reset and cleared by SetImplemented. AddFilterSpec and CalculateFilter throw
		/// while it is false.
		/// </summary>
		private bool m_resetCalled;

		private object m_implemented;
		private object m_lastImplemented;

		public FeldsparFilterEnsemble()
		{
			m_filters = new List<IFilterSpec>();
            m_filterCheckList = new List<IFilterSpec>();

			m_stale = false;
			m_implemented = null;
			m_lastImplemented = null;

			m_lastFilterSpec = new CustomFilterSpec();
			m_lastFilter = new double[MaxChannelFilterSize];
			m_lastFilterSpec.Coef = m_lastFilter;

			m_custom = new CustomFilterSpec();
			// Sized for the largest filter. CopyTo overflows if coefs holds more than 512 values.
			m_custom.Coef = new double[MaxChannelFilterSize];

			m_standard = new StandardFilterSpec();
		}

		public CustomFilterSpec Filter
		{
			get
			{
				// This is the same object the next calculation overwrites, so callers see later
				// changes to it.
				return m_lastFilterSpec;
			}
		}

		public void SetChannelSettings(double alpha, double bw, ChannelFilterShapeEnum shape, int tapCount, HWFilter.FilterModes mode, double delay, double[] coefs)
		{
			// Reset must come first. Otherwise AddFilterSpec throws for a filter not yet in the
			// ensemble.
			Reset();
			AddChannelSettings(alpha, bw, shape, tapCount, mode, delay, coefs);
		}

		public void AddChannelSettings(double alpha, double bw, ChannelFilterShapeEnum shape, int tapCount, HWFilter.FilterModes mode, double delay, double[] coefs)
		{
			if (shape != ChannelFilterShapeEnum.none)
			{
				if (shape == ChannelFilterShapeEnum.custom)
				{
					// The same m_custom or m_standard instance is always reused, so there is at
					// most one custom and one standard filter, and changing a setting updates it
					// in place.
					bool changed = !Equals(m_custom, mode, tapCount, delay, coefs);
					if (changed)
					{
						m_custom.Mode = mode;
						m_custom.TapCount = tapCount;
						m_custom.Delay = delay;
						coefs.CopyTo(m_custom.Coef, 0);
					}
					AddFilterSpec(m_custom, changed);
				}
				else
				{
					HWFilter.FilterShapes myShape = GetFilterShapeSetting(shape);
					bool changed = !Equals(m_standard, alpha, bw, myShape, tapCount, mode);
					if (changed)
					{
						m_standard.Alpha = alpha;
						m_standard.Bandwidth = bw;
						// Centre tap of a symmetric filter, for example 31 taps gives a delay of
						// 15 and 32 taps gives a delay of 16.
						m_standard.Delay = Math.Ceiling((tapCount - 1d) / 2d);
						m_standard.Shape = myShape;
						m_standard.TapCount = tapCount;
						m_standard.Mode = mode;
					}
					AddFilterSpec(m_standard, changed);
				}
			}
		}

		public void AddFilterSpec(IFilterSpec filter, bool changed)
		{
			if (filter != null)
			{
				if (!m_filters.Contains(filter))
				{
		            if (!m_resetCalled)
		            {
			            //  This would corrupt the persistant list of filters
			            //  in the Acq.  The Acq will hold onto old filters AND
			            //  the new filters, never removing the old filters.
			            throw new FeldsparFilterEnsembleException("FeldsparFilterEnsemble::AddFilterSpec -- Reset the filter ensemble before you add a filter spec, or else your filter will become corrupt.");
					}

                	m_filters.Add(filter);
					// A newly added filter always forces the combined filter to be recomputed.
					changed = true;
				}

				if (changed)
				{
					m_stale = true;
					// Clearing the last implemented value makes NeverBeenImplemented report true,
					// so the new filter gets sent again.
					m_lastImplemented = null;
				}

				if (!m_filterCheckList.Contains(filter))
				{
					m_filterCheckList.Add(filter);
				}

			}
		}

		public void Invalidate()
		{
			m_stale = true;
			m_lastImplemented = null;
		}

		public CustomFilterSpec CalculateFilter()
		{
			if (m_resetCalled == false)
			{
				// There is a problem with FeldsparFilterEnsemble when state persists past reset,
				//  but filters re-added to ensemble -- therefore, force a reset in the setup
				//  function either here or in the channel.cs.  One way to blow this up...
				//   set narrowest channel filter alphaLimit = 0.4
				//   set NQ filer filterShape = raised_cosine; filterAlpha = 0.3; filterModVelocity = 4.2
				//   Take the corrupt filter in this case and put into exp.fil of the Acq, then run
				//   an acquisition through yourself; vs not persisting the Acq.
				throw new FeldsparFilterEnsembleException("FeldsparFilterEnsemble::CalculateFilter -- Reset the filter ensemble before you call calculate filter, or else your filters will become corrupt.");
			}

			// remove all the filters that were not accounted for...
			if (m_filters.Count > 0) // guarantee there are filters
			{
				List<IFilterSpec> removeFilters = new List<IFilterSpec>();
				for (int i = 0; i < m_filters.Count; i++)
				{
				   if(!m_filterCheckList.Contains( m_filters[i] ))
				   {
					  removeFilters.Add( m_filters[i] );
				   }
				}

				for (int i = 0; i < removeFilters.Count; i++)
				{
					RemoveFilterSpec( removeFilters[i] );
				}
			}

			// The tap limit applies to the combined filter, not to each filter on its own.
			return LimitTaps(CombineEnsemble(), MaxChannelFilterTaps);
		}

		public void Reset()
		{
			// Keeps the previous owner so NeverBeenImplemented can tell whether the same value
			// implements it again.
			m_lastImplemented = m_implemented;
			m_implemented = null;
            m_filterCheckList.Clear();
			m_resetCalled = true;
		}

		public bool CanBeImplemented(object value)
		{
			// True when no value has implemented the ensemble since Reset, or the same value
			// already has.
			return ((m_implemented == value) || (m_implemented == null));
		}

		public bool NeverBeenImplemented()
		{
			return ((m_lastImplemented == null) || (m_lastImplemented != m_implemented));
		}

		public void SetImplemented(bool set, object value)
		{
			if (set)
			{
				// Called before the reset flag is cleared, because it throws unless Reset has run
				// first.
				CalculateFilter();
				m_implemented = value;
				m_resetCalled = false;
			}
		} 

		public static HWFilter.FilterShapes GetFilterShapeSetting(ChannelFilterShapeEnum arg)
		{
			HWFilter.FilterShapes filterShape = HWFilter.FilterShapes.FLAT;//default;
			switch (arg)
			{
				case ChannelFilterShapeEnum.custom:         //"custom"
					filterShape = HWFilter.FilterShapes.ARB;
					break;
				case ChannelFilterShapeEnum.flat:           //"flat"
					filterShape = HWFilter.FilterShapes.FLAT;
					break;
				case ChannelFilterShapeEnum.gaussian:       //"gaussian"
					filterShape = HWFilter.FilterShapes.GAUSSIAN;
					break;
				case ChannelFilterShapeEnum.rootRaisedCosine://"rootRaisedCosine"
					filterShape = HWFilter.FilterShapes.ROOT_RAISED_COSINE;
					break;
				case ChannelFilterShapeEnum.raisedCosine:   //"raisedCosine"
					filterShape = HWFilter.FilterShapes.RAISED_COSINE;
					break;
				case ChannelFilterShapeEnum.rectangular:    //"rectangular"
					filterShape = HWFilter.FilterShapes.RECTANGULAR;
					break;
				case ChannelFilterShapeEnum.kaiser:         //"kaiser"
					filterShape = HWFilter.FilterShapes.KAISER;
					break;
				case ChannelFilterShapeEnum.none:           //"none":
				default:
					filterShape = HWFilter.FilterShapes.FLAT;
					break;
			}
			return filterShape;
		}
		private void RemoveFilterSpec(IFilterSpec filter)
		{
			if ((filter != null) && (m_filters.Contains(filter)))
			{
				m_filters.Remove(filter);
				m_stale = true;
				m_lastImplemented = null;
			}
		}

		private static bool Equals(CustomFilterSpec filter, HWFilter.FilterModes mode, int tapCount, double delay, double[] coef)
		{
			bool equal = (((filter.Mode == mode) && (filter.TapCount == tapCount)) && (filter.Delay == delay));
			if (equal)
			{
				// only need to compare real part when in real mode
				int count = tapCount * ((mode == HWFilter.FilterModes.COMPLEX) ? 2 : 1);
				for (int i = 0; i < count; i++)
				{
					if (filter.Coef[i] != coef[i])
					{
						equal = false;
						break;
					}
				}
			}
			return equal;
		}

		private static bool Equals(StandardFilterSpec filter,
			double alpha,
			double bw,
			HWFilter.FilterShapes shape,
			int tapCount,
			HWFilter.FilterModes mode)
		{
			bool equal = ((filter.Alpha == alpha) && (filter.Bandwidth == bw) && (filter.Shape == shape) && (filter.TapCount == tapCount) && (filter.Mode == mode));
			return equal;
		}

		private CustomFilterSpec CombineEnsemble()
		{
			if (m_stale)
			{
				// With no filters, the result has zero taps and keeps its stale delay and
				// coefficients.
				m_lastFilterSpec.TapCount = 0;
				if (m_filters.Count > 0)
				{
					m_lastFilterSpec.Delay = m_filters[0].Delay;
					m_lastFilterSpec.TapCount = m_filters[0].TapCount;
					m_lastFilterSpec.Mode = m_filters[0].Mode;
					Array.Clear(m_lastFilter, 0, MaxChannelFilterSize);
					m_filters[0].GetTimeCoef(m_lastFilter);
					m_lastFilterSpec.Coef = m_lastFilter;

					for (int i = 1; i < m_filters.Count; i++)
					{
						// Combine may hand back a new spec object, so m_lastFilterSpec can stop
						// referring to m_lastFilter after the first combine.
						m_lastFilterSpec = HWFilter.Combine(m_lastFilterSpec, m_filters[i]);
					}
				}
				m_stale = false;
			}
			return m_lastFilterSpec;
		}

		private CustomFilterSpec LimitTaps(CustomFilterSpec filter, int maxTaps)
		{
			if ((filter != null) && (filter.TapCount > maxTaps))
			{
				// Keeps a window of maxTaps taps centred on the delay. For example, with 400 taps,
				// a delay of 200 and a limit of 256, it keeps taps 72 to 327 and the new delay
				// becomes 128.
				int firstTap = Math.Max(0, (int)filter.Delay - ((maxTaps + 1) >> 1));
				int lastTap = Math.Min(filter.TapCount, firstTap + maxTaps);
				int taps = lastTap - firstTap;
				double delay = filter.Delay - firstTap;

				if (filter.Mode != HWFilter.FilterModes.REAL)
				{
					// Complex coefficients are stored as interleaved pairs, so the tap indices are
					// doubled into array indices.
					firstTap <<= 1;
					lastTap <<= 1;
				}

				double[] filterCoef = filter.Coef; 
				double[] lastFilter = m_lastFilter;
				for(int i = 0, j = firstTap; j < lastTap; ++i, ++j)
				{
					// Copying forward within the same buffer is safe because the write index i
					// never passes the read index j.
					lastFilter[i] = filterCoef[j];
				}
				filter.Coef = lastFilter;
				filter.TapCount = taps;
				filter.Delay = delay;
			}
			return filter;
		}

		private const int MaxChannelFilterTaps = 256;
		private const int MaxChannelFilterSize = 512;
	}

	//This exception is used to report various error reproducing
	//the Feldspar Filter implementation in terms of the various
	//filter parameters.
	public class FeldsparFilterEnsembleException : Exception
	{
		public FeldsparFilterEnsembleException(string msg)
			: base(msg)
		{
		}
	}
}
