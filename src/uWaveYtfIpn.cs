/*
 * Extends a YTF logical device with hardware latches for bandpass filter compensation, delta-sigma
 * enable and three settling-time values. Each property keeps a cached value. A read refreshes it
 * from its latch only when ReadLatchValue is set and the latch is bound. A write reaches the latch
 * only when the value differs from the cache or m_sync forces it. Bind must run before Init, since
 * writes to unbound latches are dropped.
 */
using System;
using Agilent.PhysicsServices;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics.NativeWrapper;

namespace HADS
{
    /// <summary>Logical hardware that controls a driftable YTF</summary>
    public class uWaveYtfIpn : uWaveYtf
    {
        private bool m_BfcEnable;
        private bool m_DeltaSigmaEnable;
        public ManagedLatch YtfBfcEnableLatch;
        public ManagedLatch YtfDeltaSigmaEnableLatch;
        public ManagedLatch YtfBfcSettlingAccuracyModeLatch;
        public ManagedLatch YtfBfcSettlingNormalModeLatch;
        public ManagedLatch YtfBfcSettlingAlignmentModeLatch;

        public bool DeltaSigmaEnable {
            get {
                if (ReadLatchValue && YtfDeltaSigmaEnableLatch != null && YtfDeltaSigmaEnableLatch.Bound) {
                    // Starts from enabled, so any latch value except 0 reads as true.
                    int enable = 1;
                    m_DeltaSigmaEnable = true;
                    YtfDeltaSigmaEnableLatch.Get(ref enable);
                    if (enable == 0) m_DeltaSigmaEnable = false;
                }
                return m_DeltaSigmaEnable;
            }
            set {
                // If the latch is unbound the write is dropped and the cache keeps its old value,
                // so a later read does not reflect the request.
                if (value != m_DeltaSigmaEnable || m_sync) {
                    if (YtfDeltaSigmaEnableLatch != null && YtfDeltaSigmaEnableLatch.Bound) {
                        int enable = 0;
                        if (value) enable = 1;
                        YtfDeltaSigmaEnableLatch.Set(enable);
                        m_DeltaSigmaEnable = value;
                    }
                }
            }
        }

        public override int BfcSettlingAccuracyMode {
            get {
                if (ReadLatchValue && YtfBfcSettlingAccuracyModeLatch != null && YtfBfcSettlingAccuracyModeLatch.Bound) {
                    uint latchVal = 0;
                    YtfBfcSettlingAccuracyModeLatch.Get(ref latchVal);
                    // Each latch count equals 25600e-9 * 1000 = 0.0256 property units, truncated
                    // toward zero: a latch value of 1000 gives 25.6, stored as 25.
                    m_YtfBfcSettlingAccuracyMode = (int)(Convert.ToInt32(latchVal) * 25600.0 * 1e-09 * 1000.0);
                }
                return m_YtfBfcSettlingAccuracyMode;
            }
            set {
                if (value != m_YtfBfcSettlingAccuracyMode || m_sync) {
                    if (YtfBfcSettlingAccuracyModeLatch != null && YtfBfcSettlingAccuracyModeLatch.Bound) {
                        // Inverse of the read conversion, rounded to the nearest count. A value of
                        // 25 becomes 976.5625 and is written as 977, which reads back as 25. A
                        // negative value makes Convert.ToUInt32 throw OverflowException.
                        uint latchVal = Convert.ToUInt32((value * 0.001) / (25600.0 * 1e-09));
                        YtfBfcSettlingAccuracyModeLatch.Set(latchVal);
                        m_YtfBfcSettlingAccuracyMode = value;
                    }
                }
            }
        }

