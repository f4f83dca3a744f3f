using System;

namespace HADS
{
    /// <summary>
    /// Holds the native latch handle and the state common to every managed latch. The handle stays
    /// IntPtr.Zero until a Bind succeeds.
    /// </summary>
    public abstract class ManagedLatchBase
    {
        /// <summary>
        /// unmanaged latch
        /// </summary>
        protected IntPtr m_UnmanagedLatch;
        /// <summary>
        /// bind latch
        /// </summary>
        protected bool m_Bound;
        /// <summary>
        /// latch name
        /// </summary>
        protected string m_Name;
        /// <summary>
        /// number of bytes
        /// </summary>
        protected Int32 m_NumberOfBytes;

        /// <summary>
        /// Tells if the ManagedLatch is bound to an Unmanaged Latch.
        /// </summary>
        public bool Bound { get { return m_Bound; } }

        /// <summary>
        /// Name of the latch.
        /// </summary>
        public string Name { get { return m_Name; } set { m_Name = value; } }
        
        /// <summary>
        /// number of bytes
        /// </summary>
        public Int32 NumberOfBytes { get { return m_NumberOfBytes; } }
    }


    /// <summary>
    /// Managed basic Latch class
    /// </summary>
    public class ManagedLatch : ManagedLatchBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ManagedLatch()
        {
            // An unbound latch starts with a zero handle and zero bytes; calls passed to
            // LatchWrapper before Bind receive that zero handle.
            m_UnmanagedLatch = IntPtr.Zero;
            m_Bound = false;
            m_Name = "";
            m_NumberOfBytes = 0;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ManagedLatch(string name)
        {
            m_UnmanagedLatch = IntPtr.Zero;
            m_Bound = false;
            m_Name = name;
            m_NumberOfBytes = 0;
        }

        /// <summary>
        /// Constructor naming the register field the latch holds and the latch it binds to; Bind
        /// looks the latch up by latchName.
        /// </summary>
        public ManagedLatch(string fieldName, string latchName)
            : this(latchName)
        {
        }

        /// <summary>
        /// Constructor naming the latch, the index of the field within it (0 in every use) and a
        /// description of the field; Bind looks the latch up by name.
        /// </summary>
        public ManagedLatch(string name, int index, string description)
            : this(name)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ManagedLatch(string name, IntPtr unmanagedLatch)
        {
            // The caller supplies the handle, so it is marked bound without any zero check, unlike
            // Bind.
            m_UnmanagedLatch = unmanagedLatch;
            m_Bound = true;
            m_Name = name;
            m_NumberOfBytes = LatchWrapperBase.GetLatchNumberOfBytes(m_UnmanagedLatch);
        }

        /// <summary>
        /// Property that enables/disables the lock on the Latch.
        /// </summary>
        public bool Lock               
        { 
            set { LatchWrapper.SetLatchLock(m_UnmanagedLatch, value); }
            get { return LatchWrapper.GetLatchLock(m_UnmanagedLatch); } 
        }
        /// <summary>
        /// Property that returns the number of elements in a Latch transaction.
        /// </summary>
        public Int32 NumberOfElements { get { return LatchWrapper.GetLatchNumberOfElements(m_UnmanagedLatch); } }
        /// <summary>
        /// Property that returns true if configured as a continuous latch stream.
        /// </summary>
        public bool ContinuousDataStream { get { return LatchWrapper.GetLatchContinuousDataStream(m_UnmanagedLatch); } }

        /// <summary>
        /// Get the current shadow value from the Latch.
        /// </summary>
        public UInt64 Value
        {
            get
            {
                UInt64 value = 0;
                Get(ref value);
                return value;
            }
        }

        
        /// <summary>
        /// Bind managed layer with unmanaged layer.
        /// Deprecate this method. Use Bind(string name, HardwareManager hardwareManager) instead.
        /// </summary>
        public void Bind(HardwareManager hardwareManager)
        {
            // The name is passed through CheckLatchName before lookup, so Name must be set before
            // this overload is called.
            m_UnmanagedLatch = HardwareManagerWrapper.GetLatch(hardwareManager.CheckLatchName(Name));

            // Bound and NumberOfBytes are only updated on success; on failure the earlier values
            // stay and an exception is thrown.
            if (m_UnmanagedLatch != IntPtr.Zero)
            {
                m_Bound = true;
                m_NumberOfBytes = LatchWrapperBase.GetLatchNumberOfBytes(m_UnmanagedLatch);
            }
            else
                throw new Exception("ManagedLatch.Bind() - Failed to bind to latch: " + Name);
        }

