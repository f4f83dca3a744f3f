using Agilent.Physics;

namespace HADS.Manzanita
{
    /// <summary>
    /// Implements an asynchronous test point bus. Test point busses are used to multiplex 
    /// information from internal hardware to Manzanita's testpoints, allowing external observation.
    /// </summary>
    public class ManzanitaTestPoint : LogicalMeasHW
    {
        /// <summary>
        /// Each test bus has its own select latch, and ml_SliceTestSelect picks the slice.
        /// SafeState writes zero to all seven.
        /// </summary>
        public ManagedLatch ml_TestControlA1;
        public ManagedLatch ml_TestControlA2;
        public ManagedLatch ml_TestControlA3;
        public ManagedLatch ml_TestControlX1;
        public ManagedLatch ml_TestControlX2;
        public ManagedLatch ml_TestControlX3;
        public ManagedLatch ml_SliceTestSelect;

        Aif255DualVoltmeter m_DualVoltmeter;
        public Aif255DualVoltmeter DualVoltmeter { get { return m_DualVoltmeter; } }

        public ManzanitaTestPoint()
        {
        }

        /// <summary>
        /// The voltmeter is looked up by name, and the "as" cast gives null if the registered item
        /// is another type. All latches must be bound before Read, Query or SafeState touch them.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_DualVoltmeter = hwMgr.GetHardware("Aif255DualVoltmeter") as Aif255DualVoltmeter;

            ml_TestControlA1.Bind(hwMgr);
            ml_TestControlA2.Bind(hwMgr);
            ml_TestControlA3.Bind(hwMgr);
            ml_TestControlX1.Bind(hwMgr);
            ml_TestControlX2.Bind(hwMgr);
            ml_TestControlX3.Bind(hwMgr);
            ml_SliceTestSelect.Bind(hwMgr);
        }

        /// <summary>
        /// Reads the A1 Test point by selecting the appropriate value for the TEST point bus.
        /// </summary>
        public void Read(ManzanitaVoltageTestSelectA1 testPoint, byte averages, out double positiveVoltmeter, out double negativeVoltmeter)
        {
            // The A buses pass the enum value to the latch as it is, with a fixed slice argument
            // of 8. Query turns that into the slice mask 1 << 7 = 0x80.
            Query(ml_TestControlA1, (ulong)testPoint, 8, Aif255DualVoltmeterMux.vTestA1, averages, out positiveVoltmeter, out negativeVoltmeter);
        }

        /// <summary>
        /// Reads the A2 Test point by selecting the appropriate value for the TEST point bus.
        /// </summary>
        public void Read(ManzanitaVoltageTestSelectA2 testPoint, byte averages, out double positiveVoltmeter, out double negativeVoltmeter)
        {
            Query(ml_TestControlA2, (ulong)testPoint, 8, Aif255DualVoltmeterMux.vTestA2, averages, out positiveVoltmeter, out negativeVoltmeter);
        }

        /// <summary>
        /// Reads the A3 Test point by selecting the appropriate value for the TEST point bus.
        /// </summary>
        public void Read(ManzanitaVoltageTestSelectA3 testPoint, byte averages, out double positiveVoltmeter, out double negativeVoltmeter)
        {
            Query(ml_TestControlA3, (ulong)testPoint, 8, Aif255DualVoltmeterMux.vTestA3, averages, out positiveVoltmeter, out negativeVoltmeter);
        }

        /// <summary>
        /// Reads the X1 Test point by selecting the appropriate value for the TEST point bus.
        /// </summary>
        public void Read(ManzanitaVoltageTestSelectX1 testPoint, byte averages, byte slice, out double positiveVoltmeter, out double negativeVoltmeter)
        {
            // X1 selects are one-hot: enum value n sets bit n-1, so 3 gives 0x4. None writes 0,
            // which deselects every X1 point.
            ulong testPointLatchValue = testPoint != ManzanitaVoltageTestSelectX1.None ? (ulong)(1 << ((int)testPoint - 1)) : 0;
            Query(ml_TestControlX1, testPointLatchValue, slice, Aif255DualVoltmeterMux.vTestX1, averages, out positiveVoltmeter, out negativeVoltmeter);
        }

