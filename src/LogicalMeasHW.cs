using System;
using System.Runtime.InteropServices;

namespace HADS
{
    /// <summary>
    /// Base of every logical hardware object. Nested parts are found by reflection over fields, so
    /// any field whose type derives from this class is pre-initialised and initialised together
    /// with its owner.
    /// </summary>
    public abstract class LogicalMeasHW : IComparable
    {
        #region Constructor Methods

        /// <summary>
        /// The singletons are fetched once per object. A new object must run Init before ReInit is
        /// ever chosen, and it counts as re-initialised until ReBindObject says otherwise.
        /// </summary>
        public LogicalMeasHW()
        {
            m_HadsErrorBuilder = Agilent.Physics.HadsErrorBuilder.Instance;
            m_HadsHardwareSettling = HadsHardwareSettling.Instance;
            m_PathModelOptions = PathModelOptions.Instance;
            m_AlignDataFactory = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance;
            bh = StatusReporter.Instance;
            m_sync = false;
            m_ReadLatchValue = false;
            m_AmInited = false;
            m_AmPreInited = false;
            m_AmReInited = true;
            m_HardwareSuffix = null;
        }
        #endregion Constructor Methods

        #region Public Fields

        public string Name;
        public string Requires;
        public bool SimulatedHardware;

        #endregion Public Fields

        #region Public Properties

        public virtual ushort ControlCodeVersion
        {
            get { return 0; }
        }

        public virtual ushort ProgramableControlCode
        {
            get { return this.ControlCodeVersion; }
        }

        public virtual bool Sync
        {
            get { return m_sync; }
            set { m_sync = value; }
        }

        public virtual bool ReadLatchValue
        {
            get { return m_ReadLatchValue; }
            set { m_ReadLatchValue = value; }
        }

        /// <summary>
        /// Text after the first underscore that follows a word run. "Mixer_2" gives "2", and a name
        /// without an underscore gives an empty string. Name must not be null, or Regex.Match
        /// throws.
        /// </summary>
        public string Suffix
        {
            get
            {
                string suffix;
                // \w also matches underscores and the prefix is greedy, so "A_B_C" splits into
                // prefix "A_B" and suffix "C".
                System.Text.RegularExpressions.Regex regEx = new System.Text.RegularExpressions.Regex(@"^(?<prefix>\w+)_(?<suffix>\w+)");
                System.Text.RegularExpressions.Match match = regEx.Match(Name);
                if (match.Success)
                    suffix = regEx.Match(Name).Result("${suffix}");
                else
                    suffix = "";
                return suffix;
            }
        }

        /// <summary>
        /// Text before the last underscore. A name without one comes back whole.
        /// </summary>
        public string BaseName
        {
            get
            {
                string baseName;
                System.Text.RegularExpressions.Regex regEx = new System.Text.RegularExpressions.Regex(@"^(?<prefix>\w+)_(?<suffix>\w+)");
                System.Text.RegularExpressions.Match match = regEx.Match(Name);
                if (match.Success)
                    baseName = match.Result("${prefix}");
                else
                    baseName = Name;
                return baseName;
            }
        }