        /// <summary>
        /// Bind managed layer with unmanaged layer.
        /// </summary>
        public void Bind(string name, HardwareManager hardwareManager)
        {
            // The name is stored before binding, so a failed bind still leaves the new name in
            // place.
            m_Name = name;
            Bind(hardwareManager);
        }



        /// <summary>
        /// Sets the shadow value of the latch. This value is written to the hardware at the next commit.
        /// </summary>
        public virtual bool Set(byte value) 
        { 
            return LatchWrapper.Set(m_UnmanagedLatch, value); 
        }
        
        /// <summary>
        /// Sets the shadow value of the latch. This value is written to the hardware at the next commit.
        /// </summary>
        public virtual bool Set(UInt16 value) 
        { 
            return LatchWrapper.Set(m_UnmanagedLatch, value); 
        }
        
        /// <summary>
        /// Sets the shadow value of the latch. This value is written to the hardware at the next commit.
        /// </summary>
        public virtual bool Set(UInt32 value) 
        { 
            return LatchWrapper.Set(m_UnmanagedLatch, value); 
        }

        /// <summary>
        /// Sets the shadow value of the latch. This value is written to the hardware at the next commit.
        /// </summary>
        public virtual bool Set(Int32 value)
        {
            return LatchWrapper.Set(m_UnmanagedLatch, value);
        }

        /// <summary>
        /// Sets the shadow value of the latch. This value is written to the hardware at the next commit.
        /// </summary>
        public virtual bool Set(UInt64 value) 
        { 
            return LatchWrapper.Set(m_UnmanagedLatch, value); 
        }
        
        
        /// <summary>
        /// Sets the shadow latch memory. 
        /// If latch is single element, Set(buffer[bufferOffset]) will be applied. 
        /// Otherwise, targetStartPos indicates the starting address of the target latch memory where source buffer should be copied from. 
        /// And bufferOffset is ignored. 
        /// </summary>
        public bool Set(Int32 count, byte[] buffer, UInt32 targetStartPos) 
        { 
            return LatchWrapper.Set(m_UnmanagedLatch, count, buffer, targetStartPos); 
        }
        
        /// <summary>
        /// Sets the shadow latch memory. 
        /// If latch is single element, Set(buffer[bufferOffset]) will be applied. 
        /// Otherwise, targetStartPos indicates the starting address of the target latch memory where source buffer should be copied from. 
        /// And bufferOffset is ignored. 
        /// </summary>
        public bool Set(Int32 count, UInt16[] buffer, UInt32 targetStartPos) 
        { 
            return LatchWrapper.Set(m_UnmanagedLatch, count, buffer, targetStartPos); 
        }
        
        /// <summary>
        /// Sets the shadow latch memory. 
        /// If latch is single element, Set(buffer[bufferOffset]) will be applied. 
        /// Otherwise, targetStartPos indicates the starting address of the target latch memory where source buffer should be copied from. 
        /// And bufferOffset is ignored. 
        /// </summary>
        public bool Set(Int32 count, UInt32[] buffer, UInt32 targetStartPos) 
        { 
            return LatchWrapper.Set(m_UnmanagedLatch, count, buffer, targetStartPos); 
        }

