/*
 * Keeps the input filter settings for two channels and tracks, per channel, whether anything
 * changed since the caller last cleared the stale flag. Every setter ignores a channel index of 2
 * or more and marks the channel stale only when the new value differs from the stored one. Getters
 * return a fixed default for such an index. A typical cycle reads GetStale, applies the settings,
 * then calls SetStale with false.
 */
namespace HADS
{
    using System;
    using static Agilent.CommonBaseband.HWControl.Filter;

    public class ReceiverInputFilter
    {
        /// <summary>
        /// One entry per channel, all filled in the constructor, so no entry is null.
        /// </summary>
        private ReceiverInputFilterSetting[] settings;

        public ReceiverInputFilter()
        {
            // create default structure for each possible channel (again this assumes 
            // the max number of channels is 2, if that changes this needs to change).
            this.settings = new ReceiverInputFilterSetting[2];
            for (int i = 0; i < this.settings.Length; i++)
            {
                this.settings[i] = new ReceiverInputFilterSetting();
                // New channels start stale, so the first check reports every channel as needing to
                // be applied.
                this.settings[i].stale = true;
            }
        }

        public void SetShape(uint channel, FilterShapes shape)
        {
            if (channel < this.settings.Length)
            {
                // Equal values leave the stale flag untouched, so re-sending the same shape does
                // not trigger a reapply.
                if (this.settings[channel].shape != shape)
                {
                    this.settings[channel].stale = true;
                    this.settings[channel].shape = shape;
                }
            }
        }

        public FilterShapes GetShape(uint channel)
        {
            if (channel < this.settings.Length)
            {
                return this.settings[channel].shape;
            }

            // Out-of-range channels report no shape, which also makes GetOn false for them.
            return FilterShapes.FilterShapeNone;
        }

        public void SetMode(uint channel, FilterModes mode)
        {
            if (channel < this.settings.Length)
            {
                if (this.settings[channel].mode != mode)
                {
                    this.settings[channel].stale = true;
                    this.settings[channel].mode = mode;
                }
            }
        }

        public FilterModes GetMode(uint channel)
        {
            if (channel < this.settings.Length)
            {
                return this.settings[channel].mode;
            }

            return FilterModes.FilterModeBypass;
        }

        public void SetAlpha(uint channel, double alpha)
        {
            if (channel < this.settings.Length)
            {
                // Doubles are compared with !=, so any difference in value, however small, marks
                // the channel stale.
                if (this.settings[channel].alpha != alpha)
                {
                    this.settings[channel].stale = true;
                    this.settings[channel].alpha = alpha;
                }
            }
        }

        public double GetAlpha(uint channel)
        {
            if (channel < this.settings.Length)
            {
                return this.settings[channel].alpha;
            }

            return 0;
        }

        public void SetBandwidth(uint channel, double bandwidth)
        {
            if (channel < this.settings.Length)
            {
                if (this.settings[channel].bandwidth != bandwidth)
                {
                    this.settings[channel].stale = true;
                    this.settings[channel].bandwidth = bandwidth;
                }
            }
        }

        public double GetBandwidth(uint channel)
        {
            if (channel < this.settings.Length)
            {
                return this.settings[channel].bandwidth;
            }

            return 0;
        }

        public void SetDelay(uint channel, double delay)
        {
            if (channel < this.settings.Length)
            {
                if (this.settings[channel].delay != delay)
                {
                    this.settings[channel].stale = true;
                    this.settings[channel].delay = delay;
                }
            }
        }

        public double GetDelay(uint channel)
        {
            if (channel < this.settings.Length)
            {
                return this.settings[channel].delay;
            }

            return 0;
        }

        public void SetTapCount(uint channel, int tapCount)
        {
            if (channel < this.settings.Length)
            {
                if (this.settings[channel].tapCount != tapCount)
                {
                    this.settings[channel].stale = true;
                    this.settings[channel].tapCount = tapCount;
                }
            }
        }

        public int GetTapCount(uint channel)
        {
            if (channel < this.settings.Length)
            {
                return this.settings[channel].tapCount;
            }

            return 0;
        }



        /// <summary>
        /// taps must not be null. When its length differs from the stored array, TapsChanged first
        /// allocates a new array of the new length, and Array.Copy then fills it.
        /// </summary>
        public void SetTaps(uint channel, double[] taps)
        {
            if (channel < this.settings.Length)
            {
                if (this.TapsChanged(channel, taps))
                {
                    Array.Copy(taps, this.settings[channel].taps, taps.Length);
                    this.settings[channel].stale = true;
                }
            }
        }

        public double[] GetTaps(uint channel)
        {
            if (channel < this.settings.Length)
            {
                // Returns the stored array itself, which is null until the first SetTaps; edits
                // made through it do not mark the channel stale.
                return this.settings[channel].taps;
            }

            return new double[0];
        }

        public bool GetOn(uint channel)
        {
            // A channel counts as on whenever its shape is anything but none, whatever its mode.
            return (channel < this.settings.Length) && (this.settings[channel].shape != FilterShapes.FilterShapeNone);
        }

        /// <summary>
        /// Passing false here is the only way the flag returns to false; the constructor and the
        /// setters only ever set it to true.
        /// </summary>
        public void SetStale(uint channel, bool stale)
        {
            if (channel < this.settings.Length)
            {
                this.settings[channel].stale = stale;
            }
        }

        public bool GetStale(uint channel)
        {
            return (channel < this.settings.Length) && this.settings[channel].stale;
        }

        /// <summary>
        /// Besides answering, this allocates a fresh array when the stored one is missing or of a
        /// different length, and SetTaps relies on that before copying.
        /// </summary>
        private bool TapsChanged(uint channel, double[] taps)
        {
            if ((this.settings[channel].taps == null) || !(this.settings[channel].taps.Length == taps.Length))
            {
                this.settings[channel].taps = new double[taps.Length];
                return true;
            }

            for (int i = 0; i < taps.Length; i++)
            {
                if (this.settings[channel].taps[i] != taps[i])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Plain field holder; fields other than stale keep their default values until a setter
        /// changes them.
        /// </summary>
        private class ReceiverInputFilterSetting
        {
            #region input filter settings
            public bool stale;
            public FilterShapes shape;
            public FilterModes mode;
            public double alpha;
            public double bandwidth;
            public double delay;
            public double[] taps;
            public int tapCount;
            #endregion

        }
    }
}