        public override int BfcSettlingNormalMode {
            get {
                if (ReadLatchValue && YtfBfcSettlingNormalModeLatch != null && YtfBfcSettlingNormalModeLatch.Bound) {
                    uint latchVal = 0;
                    YtfBfcSettlingNormalModeLatch.Get(ref latchVal);
                    // Same 0.0256-per-count conversion as the accuracy-mode setting.
                    m_YtfBfcSettlingNormalMode = (int)(Convert.ToInt32(latchVal) * 25600.0 * 1e-09 * 1000.0);
                }
                return m_YtfBfcSettlingNormalMode;
            }
            set {
                if (value != m_YtfBfcSettlingNormalMode || m_sync) {
                    if (YtfBfcSettlingNormalModeLatch != null && YtfBfcSettlingNormalModeLatch.Bound) {
                        // Same rounding to the nearest count as the accuracy-mode setter.
                        uint latchVal = Convert.ToUInt32((value * 0.001) / (25600.0 * 1e-09));
                        YtfBfcSettlingNormalModeLatch.Set(latchVal);
                        m_YtfBfcSettlingNormalMode = value;
                    }
                }
            }
        }

        public override int BfcSettlingAlignmentMode {
            get {
                if (ReadLatchValue && YtfBfcSettlingAlignmentModeLatch != null && YtfBfcSettlingAlignmentModeLatch.Bound) {
                    uint latchVal = 0;
                    YtfBfcSettlingAlignmentModeLatch.Get(ref latchVal);
                    m_YtfBfcSettlingAlignmentMode = (int)(Convert.ToInt32(latchVal) * 25600.0 * 1e-09 * 1000.0);
                }
                return m_YtfBfcSettlingAlignmentMode;
            }
            set {
                if (value != m_YtfBfcSettlingAlignmentMode || m_sync) {
                    if (YtfBfcSettlingAlignmentModeLatch != null && YtfBfcSettlingAlignmentModeLatch.Bound) {
                        // Same conversion and rounding as the other two settling values.
                        uint latchVal = Convert.ToUInt32((value*0.001) / (25600.0 * 1e-09));
                        YtfBfcSettlingAlignmentModeLatch.Set(latchVal);
                        m_YtfBfcSettlingAlignmentMode = value;
                    }
                }
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // Base binding runs first, so inherited latches are ready before the thermometer
            // lookup and this class's latches.
            base.Bind(hwMgr);		// Store inherited latches

            // The as-cast leaves the thermometer null if the returned hardware is not a
            // Thermometer.
            m_YtfTherm = hwMgr.GetHardware("ByfaThermometer") as Thermometer;
            // A name containing PredictSettings returns before latch binding. That instance's
            // latches stay unbound, so every latch read and write below is skipped for it.
            if (Name.IndexOf("PredictSettings")>=0)
                return;  // Predict Settings element is just a workaround so skip bindings

            // All five latch fields must already be assigned, since they are bound without null
            // checks.
            YtfBfcEnableLatch.Bind(hwMgr);
            YtfDeltaSigmaEnableLatch.Bind(hwMgr);
            YtfBfcSettlingAccuracyModeLatch.Bind(hwMgr);
            YtfBfcSettlingNormalModeLatch.Bind(hwMgr);
            YtfBfcSettlingAlignmentModeLatch.Bind(hwMgr);
        }

        public override void Init()
        {
            base.Init();
            // Forces both enables off; setBfcEnable writes even when the cache already says false.
            setBfcEnable(false);
            DeltaSigmaEnable = false;
        }

        /// <summary> Turn ON/OFF Bandpass Filter Compensation
        /// </summary>
        protected override void setupBfc(bool bfcRequested)
        {
            if (bfcRequested) {
                setBfcEnable(true);
            } else {
                setBfcEnable(false);
            }
        }

        private bool getBfcEnable()
        {
            // Same read-back rule as DeltaSigmaEnable: unless the latch reads 0, the result is
            // true.
            if (ReadLatchValue && YtfBfcEnableLatch != null && YtfBfcEnableLatch.Bound) {
                int enable = 1;
                m_BfcEnable = true;
                YtfBfcEnableLatch.Get(ref enable);
                if (enable == 0) m_BfcEnable = false;
            }
            return m_BfcEnable;
        }

        private void setBfcEnable(bool arg)
        {
            // Unlike the property setters, this writes whenever the latch is bound, without
            // comparing against the cached value.
            if (YtfBfcEnableLatch != null && YtfBfcEnableLatch.Bound) {
                int enable = 0;
                if (arg) enable = 1;
                YtfBfcEnableLatch.Set(enable);
                m_BfcEnable = arg;
            }
        }

    }
}