        /// <summary>
        /// This function modifies the behavior of the LatchWrapper.Set method for setting the
        /// number of memory locations within a latch.  If bufferOffset is set to 0, the behavior
        /// is identical to that of the current LatchWrapper.Set method.  Setting (LatchInfo target,
        /// int count, int[] data, uint targetStartPos, uint bufferOffset) , sets count memory locations
        /// of target latch to data[bufferOffset]. The first memory location of target latch is given by
        /// targetStartPos.  It uses the SingleSet() method (FIRMWARE LATCH library).
        /// </summary>
        public bool Set(Int32 count, Int32[] buffer, UInt32 targetStartPos, UInt32 bufferOffset)
        {
            return LatchWrapper.Set(m_UnmanagedLatch, count, buffer, targetStartPos, bufferOffset);
        }
        
        /// <summary>
        /// Sets the shadow latch memory. 
        /// If latch is single element, Set(buffer[bufferOffset]) will be applied. 
        /// Otherwise, targetStartPos indicates the starting address of the target latch memory where source buffer should be copied from. 
        /// And bufferOffset is ignored. 
        /// </summary>
        public bool Set(Int32 count, UInt64[] buffer, UInt32 targetStartPos) 
        { 
            return LatchWrapper.Set(m_UnmanagedLatch, count, buffer, targetStartPos); 
        }

        /// <summary>
        /// Sets the shadow latch memory.
        /// not clear about its difference with Set(count, buffer, targetStartPos). 
        /// </summary>
        public bool Set(Byte[] buffer) 
        { 
            return LatchWrapper.Set(m_UnmanagedLatch, buffer); 
        }

        /// <summary>
        /// Sets the shadow latch memory.
        /// not clear about its difference with Set(count, buffer, targetStartPos). 
        /// </summary>
        public bool Set(UInt16[] buffer) 
        { 
            return LatchWrapper.Set(m_UnmanagedLatch, buffer); 
        }

        /// <summary>
        /// Sets the shadow latch memory.
        /// not clear about its difference with Set(count, buffer, targetStartPos). 
        /// </summary>
        public bool Set(UInt32[] buffer) 
        { 
            return LatchWrapper.Set(m_UnmanagedLatch, buffer); 
        }

        /// <summary>
        /// Sets the shadow latch memory.
        /// </summary>
        public bool Set(UInt64[] buffer) 
        { 
            return LatchWrapper.Set(m_UnmanagedLatch, buffer); 
        }





        /// <summary>
        /// Gets the single element shadow value of the specified Latch in the LatchInfo object 
        /// referenced by the unmanaged latchInfo.
        /// </summary>
        public bool Get(ref byte value)  
        { 
            return LatchWrapper.Get(m_UnmanagedLatch, ref value); 
        }

        /// <summary>
        /// Gets the shadow value of the specified Latch in the LatchInfo object
        /// referenced by the unmanaged latchInfo.
        /// </summary>
        public bool Get(ref UInt16 value) 
        { 
            return LatchWrapper.Get(m_UnmanagedLatch, ref value); 
        }
        
        /// <summary>
        /// Gets the shadow value of the specified Latch in the LatchInfo object
        /// referenced by the unmanaged latchInfo.
        /// </summary>
        public bool Get(ref UInt32 value)  
        { 
            return LatchWrapper.Get(m_UnmanagedLatch, ref value); 
        }
        
        /// <summary>
        /// Gets the shadow value of the specified Latch in the LatchInfo object
        /// referenced by the unmanaged latchInfo.
        /// </summary>
        public bool Get(ref Int32 value)
        {
            return LatchWrapper.Get(m_UnmanagedLatch, ref value);
        }

        /// <summary>
        /// Gets the shadow value of the specified Latch in the LatchInfo object
        /// referenced by the unmanaged latchInfo.
        /// </summary>
        public bool Get(ref UInt64 value)  
        { 
            return LatchWrapper.Get(m_UnmanagedLatch, ref value); 
        }

        /// <summary>
        /// This function modifies the behavior of the GetLatch() method for getting the
        /// shadow values of a number of memory locations within a latch.  
        /// The nomainal function is complementary to the corresponding Set functions. It gets count 
        /// media of target into buffer[targetStartPos] from the shadow of the target latch. The first memory 
        /// location of target latch is given by targetStartPos. Once observed some data corruptions
        /// in test, the other functions with bufferOffset could be better. 
        /// </summary>
        public bool Get(Int32 count, byte[] buffer, UInt32 targetStartPos) 
        { 
            return LatchWrapper.Get(m_UnmanagedLatch, count, buffer, targetStartPos); 
        }
        