        /// <summary>
        /// An explicitly set value wins. Setting null falls back to the suffix taken from Name.
        /// </summary>
        public string HardwareSuffix
        {
            get
            {
                if (m_HardwareSuffix == null) return Suffix;
                else return m_HardwareSuffix;
            }
            set { m_HardwareSuffix = value; }
        }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "construction")]
        public string ConstructionPolicy
        {
            get { return m_ConstructionPolicyAttribute; }
            set { m_ConstructionPolicyAttribute = value; }
        }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "customConstructor")]
        public string CustomConstructor
        {
            get { return m_CustomConstructorAttribute; }
            set { m_CustomConstructorAttribute = value; }
        }

        #endregion Public Properties

        #region Static Methods

        /// <summary>
        /// Only the first non-null array is kept, and later calls are ignored. Every element must
        /// be an ILBControl, because FlushIoBuffers casts each one.
        /// </summary>
        public static void SetILBs(LogicalMeasHW[] ILBs)
        {
            if (sm_ILBs == null)
                sm_ILBs = ILBs;
        }

        public static System.Reflection.Assembly GetAssembly()
        {
            return System.Reflection.Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// Every subscriber runs even when an earlier one throws. The failures are joined as
        /// "Method: message, " and rethrown as one exception once the loop ends. The handler is
        /// passed with null event args.
        /// </summary>
        public static void FireEvent(System.EventHandler eventHandler, object obj)
        {
            if (eventHandler != null)
            {
               // This locks on the delegate instance. A different combined delegate is a different
               // lock object.
               System.Threading.Monitor.Enter(eventHandler);
                try
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    foreach (System.EventHandler del in eventHandler.GetInvocationList())
                    {
                        try
                        {
                            del(obj, null);
                        }
                        catch (Exception ex)
                        {
                            sb.Append(del.Method.Name);
                            sb.Append(": ");
                            sb.Append(ex.Message);
                            sb.Append(", ");
                        }
                    }
                    // If any exceptions were appended to the StringBuilder, throw an 
                    // exception
                    if (sb.Length > 0) throw new Exception("LogicalMeasHW.FireEvent() - " + sb.ToString());
                }
                finally
                {
                    // Always unlock Synchronized Obj
                    System.Threading.Monitor.Exit(eventHandler);
                }
            }
        }

        #endregion Static methods

        #region Virtual Methods

        // This is a pure virtual function that must be implemented by the derived class.
        // It binds resource/interfaces to the logical hardware device.
        public abstract void Bind(HardwareManager hardwareManager);

        // Classes may implement this, in particular ManagedAttenuator and ManagedSolidStateSwitch allow
        // binding of resources/DSP paths to single LHO.
        public virtual bool ReBind(HardwareManager hardwareManager) { return false; }

        // Classes wishing to have a hardware one-time initialization need override this virtual function
        // with the implementation of the PreInit hardware initialization.
        public virtual void PreInit() { }

        // Implement this virtual function for hardware initialization
        public virtual void Init() { }

        // Implement this virtual function for hardware reinitialization
        public virtual void ReInit() { }

        // Implement this virtual function for hardware deconstruction
        public virtual void Dismiss() { }

        // Implement this virtual function for hardware shutdown
        public virtual void Shutdown() { }

        // Implement this virtual function for updating the assembly of an ILB
        public virtual void UpdateAssembly(string sourceFile) { throw new Exception("LogicalMeasHW.UpdateAssembly() - Derived class implementation does not exist"); }

        // Implement this virtual function for writing hardware cal files (databases)
        public virtual void WriteCalFile(int calFileNumber, System.Data.DataTable calFile) { throw new Exception("LogicalMeasHW.WriteCalFile() - Derived class implementation does not exist"); }
        public virtual void WriteCalFile(int calFileNumber, Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile calFile) { throw new Exception("LogicalMeasHW.WriteCalFile() - Derived class implementation does not exist"); }
        public virtual void WriteCalFile(int calFileNumber, Agilent.SAPhysics.AlignData.CalFiles.IntegerCalFile calFile) { throw new Exception("LogicalMeasHW.WriteCalFile() - Derived class implementation does not exist"); }
        public virtual void WriteCalFile(int calFileNumber, Agilent.SAPhysics.AlignData.CalFiles.FlatnessCalFile calFile) { throw new Exception("LogicalMeasHW.WriteCalFile() - Derived class implementation does not exist"); }

        // Implement this virtual function for reading hardware cal files (databases)
        public virtual void ReadCalFile(int calFileNumber, Agilent.SAPhysics.AlignData.CalFiles.FlatnessCalFile calFile) { throw new Exception("LogicalMeasHW.ReadCalFile() - Derived class implementation does not exist"); }
        public virtual void ReadCalFile(int calFileNumber, System.Data.DataTable calFile) { throw new Exception("LogicalMeasHW.ReadCalFile() - Derived class implementation does not exist"); }
        public virtual void ReadCalFile(int calFileNumber, Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile calFile) { throw new Exception("LogicalMeasHW.ReadCalFile() - Derived class implementation does not exist"); }
        public virtual void ReadCalFile(int calFileNumber, Agilent.SAPhysics.AlignData.CalFiles.IntegerCalFile calFile) { throw new Exception("LogicalMeasHW.ReadCalFile() - Derived class implementation does not exist"); }

        // Implement this virtual function as required for programmable logical hardware
        public virtual bool IsProgramable() { return false; }

        // Implement this virtual function as required for programmable and updateable logical hardware
        public virtual string UpdateFormat() { return "xsvf"; }

        #endregion Virtual Methods

        #region Public Methods

        // The object method ReBindObject() is not virtual
        // It handles run-time binding of (re)creatable logical hardware object parameters 
        // (resource names and HF IC DSP paths) before the object's Bind() method is called 
        public void ReBindObject(HardwareManager hardwareManager)
        {
            // When ReBind reports a successful rebind, the re-initialised flag is cleared, so the
            // next InitObject runs ReInit on this object.
            m_AmReInited = !this.ReBind(hardwareManager);
        }

        // The object method PreInitObject() is not virtual
        // It handles the pre-initialization of logical hardware objects
        // It is invoked from within a HADS test engine PreInit function.
        // It avoids repeat bind and pre-initialization after each test
        public void PreInitObject(System.Text.StringBuilder sb)
        {
            // Perform one-time prerun initialization
            if (!m_AmPreInited)
            {
                // Prevent repeat PreInit after each test
                m_AmPreInited = true;

                // Pre-Initialize contained logical hardware
                System.Reflection.MemberInfo[] memberInfo;
                // Static fields are included, so a part held in a static field is reached from
                // every owner. It is pre-initialised once only, because its own flag stops
                // repeats.
                System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Public 
                    | System.Reflection.BindingFlags.NonPublic 
                    | System.Reflection.BindingFlags.Instance 
                    | System.Reflection.BindingFlags.Static;
                Type derived = this.GetType();
                // Each level of the hierarchy down to, but excluding, LogicalMeasHW is scanned.
                // Inherited private fields are only visible through their declaring type. Public
                // or protected fields show up on more than one level, and the flags keep them from
                // running twice.
                do
                {
                    memberInfo = derived.GetMembers(flags);
                    for (int i = 0; i < memberInfo.Length; i++)
                    {
                        if (memberInfo[i].MemberType == System.Reflection.MemberTypes.Field)
                        {
                            System.Reflection.FieldInfo fieldInfo = memberInfo[i] as System.Reflection.FieldInfo;
                            Type fieldType = fieldInfo.FieldType;
                            // Only fields declared as a LogicalMeasHW subtype are followed. Arrays
                            // or lists of parts are not.
                            if (fieldType.IsSubclassOf(typeof(LogicalMeasHW)))
                            {
                                LogicalMeasHW lho = fieldInfo.GetValue(this) as LogicalMeasHW;
                                // A failing child is written to sb and the loop goes on. The
                                // caller decides whether sb means failure.
                                if (lho != null) try { lho.PreInitObject(sb); }
                                    catch (Exception ex)
                                    {
                                        sb.Append(lho.Name);
                                        sb.Append(": ");
                                        sb.Append(ex.Message);
                                        sb.Append(",");
                                    }
                            }
                        }
                    }
                } while ((derived = derived.BaseType) != typeof(LogicalMeasHW));

                // Pre-Initialize this logical hardware
                PreInit();
            }
        }

        // The object method InitObject() is not virtual
        // It handles the full and re- initialization of logical hardware objects
        // It is invoked from within a HADS test engine Init function.
        // It avoids repeat initializations after specific tests
        public void InitObject(System.Text.StringBuilder sb)
        {
            // Captured before the flags are set, to choose between Init and ReInit below.
            bool InitInit = !m_AmInited;
            // Runs on the first call, or after ReBindObject has cleared m_AmReInited. Otherwise
            // nothing happens.
            if (!m_AmInited || !m_AmReInited)
            {
                // The flags are set before recursion, so a cycle of references between parts
                // cannot recurse forever.
                m_AmInited = true;
                m_AmReInited = true;

                // Initiailize/Re-Init contained logical hardware
                System.Reflection.MemberInfo[] memberInfo;
                System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.Static;
                Type derived = this.GetType();
                do
                {
                    memberInfo = derived.GetMembers(flags);
                    for (int i = 0; i < memberInfo.Length; i++)
                    {
                        if (memberInfo[i].MemberType == System.Reflection.MemberTypes.Field)
                        {
                            System.Reflection.FieldInfo fieldInfo = memberInfo[i] as System.Reflection.FieldInfo;
                            Type fieldType = fieldInfo.FieldType;
                            if (fieldType.IsSubclassOf(typeof(LogicalMeasHW)))
                            {
                                LogicalMeasHW lho = fieldInfo.GetValue(this) as LogicalMeasHW;
                                // Children run Init or ReInit based on their own flags, not on the
                                // owner's.
                                if (lho != null) try { lho.InitObject(sb); }
                                    catch (Exception ex)
                                    {
                                        sb.Append(lho.Name);
                                        sb.Append(": ");
                                        sb.Append(ex.Message);
                                        sb.Append(",");
                                    }
                            }
                        }
                    }
                } while ((derived = derived.BaseType) != typeof(LogicalMeasHW));

                // Init or ReInit this logical hardware
                if (InitInit)
                {
                    Init();
                }
                else
                {
                    ReInit();
                }
            }
        }

        /// <summary>
        /// This method inserts an error message into the Logical Hardware's HADS error builder.  It also logs
        /// the event using the HADS Physics tracing and logging framework. This is often used by a test engine's
        /// module phase to insert HADS error messages.
        /// </summary>
        /// <param name="reportType"> Detailed information on the specific error.</param>
        /// <param name="reportString"> The  error string corresponding to the specific error.</param>
        /// <see cref="LogicalMeasHW.insertWarning"/>
        public void insertError(Agilent.Physics.ReportEnumType reportType, string reportString)
        {
            // Errors and warnings take the same path. The reportType alone tells them apart.
            insertReport(reportType, reportString);
        }

        /// <summary>
        /// This method inserts a warning message into the Logical Hardware's HADS error builder.  It also logs
        /// the event using the HADS Physics tracing and logging framework. This is often used by a test engine's
        /// module phase to insert HADS warning messages.
        /// </summary>
        /// <param name="reportType"> Detailed information on the specific warning.</param>
        /// <param name="reportString"> The warning string corresponding to the specific error.</param>
        /// <see cref="LogicalMeasHW.insertError"/>
        public void insertWarning(Agilent.Physics.ReportEnumType reportType, string reportString)
        {
            insertReport(reportType, reportString);
        }

        /// <summary>
        /// This method inserts a report into the Logical Hardware's HADS error builder. It also logs
        /// the event using the HADS Physics tracing and logging framework. This is often used by a test engine's
        /// module phase to insert HADS reports.
        /// </summary>
        /// <param name="reportType"> Detailed information on the specific report.</param>
        /// <param name="reportString"> The report string corresponding to the specific error.</param>
        public void insertReport(Agilent.Physics.ReportEnumType reportType, string reportString)
        {
            m_HadsErrorBuilder.insertReport(reportType, reportString);
            // Every report is also traced at Critical level.
            Agilent.Physics.Logging.PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, string.Format("LogicalMeasHW.insertReport() - Orphaned error report in logical hardware object: {0} - {1}", reportType.ToString(), reportString));
        }

        /// <summary>
        /// Writes the fault detective values of a cal file into the EEPROM block of the given latch.
        /// </summary>
        public void WriteFaultDetectiveData(Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile file, ManagedEepromLatch eepromLatch)
        {
            // Check for errors
            if (file.Indices == null || file.Indices.Count != (int)FaultDetectiveIndices.LastASCIIIndex + 1)
            {
                string err = string.Format("LogicalMeasHW.WriteFaultDetectiveData() - {0}; Database table count error", ((Agilent.SAPhysics.AlignData.CalFiles.BaseCalFile)file).FileName);
                throw new Exception(err);
            }

            // The latch must be exactly 118 bytes, or the base constructor throws.
            FaultDetectiveData faultDetective = new FaultDetectiveData(eepromLatch, FAULTDETBYTELEN);

            // Copy the cal file values into the fault detective fields
            foreach (int index in file.Indices)
            {
                double value = file.GetValue(index);
                switch (index)
                {
                    case (int)CalFileIndices.DateTimeIndex:
                        // The date double's bit pattern is stored as a big-endian 64-bit value,
                        // without any numeric conversion.
                        DoubleToInt64 doubleToInt64 = new DoubleToInt64();
                        Int64ToUInt64 int64ToUInt64 = new Int64ToUInt64();
                        doubleToInt64.DoubleField = value;
                        int64ToUInt64.Int64Field = System.Net.IPAddress.HostToNetworkOrder(doubleToInt64.Int64Field);
                        faultDetective.DateTime = int64ToUInt64.UInt64Field;
                        break;
                    case (int)FaultDetectiveIndices.TotalFailIndex:
                        // Stored as hundredths, rounded, and big-endian. For example, 12.345
                        // becomes 1235. Values above 327.67 overflow short. The +0.5 truncation
                        // rounds negative values toward zero.
                        faultDetective.FailTotal = System.Net.IPAddress.HostToNetworkOrder((short)(100.0 * value + 0.5));
                        break;
                    case (int)FaultDetectiveIndices.LikelyFailIndex:
                        faultDetective.FailLikely = System.Net.IPAddress.HostToNetworkOrder((short)(100.0 * value + 0.5));
                        break;
                    default:
                        if (index >= (int)FaultDetectiveIndices.FirstASCIIIndex && index <= DUTSNUMINDEX)
                        {
                            // The value is truncated to a byte. Index 3 fills AsciiData[0], and
                            // index 106 fills AsciiData[103], which is the last element (118 - 14
                            // = 104).
                            faultDetective.AsciiData[index - (int)FaultDetectiveIndices.FirstASCIIIndex] = (byte)value;
                        }
                        else
                        {
                            string err = string.Format("LogicalMeasHW.WriteFaultDetectiveData() - {0}; Database table overflow", ((Agilent.SAPhysics.AlignData.CalFiles.BaseCalFile)file).FileName);
                            throw new Exception(err);
                        }
                        break;
                }
            }

            // Compute the checksum and write the eeprom
            faultDetective.CheckSum = System.Net.IPAddress.HostToNetworkOrder(faultDetective.ComputeCheckSum());
            faultDetective.Write();
        }

        /// <summary>
        /// Reads the fault detective values from the EEPROM block of the given latch into a cal file.
        /// </summary>
        public void ReadFaultDetectiveData(Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile file, ManagedEepromLatch eepromLatch)
        {
            // Check for errors
            if (file.Indices == null || file.Indices.Count != (int)FaultDetectiveIndices.LastASCIIIndex + 1)
            {
                string err = string.Format("LogicalMeasHW.ReadFaultDetectiveData() - {0}; Database table count error", ((Agilent.SAPhysics.AlignData.CalFiles.BaseCalFile)file).FileName);
                throw new Exception(err);
            }

            FaultDetectiveData faultDetective = new FaultDetectiveData(eepromLatch, FAULTDETBYTELEN);
            // Read syncs the bytes into the fields before the checksum check.
            faultDetective.Read();

            // Verify the checksum
            short storedCheckSum = System.Net.IPAddress.NetworkToHostOrder(faultDetective.CheckSum);
            short computedCheckSum = faultDetective.ComputeCheckSum();
            // A blank or corrupted block fails here, before any value reaches the cal file.
            if (storedCheckSum != computedCheckSum)
            {
                string err = string.Format("LogicalMeasHW.ReadFaultDetectiveData() - {0}; Checksum failure", eepromLatch.Name);
                throw new Exception(err);
            }

            // Copy the fault detective fields into the cal file
            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case (int)CalFileIndices.DateTimeIndex:
                        DoubleToInt64 doubleToInt64 = new DoubleToInt64();
                        Int64ToUInt64 int64ToUInt64 = new Int64ToUInt64();
                        int64ToUInt64.UInt64Field = faultDetective.DateTime;
                        doubleToInt64.Int64Field = System.Net.IPAddress.NetworkToHostOrder(int64ToUInt64.Int64Field);
                        file.SetValue(index, doubleToInt64.DoubleField, false);
                        break;
                    case (int)FaultDetectiveIndices.TotalFailIndex:
                        // Converts hundredths back to the original value. For example, 1235
                        // becomes 12.35.
                        double failTotal = System.Net.IPAddress.NetworkToHostOrder(faultDetective.FailTotal) / 100.0;
                        file.SetValue(index, failTotal, false);
                        break;
                    case (int)FaultDetectiveIndices.LikelyFailIndex:
                        double failLikely = System.Net.IPAddress.NetworkToHostOrder(faultDetective.FailLikely) / 100.0;
                        file.SetValue(index, failLikely, false);
                        break;
                    default:
                        if (index >= (int)FaultDetectiveIndices.FirstASCIIIndex && index <= DUTSNUMINDEX)
                        {
                            double asciiValue = faultDetective.AsciiData[index - (int)FaultDetectiveIndices.FirstASCIIIndex];
                            file.SetValue(index, asciiValue, false);
                        }
                        else
                        {
                            string err = string.Format("LogicalMeasHW.ReadFaultDetectiveData() - {0}; Database table overflow", ((Agilent.SAPhysics.AlignData.CalFiles.BaseCalFile)file).FileName);
                            throw new Exception(err);
                        }
                        break;
                }
            }
        }

        #endregion Public Methods

        #region protected Members

        protected static LogicalMeasHW[] sm_ILBs;
        protected string m_HardwareSuffix;
        protected bool m_sync;
        protected bool m_ReadLatchValue;
        protected HadsHardwareSettling m_HadsHardwareSettling;
        protected PathModelOptions m_PathModelOptions;
        protected Agilent.SAPhysics.AlignData.AlignDataFactory m_AlignDataFactory;
        protected StatusReporter bh;
        protected Agilent.Physics.HadsErrorBuilder m_HadsErrorBuilder;
        protected string m_ConstructionPolicyAttribute;
        protected string m_CustomConstructorAttribute;

        // The constant static members are used in the FaultDetective data structure
        public enum CalFileIndices { DateTimeIndex = 0 }

        /// <summary>
        /// Block layout: bytes 0-1 checksum, 2-9 date, 10-11 total score, 12-13 likely score, and
        /// 14-117 ASCII. The ASCII area holds assembly bytes 14-93, model 94-105, and serial
        /// 106-117.
        /// </summary>
        public const int FAULTDETBYTELEN      = 118;
        public const int TOTALSCOREINDEX      = 10;
        public const int LIKELYSCOREINDEX     = 12;
        public const int ASCIIDATA            = 14;
        public const int LIKELYASSYINDEX      = 14;
        public const int ASSYBYTELEN          = 80;
        public const int DUTMODELINDEX        = 94;
        public const int MODELBYTELEN         = 12;
        public const int DUTSNUMINDEX         = 106;
        public const int SNUMBYTELEN          = 12;
        /// <summary>
        /// The ASCII indices 3..106 are cal-file indices, not byte offsets. LastASCIIIndex happens
        /// to equal DUTSNUMINDEX.
        /// </summary>
        public enum FaultDetectiveIndices     { TotalFailIndex = 0x1, LikelyFailIndex = 0x2, FirstASCIIIndex = 0x3, 
                                                LastASCIIIndex = DUTSNUMINDEX }
        
        /// <summary>
        /// EepromCalData is an object with its own EEPROM block as specified by its EEPROM latch.  It contains a CRC byte to verify
        /// that the EEPROM is programmed.  FaultDetectiveData is such a CRC object representing the block which captures
        /// and saves instrument specific test result and equipment information.
        /// </summary>
        /// <SeeAlso cref="HADS.LogicalMeasHW.FaultDetectiveData"/>
        /// <seealso cref="HADS.EepromCalData"/>
        private class FaultDetectiveData : HADS.EepromCalData
        {
            private ulong m_DateTime;
            private short m_FailTotal;
            private short m_FailLikely;
            private byte[] m_AsciiData;
            private byte[] m_FailAssy;
            private byte[] m_DutModel;
            private byte[] m_DutSnum;

            public FaultDetectiveData(ManagedEepromLatch eepromLatch, int byteCount) : base(eepromLatch, byteCount)
            {
                // 104 bytes, covering the whole ASCII area, including assembly, model and serial.
                m_AsciiData = new byte[FAULTDETBYTELEN - ASCIIDATA];
                m_FailAssy  = new byte[ASSYBYTELEN];
                m_DutModel  = new byte[MODELBYTELEN];
                m_DutSnum   = new byte[SNUMBYTELEN];
            }
            public ulong DateTime
            {
                get { return m_DateTime; }
                set { m_DateTime = value; }
            }
            public short FailTotal
            {
                get { return m_FailTotal; }
                set { m_FailTotal = value; }
            }
            public short FailLikely
            {
                get { return m_FailLikely; }
                set { m_FailLikely = value; }
            }
            public byte[] AsciiData
            {
                get { return m_AsciiData; }
                set { m_AsciiData = value; }
            }
            public byte[] FailAssy
            {
                get { return m_FailAssy; }
                set { m_FailAssy = value; }
            }
            public byte[] DutModel
            {
                get { return m_DutModel; }
                set { m_DutModel = value; }
            }
            public byte[] DutSnum
            {
                get { return m_DutSnum; }
                set { m_DutSnum = value; }
            }
            public override void Synchronize(HADS.EepromCalData.EepromCalDataSyncOptions direction)
            {
                if (direction == HADS.EepromCalData.EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // Offset 2 is the date, right after the 2-byte checksum.
                    m_DateTime  = System.BitConverter.ToUInt64(this.m_EepromData, 2);
                    m_FailTotal = System.BitConverter.ToInt16(this.m_EepromData, TOTALSCOREINDEX);
                    m_FailLikely= System.BitConverter.ToInt16(this.m_EepromData, LIKELYSCOREINDEX);
                    // AsciiData and FailAssy are both read from offset 14. FailAssy is the first
                    // 80 bytes of the same area.
                    System.Buffer.BlockCopy(this.m_EepromData, ASCIIDATA, this.m_AsciiData, 0, m_AsciiData.Length);
                    System.Buffer.BlockCopy(this.m_EepromData, ASCIIDATA, this.m_FailAssy, 0, m_FailAssy.Length);
                    System.Buffer.BlockCopy(this.m_EepromData, DUTMODELINDEX, this.m_DutModel, 0, m_DutModel.Length);
                    System.Buffer.BlockCopy(this.m_EepromData, DUTSNUMINDEX, this.m_DutSnum, 0, m_DutSnum.Length);
                }
                else
                {
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(m_DateTime), 0, this.m_EepromData, 2, 8);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(m_FailTotal), 0, this.m_EepromData, TOTALSCOREINDEX, 2);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(m_FailLikely), 0, this.m_EepromData, LIKELYSCOREINDEX, 2);
                    System.Buffer.BlockCopy(this.m_FailAssy, 0, this.m_EepromData, ASCIIDATA, m_FailAssy.Length);
                    System.Buffer.BlockCopy(this.m_DutModel, 0, this.m_EepromData, DUTMODELINDEX, m_DutModel.Length);
                    System.Buffer.BlockCopy(this.m_DutSnum, 0, this.m_EepromData, DUTSNUMINDEX, m_DutSnum.Length);
                    // The ASCII data spans the assembly, model and serial number fields and is written last
                    System.Buffer.BlockCopy(this.m_AsciiData, 0, this.m_EepromData, ASCIIDATA, m_AsciiData.Length);
                }
            }
        }

        /// <summary>
        /// A utility class that encapsulates a short Int16 into 2 bytes
        /// </summary>
        public class TwoBytesToShort
        {
            /// <summary>
            /// BitConverter uses host byte order, so on little-endian hosts Bytes[0] is the low
            /// byte.
            /// </summary>
            private byte[] m_Bytes = new byte[2];
            public byte[] Bytes
            {
                get { return m_Bytes; }
            }
            public short Value
            {
                get
                {
                    short value = System.BitConverter.ToInt16(this.m_Bytes, 0);
                    return value;
                }
                set
                {
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(value), 0, this.m_Bytes, 0, 2);
                }
            }
        }

        /// <summary>
        /// A utility class that encapsulates a short Int32 into 4 bytes
        /// </summary>
        public class FourBytesToInt
        {
            private byte[] m_Bytes = new byte[4];
            public byte[] Bytes
            {
                get { return m_Bytes; }
            }
            public int Value
            {
                get
                {
                    int value = System.BitConverter.ToInt32(this.m_Bytes, 0);
                    return value;
                }
                set
                {
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(value), 0, this.m_Bytes, 0, 4);
                }
            }
        }

        /// <summary>
        /// This StructLayout is used to specify thet place of the Int64  and Double fields in 8 byte
        /// memory to allow "casting" (without translation) between an Int64 to Double and vice versa
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct DoubleToInt64
        {
            [FieldOffset(0)]
            public double DoubleField;
            [FieldOffset(0)]
            public long Int64Field; 
        }

        /// <summary>
        /// This StructLayout is used to specify thet place of the UInt64  and Double fields in 8 byte
        /// memory to allow "casting" (without translation) between an UInt64 to Double and vice versa
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct DoubleToUInt64
        {
            [FieldOffset(0)]
            public double DoubleField;
            [FieldOffset(0)]
            public ulong UInt64Field;
        }

        /// <summary>
        /// This StructLayout is used to specify thet place of the Int64  and UInt64 fields in 8 byte
        /// memory to allow "casting" (without translation) between an Int64 to UInt64 and vice versa
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct Int64ToUInt64
        {
            [FieldOffset(0)]
            public long Int64Field;
            [FieldOffset(0)]
            public ulong UInt64Field;
        }

        /// <summary>
        /// This StructLayout is used to specify thet place of the Int16  and UInt16 fields in 4 byte
        /// memory to allow "casting" (without translation) between an Int16 to UInt16 and vice versa
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct Int16ToUInt16
        {
            [FieldOffset(0)] 
            public short  Int16Field; 
            [FieldOffset(0)] 
            public ushort UInt16Field;
        }

        /// <summary>
        /// This StructLayout is used to specify thet place of the Int32  and UInt32 fields in 4 byte
        /// memory to allow "casting" (without translation) between an Int32 to UInt32 and vice versa
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct Int32ToUInt32
        {
            [FieldOffset(0)] 
            public int Int32Field; 
            [FieldOffset(0)] 
            public uint UInt32Field;
        }

        /// <summary>
        /// This StructLayout is used to specify thet place of the Int32 and Float fields in 4 byte
        /// memory to allow "casting" (without translation) between an Int32 to Float and vice versa
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct FloatToInt32
        {
            [FieldOffset(0)] 
            public float FloatField;
            [FieldOffset(0)] 
            public int   Int32Field; 
        }

        /// <summary>
        /// This StructLayout is used to specify thet place of the UInt32 and Float fields in 4 byte
        /// memory to allow "casting" (without translation) between an UInt32 to Float and vice versa
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct FloatToUInt32
        {
            [FieldOffset(0)] 
            public float FloatField;
            [FieldOffset(0)] 
            public uint  UInt32Field; 
        }

        public static class BandLockState
        {
            /// <summary>
            /// Sentinel for "not band locked".
            /// </summary>
            public const int NotBandLocked = -1;
        }
        
        #endregion protected Members

        #region Private Members

        private bool m_AmPreInited;     
        private bool m_AmInited;
        private bool m_AmReInited;

        #endregion Private Members

        #region IComparable members

        /// <summary>
        /// Orders by Name with culture-sensitive string comparison. A null or non-LogicalMeasHW
        /// argument throws a NullReferenceException.
        /// </summary>
        public int CompareTo(object obj)
        {
            LogicalMeasHW lmh = obj as LogicalMeasHW;
            return Name.CompareTo(lmh.Name);
        }

        #endregion

        #region protected Methods

        /// <summary>
        /// Flushes every registered ILB before a firmware image is loaded. Does nothing until
        /// SetILBs has been called.
        /// </summary>
        protected void FlushIoBuffers()
        {
            // Call the static ILB flush method to insure proper hardware states for loading and running a new firmware image
            if (LogicalMeasHW.sm_ILBs != null)
            {
                ILBControl ilb;
                foreach (LogicalMeasHW ilbLHO in LogicalMeasHW.sm_ILBs)
                {
                    ilb = (ILBControl)ilbLHO;
                    ilb.FlushIo();
                }
            }
        }

        /// <summary>
        /// Byte sum over the first byteLen bytes, wrapping modulo 256. For example, 200 + 100 gives
        /// 44.
        /// </summary>
        protected Byte ComputeSpdChecksum(Byte[] data, int byteLen)
        {
            Byte result = 0;
            for (int i = 0; i < byteLen; i++) result += data[i];
            return result;
        }

        #endregion protected Methods
    }
}