        /// <summary>
        /// Reads the X2 Test point by selecting the appropriate value for the TEST point bus.
        /// </summary>
        public void Read(ManzanitaVoltageTestSelectX2 testPoint, byte averages, byte slice, out double positiveVoltmeter, out double negativeVoltmeter)
        {
            // Unlike X1 and X3, X2 writes the enum value to the latch unchanged.
            Query(ml_TestControlX2, (ulong)testPoint, slice, Aif255DualVoltmeterMux.vTestX2, averages, out positiveVoltmeter, out negativeVoltmeter);
        }

        /// <summary>
        /// Reads the Test point by selecting the appropriate value for the TEST point bus.
        /// </summary>
        public void Read(ManzanitaVoltageTestSelectX3 testPoint, byte averages, byte slice, out double positiveVoltmeter, out double negativeVoltmeter)
        {
            // Same one-hot mapping as X1, with the shift done on a ulong. For example, value 5
            // gives 0x10, and None gives 0.
            ulong testPointLatchValue = 1;
            if (testPoint != ManzanitaVoltageTestSelectX3.None)
            {
                testPointLatchValue <<= ((int)testPoint - 1);
            }
            else
            {
                testPointLatchValue = 0;
            }
            Query(ml_TestControlX3, testPointLatchValue, slice, Aif255DualVoltmeterMux.vTestX3, averages, out positiveVoltmeter, out negativeVoltmeter);
        }

        /// <summary>
        /// Selects the voltmeter mux, the slice and the test point, then reads both voltmeter
        /// channels. Slice 1..8 maps to the mask bit slice-1, so slice 3 gives 0x04. Slice 0 maps
        /// to the literal 8.
        /// </summary>
        public void Query(ManagedLatch testBusLatch, ulong testPoint, byte slice, Aif255DualVoltmeterMux muxsetting, byte averages, out double positiveVoltmeter, out double negativeVoltmeter)
        {
            byte voltMeteraSlice = (slice > 0) ? (byte)(1 << (slice - 1)) : (byte)8;
            // Changing the mux first clears every test bus, so no earlier selection stays driven
            // on the new mux input.
            if (m_DualVoltmeter.Mux != muxsetting)
            {
                SafeState();
                m_DualVoltmeter.Mux = muxsetting;
            }
            byte currentSlice = 0;
            // The current latch states are read back so the slice and test-point writes are
            // skipped when nothing has changed.
            ml_SliceTestSelect.Get(ref currentSlice);
            ulong currentTestPoint = 0;
            testBusLatch.Get(ref currentTestPoint);
            m_DualVoltmeter.Averages = averages;
            // After a new selection, one reading is taken and then overwritten by the read below.
            // The returned value therefore always comes from the second conversion on the new
            // path.
            if (currentTestPoint != testPoint || currentSlice != voltMeteraSlice)
            {
                ml_SliceTestSelect.Set(voltMeteraSlice);
                testBusLatch.Set(testPoint);
                m_DualVoltmeter.Read(out positiveVoltmeter, out negativeVoltmeter);
            }
            m_DualVoltmeter.Read(out positiveVoltmeter, out negativeVoltmeter);
        }

        /// <summary>
        /// Deselects every test point on all buses and clears the slice select.
        /// </summary>
        public void SafeState()
        {
            ml_TestControlA1.Set(0ul);
            ml_TestControlA2.Set(0ul);
            ml_TestControlA3.Set(0ul);
            ml_TestControlX1.Set(0ul);
            ml_TestControlX2.Set(0ul);
            ml_TestControlX3.Set(0ul);
            ml_SliceTestSelect.Set(0);
        }

        /// <summary>
        /// Alignment runs with every test bus cleared, so no test point is connected to the
        /// voltmeter inputs.
        /// </summary>
        public void AlignDualVoltMeter(byte average)
        {
            SafeState();
            m_DualVoltmeter.Align(average);
        }
    }

}