        /// <summary>
        /// This function modifies the behavior of the GetLatch() method for getting the
        /// shadow values of a number of memory locations within a latch.  
        /// The nomainal function is complementary to the corresponding Set functions. It gets count 
        /// media of target into buffer[targetStartPos] from the shadow of the target latch. The first memory 
        /// location of target latch is given by targetStartPos. Once observed some data corruptions
        /// in test, the other functions with bufferOffset could be better. 
        /// </summary>
        public bool Get(Int32 count, UInt16[] buffer, UInt32 targetStartPos) 
        { 
            return LatchWrapper.Get(m_UnmanagedLatch, count, buffer, targetStartPos); 
        }
        
        /// <summary>
        /// This function modifies the behavior of the GetLatch() method for getting the
        /// shadow values of a number of memory locations within a latch.  
        /// The nomainal function is complementary to the corresponding Set functions. It gets count 
        /// media of target into buffer[targetStartPos] from the shadow of the target latch. The first memory 
        /// location of target latch is given by targetStartPos. Once observed some data corruptions
        /// in test, the other functions with bufferOffset could be better. 
        /// </summary>
        public bool Get(Int32 count, UInt32[] buffer, UInt32 targetStartPos)
        { 
            return LatchWrapper.Get(m_UnmanagedLatch, count, buffer, targetStartPos); 
        }
        
        /// <summary>
        /// This function modifies the behavior of the GetLatch() method for getting the
        /// shadow values of a number of memory locations within a latch.  
        /// The nomainal function is complementary to the corresponding Set functions. It gets count 
        /// media of target into buffer[targetStartPos] from the shadow of the target latch. The first memory 
        /// location of target latch is given by targetStartPos. Once observed some data corruptions
        /// in test, the other functions with bufferOffset could be better. 
        /// </summary>
        public bool Get(Int32 count, UInt64[] buffer, UInt32 targetStartPos) 
        { 
            return LatchWrapper.Get(m_UnmanagedLatch, count, buffer, targetStartPos); 
        }
        
        /// <summary>
        /// This function modifies the behavior of the GetLatch() method for getting the
        /// shadow values of a number of memory locations within a latch. It gets count 
        /// media of target into buffer[bufferOffset] from the shadow of the target latch. The first memory 
        /// location of target latch is given by targetStartPos. 
        /// </summary>
        public bool Get(Int32 count, Int32[] buffer, UInt32 targetStartPos, UInt32 bufferOffset) 
        { 
            return LatchWrapper.Get(m_UnmanagedLatch, count, buffer, targetStartPos, bufferOffset); 
        }

        /// <summary>
        /// Gets the shadow value of the specified Latch in the LatchInfo object
        /// referenced by the unmanaged latchInfo.
        /// </summary>
        public bool Get(Byte[] buffer)  
        { 
            return LatchWrapper.Get(m_UnmanagedLatch, buffer); 
        }

        /// <summary>
        /// Gets the shadow value of the specified Latch in the LatchInfo object
        /// referenced by the unmanaged latchInfo. 
        /// </summary>
        public bool Get(UInt16[] buffer)  
        { 
            return LatchWrapper.Get(m_UnmanagedLatch, buffer); 
        }
        
        /// <summary>
        /// Gets the shadow value of the specified Latch in the LatchInfo object
        /// referenced by the unmanaged latchInfo.
        /// </summary>
        public bool Get(UInt32[] buffer)  
        { 
            return LatchWrapper.Get(m_UnmanagedLatch, buffer); 
        }
        
        /// <summary>
        /// Gets the shadow value of the specified Latch in the LatchInfo object
        /// referenced by the unmanaged latchInfo.
        /// </summary>
        public bool Get(UInt64[] buffer)  
        { 
            return LatchWrapper.Get(m_UnmanagedLatch, buffer); 
        }





