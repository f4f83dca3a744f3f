namespace HADS
{
    using System;

    public class ManagedEepromLatch : ManagedLatchBase
    {
        #region Constructors and Destructors
        /// <summary>
        /// Default constructor for a ManagedEepromLatch.
        /// If name == "" then this constructor will allow for
        /// an object to be created.  The programmer then will
        /// have to call SetLatchName() prior to calling Bind()
        /// on this ManagedLatch object.
        /// </summary>
        public ManagedEepromLatch()
        {
            m_UnmanagedLatch = System.IntPtr.Zero; //NULL
            m_Bound = false; //Child is NOT bound at construction
            m_Name = ""; // Child is uninitizlied as the name is empty.
            m_NumberOfBytes = 0;
        }  // ManagedEepromLatch() 


        /// <summary>
        /// Default constructor for a ManagedEepromLatch.
        /// If name == "" then this constructor will allow for
        /// an object to be created.  The programmer then will
        /// have to call SetLatchName() prior to calling Bind()
        /// on this ManagedLatch object.
        /// </summary>
        /// <param name="name">Name used in HardwareManager.GetHardware() to
        /// get at the underlying latch.
        /// </param>
        public ManagedEepromLatch(string name)
        {
            m_UnmanagedLatch = System.IntPtr.Zero; //NULL
            m_Bound = false; //Child is NOT bound at construction
            m_Name = name;
            m_NumberOfBytes = 0;
        }  // ManagedEepromLatch() 

        /// <summary>
        /// Overloaded constructor for a ManagedLatch. This constructor is
        /// used by HardwareManager.MakeManagedLatch().
        /// </summary>
        /// <param name="name">Name used in HardwareManager.GetHardware() to
        /// get at the underlying latch.</param>
        /// <param name="unmanagedLatch">Handle to the latch on the c++ side. This should
        /// be found using HardwareManagerWrapper.GetLatch() as this is the</param>
        public ManagedEepromLatch(string name, System.IntPtr unmanagedLatch)
        {
            // The handle is taken as already bound and is not checked for zero.
            m_UnmanagedLatch = unmanagedLatch;
            m_Bound = true; // Latch has been bound.
            m_Name = name;
            m_NumberOfBytes = LatchWrapperBase.GetLatchNumberOfBytes(m_UnmanagedLatch);
        } // ManagedEepromLatch()
        #endregion



        #region Properties
        public ManagedEepromHeader Header
        {
            get
            {
                // Uses the handle as it stands, so calling this before Bind passes a zero handle
                // to the wrapper.
                return HADS.EepromLatchWrapper.GetEepromHeader(m_UnmanagedLatch);
            }
        }//Header
        #endregion

        #region Methods
        /// <summary>
        /// This call will try to bind to the latch by running this name
        /// through HardwareManagerWrapper.GetEepromLatch()
        /// </summary>
        /// <param name="HardwareManager"></param>
        public void Bind(HardwareManager  hardwareManager)
        {
            // An empty or unknown name returns a zero handle and throws below; m_Bound is not
            // reset on failure.
            m_UnmanagedLatch = HardwareManagerWrapper.GetEepromLatch(m_Name);
            if (m_UnmanagedLatch != System.IntPtr.Zero)
            {
                m_Bound = true;  

                m_NumberOfBytes = LatchWrapperBase.GetLatchNumberOfBytes(m_UnmanagedLatch);

            }
            else
            {
                throw new System.Exception("ManagedEepromLatch.Bind() - Failed to bind to latch: " + m_Name);
            }
        } //Bind()

        public void Bind(string name, HardwareManager hardwareManager)
        {
            // The name is stored before the bind attempt and stays stored even if the bind throws.
            m_Name = name;
            Bind(hardwareManager);
        }//Bind()
        /// <summary>
        /// Return values come straight from the wrapper; no bound or byte-count check is made here.
        /// </summary>
        public bool Set(int count, byte[] buffer)
        {
            return (EepromLatchWrapper.Set(m_UnmanagedLatch, count, buffer));
        }//Set()
        public bool Set(int count, byte[] buffer, int targetStartPos)
        {
            return (EepromLatchWrapper.Set(m_UnmanagedLatch, count, buffer, targetStartPos));
        }//Set()
        public bool Get(int count, byte[] buffer)
        {
            return (EepromLatchWrapper.Get(m_UnmanagedLatch, count, buffer));
        }//Get()
        public bool Get(int count, byte[] buffer, int targetStartPos)
        {
            return (EepromLatchWrapper.Get(m_UnmanagedLatch, count, buffer, targetStartPos));
        }//Get()
        public int Ctrl()
        {
            return (EepromLatchWrapper.Ctrl(m_UnmanagedLatch));
        }//Ctrl()
        public int Ctrl(int function)
        {
            return (EepromLatchWrapper.Ctrl(m_UnmanagedLatch, function));
        }//Ctrl()
        public int Ctrl(int function, ref UInt32 data)
        {
            return (EepromLatchWrapper.Ctrl(m_UnmanagedLatch, function, ref data));
        }//Ctrl()
        public int Ctrl(int function, ref Int32 data)
        {
            return (EepromLatchWrapper.Ctrl(m_UnmanagedLatch, function, ref data));
        }//Ctrl()
        public int Ctrl(int function, ref double data)
        {
            return (EepromLatchWrapper.Ctrl(m_UnmanagedLatch, function, ref data));
        }//Ctrl()
        public int Ctrl(int function, byte[] buffer)
        {
            return (EepromLatchWrapper.Ctrl(m_UnmanagedLatch, function, buffer));
        }//Ctrl()
        #endregion

    }// ManagedEepromLatch class
}//namespace