        /// <summary>
        /// Basic info of Latch
        /// </summary>
        public Int32 Ctrl() 
        { 
            return LatchWrapper.Ctrl(m_UnmanagedLatch); 
        }
        
        /// <summary>
        /// Get the number of elements in Latch
        /// </summary>
        public Int32 Ctrl(Int32 function) 
        { 
            return LatchWrapper.Ctrl(m_UnmanagedLatch, function); 
        }
        
        /// <summary>
        /// Not suggested. Here for historical reasons.
        /// </summary>
        public Int32 Ctrl(Int32 function, ref uint data) 
        { 
            return LatchWrapper.Ctrl(m_UnmanagedLatch, function, ref data); 
        }
        
        /// <summary>
        /// Not suggested. Here for historical reasons.
        /// </summary>
        public Int32 Ctrl(Int32 function, ref UInt64 data) 
        { 
            return LatchWrapper.Ctrl(m_UnmanagedLatch, function, ref data); 
        }
        
        /// <summary>
        /// Not suggested. Here for historical reasons.
        /// </summary>
        public Int32 Ctrl(Int32 function, ref Int32 data) 
        { 
            return LatchWrapper.Ctrl(m_UnmanagedLatch, function, ref data); 
        }
    }

    /// <summary>
    /// Managed basic SclLatch class
    /// </summary>
    public class ManagedSclLatch : ManagedLatch
    {
        /// <summary>
        /// shadow value
        /// </summary>
        private UInt64 m_shadow;

        /// <summary>
        /// A shadow value of all FF will force the initial values being downloaded once. But we
        /// should take care of some latches whose LatchLength are not 8.
        /// </summary>
        public ManagedSclLatch()
        {
            // All ones differs from every value narrower than 64 bits, so the first Set of a byte,
            // UInt16 or UInt32 always goes through. A 64-bit write of all ones is taken as
            // unchanged and skipped.
            m_shadow = 0xFFFFFFFFFFFFFFFF; 
        }
        
        /// <summary>
        /// Set shadow value.
        /// </summary>
        public override bool Set(Byte value) 
        {
            // An unchanged value is not forwarded and reports success without touching the native
            // latch.
            bool bRet = true;
            // The byte is widened to UInt64 for the comparison with the 64-bit shadow.
            if (value != m_shadow)
            {
                // The shadow is updated only after a successful native write, so a retry with the
                // same value after a failure is forwarded again.
                bRet = base.Set(value);
                if (bRet)
                    m_shadow = value;
            }
                
            return bRet;
        }
        
        /// <summary>
        /// Set shadow value.
        /// </summary>
        public override bool Set(UInt16 value) 
        {
            bool bRet = true;
            if (value != m_shadow)
            {
                bRet = base.Set(value);
                if (bRet)
                    m_shadow = value;
            }
            
            return bRet;
        }

        /// <summary>
        /// Set shadow value.
        /// </summary>
        public override bool Set(UInt32 value) 
        {
            bool bRet = true;
            if (value != m_shadow)
            {
                bRet = base.Set(value);
                if (bRet)
                    m_shadow = value;
            }
            
            return bRet;
        }

        /// <summary>
        /// Set shadow value. Thrown exception if number is negative.
        /// </summary>
        public override bool Set(Int32 value)
        {
            bool bRet = true;
            // Negative values are rejected because they cannot be stored in the unsigned shadow.
            if (value < 0)
            {
                throw new Exception(Name + " ManagedSclLatch can not take negative number");
            }
            // This overload has no unchanged-value check and always writes through, even when the
            // shadow already holds the value.
            m_shadow = (UInt32)value;
            bRet = base.Set(value);

            return bRet;
        }

        /// <summary>
        /// Set shadow value.
        /// </summary>
        public override bool Set(UInt64 value) 
        {
            bool bRet = true;
            if (value != m_shadow)
            {
                bRet = base.Set(value);
                if (bRet)
                    m_shadow = value;
            }
            
            return bRet;
        }
    }
}
