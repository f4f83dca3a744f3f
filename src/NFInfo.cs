using System;

namespace HADS
{
	/// <summary><para>The NFInfo class is designed to handle all possible subties in 
	/// getting from possibly either a double or a decimal value or the 
	/// putative "N F" Backus "flt64" denominator format to the different
	/// possibilities of what can be described as a "frequency" or "increment"
	/// in this business.</para>
	/// <para>From a software architecture perspective, this class could be replaced
	/// by having more specific increment types or be further generalized to
	/// cover more than that; the specific type of an abort, in other words,
	/// exists primarily to provide a well-defined means to behave appropriately
	/// in conjunction with "ExtInc" and other temporal potential aborts.</para></summary>
	public abstract class NFInfo 
	{		
		#region static constants
		public static readonly decimal TwoRaisedTo80D  = decimal.Parse("1208925819614629174706176");
		public static readonly decimal TwoRaisedTo9D   = decimal.Parse("512");
		public const ulong NegativeSign      = 0x8000000000000000;
		public const ulong MaxIncBitVal      = 0x7FFFFFFFFFFFFFFF;
		public const ulong MaxULVal          = 0xFFFFFFFFFFFFFFFF;
		public const ulong IncrementMask     = 0xFF80000000000000;
		public const ulong CompensationMask  = 0x007FFFFFFFFFFFFF;
		public const long  MaxCompBitVal     = 0x003FFFFFFFFFFFFF;
		public const long  MinCompBitVal     = -0x40000000000000;
		#endregion

		#region members derived from RefFreq
		/// <summary>
		/// The reference Frequency in Hz.
		/// </summary>
		protected double m_RefFreq;
		/// <summary>
		/// Flag to Set in derived values' specific set methods
		/// which indicates if the set has actually occurred
		/// some way which deduces a value from other values.
		/// </summary>
		protected bool m_Active;
		#endregion
		/// <summary>
		/// Prevent the creation of objects of this base class, which
		/// is only intended to be a retrospective, never proactive, 
		/// operation.
		/// </summary>
		public NFInfo() 
		{
			System.Diagnostics.Trace.Assert(false);
		}
		/// <summary>
		/// The standard stack of constructors.
		/// </summary>
		/// <param name="refFreq"></param>
		protected NFInfo(double refFreq)
		{
			m_RefFreq = refFreq;
			m_Active = false;
			if(0.0 >= m_RefFreq)
			{
				// A zero or negative reference is replaced by 1.0, so the NF divisions never
				// divide by zero.
				m_RefFreq = 1.0;
			}
		}
		/// <summary>
		/// virtual accessor to Freq function
		/// </summary>
		public virtual double Freq
		{
			get
			{
				System.Diagnostics.Trace.Assert(false);
				return 0.0;
			}
			set
			{
				System.Diagnostics.Trace.Assert(false);
			}
		}
		/// <summary>
		/// virtual accessor to HiResFreq
		/// </summary>
		public virtual decimal HiResFreq
		{
			get
			{
				System.Diagnostics.Trace.Assert(false);
				return 0.0M;
			}
			set
			{
				System.Diagnostics.Trace.Assert(false);
			}
		}
		/// <summary>
		/// virtual accessor to NF function
		/// </summary>
		public virtual double NF
		{
			get
			{
				System.Diagnostics.Trace.Assert(false);
				return double.NaN;
			}
			set
			{
				System.Diagnostics.Trace.Assert(false);
			}
		}
		/// <summary>
		/// virtual accessor to HiResNF
		/// </summary>
		public virtual decimal HiResNF
		{
			get
			{
				System.Diagnostics.Trace.Assert(false);
				return 0.0M;
			}
		}
		/// <summary>
		/// Virtual accessor to Bits
		/// </summary>
		public virtual ulong Bits 
		{
			get 
			{
				// The base Bits go through the double NF, so they carry NFflt64's 48 fractional
				// bits with only double precision.
				NFflt64 backCompFlt = this.NF;
				return backCompFlt.getBits();
			}
		}
		#region accessors
		/// <summary>
		/// NFInfo::get_Active -  Standard accessor.
		/// </summary>
		public bool Active 
		{
			get { return m_Active; }
		}
		/// <summary>
		/// NFInfo::get_RefFreq -  Standard accessor.
		/// </summary>
		public double RefFreq 
		{
			get {return m_RefFreq; }
		}
		#endregion

		/// <summary>
		/// virtual NF Setter.  Available in all NFInfo derived classes.
		/// </summary>
		/// <remarks>Hi-precision analog to Set accessor; supersedes the
		/// lower precision "double" version for sensitive sets.</remarks>
		public virtual void SetNF(decimal value)
		{
			System.Diagnostics.Trace.Assert(false);
		}
		public override string ToString()
		{
			if(Active)
			return NF.ToString();
			else
			return String.Empty;
		}
	}
	/// <summary>
	/// NFFreqInfo -  Describes frequencies
	/// </summary>
	public class NFFreqInfo : NFInfo 
	{
		#region members derived from RefFreq and FracNFreq
		/// <summary>
		/// The Frequency in Hz; the original quantity which reflects one description
		/// of the state of class NFFreqInfo.
		/// </summary>
		protected double m_Freq;	// in Hz
		/// <summary>
		/// The hi-resolution Frequency.
		/// </summary>
		protected decimal m_HiResFreq; // hi-resolution version
		#endregion
		
		/// <summary>
		/// The sole constructor for NFFreqInfo, which takes the reference frequency.
		/// All other operational quantities are derived.
		/// </summary>
		public NFFreqInfo(double refFreq): base(refFreq)
		{
			m_Freq = 0.0;
			m_HiResFreq = 0.0M;
		}

		#region accessors
		/// <summary>
		/// NFFreqInfo:get_NF.  Standard NF accessor.
		/// </summary>
		public override double NF 
		{
			get {	return (m_Freq / m_RefFreq);	}
		}
		/// <summary>
		/// NFFreqInfo::get_Freq  Freq accessor.
		/// </summary>
		public override double Freq
		{
			get{return m_Freq;}
			// Both setters keep Freq and HiResFreq in step and mark the value Active. The decimal
			// setter is the one that keeps full precision.
			set{ m_Freq = value; m_HiResFreq = (decimal)value; m_Active = true;}
		}
		/// <summary>
		///  NFFreqInfo::get_HiResFreq  HiResFreq accessor.
		/// </summary>
		public override decimal HiResFreq
		{
			get{	return m_HiResFreq;	}
			set{ m_Freq = (double)value; m_HiResFreq = value; m_Active = true;}
		}
		/// <summary>
		///  NFFreqInfo::get_Bits accessor.
		/// </summary>
		public override ulong Bits
		{
			get
			{
				// Dividing in decimal keeps the precision of HiResFreq that the double-based base
				// Bits would lose.
				decimal hiResNF = m_HiResFreq / (decimal)m_RefFreq;	
				NFflt64	tmpBits = new NFflt64(hiResNF);
				return tmpBits.getBits();
			}
		}
		/// <summary>
		/// The FreqBus is how the freq is represented in the huge
		/// bank of backus registers.
		/// </summary>
		public int FreqBus
		{
			get
			{
				// FreqBus is NF in 1/128 steps and must fit in 16 signed bits. For example, 1 GHz
				// on a 50 MHz ref gives NF 20 and a bus value of 2560. An NF of 256 or more
				// overflows.
				int result = (int)(NF * 128);
				if((short)result != result)
				{
					System.Diagnostics.Trace.Assert(false, String.Format("NFFreqInfo::get_FreqBus(): short int overflow {0:e}", NF));
				}	
				return result;
			}
		}
		#endregion
		/// <summary>
		/// NFFreqInfo::op_Inequality == Necessary to quell a compilation worrywart.
		/// </summary>
		public static bool operator != (NFFreqInfo left, NFFreqInfo rite)
		{
			// Equality compares Active, m_Freq and m_RefFreq only. Two values that differ only in
			// HiResFreq compare equal.
			return ((left.m_Active != rite.m_Active) ||
					(left.m_Freq != rite.m_Freq) ||
					(left.m_RefFreq != rite.m_RefFreq));
		}
		/// <summary>
		/// NFFreqInfo::op_equality == Necessary to quell a compilation worrywart.
		/// </summary>
		public static bool operator ==(NFFreqInfo left, NFFreqInfo rite)
		{
			return ((left.m_Active == rite.m_Active) &&
					(left.m_Freq == rite.m_Freq) &&
					(left.m_RefFreq == rite.m_RefFreq));
		}
		/// <summary>
		/// NFFreqInfo::Equals - Necessary to quell a compilation worrywart.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj is NFFreqInfo)
			{
				NFFreqInfo rite = (NFFreqInfo)obj;
				return ((this.m_Active == rite.m_Active) &&
						(this.m_Freq == rite.m_Freq) &&
						(this.m_RefFreq == rite.m_RefFreq));
			}
			return false;
		}
		/// <summary>
		/// NFFreqInfo::GetHashCode - Necessary to quell a compilation worrywart.
		/// </summary>
		public override int GetHashCode()
		{
			return (m_Active ? 1 : 0) ^ (int)m_Freq ^ (int)m_RefFreq;
		}
		/// <summary>
		/// NFFreqInfo::op_Assign - Necessary to reproduce C++ properly, in which
		/// this function is always available.
		/// </summary>
		public static NFFreqInfo op_Assign(ref NFFreqInfo left, NFFreqInfo rite)
		{
			left.m_Active	   = rite.m_Active;
			left.m_Freq		   = rite.m_Freq;
			left.m_HiResFreq   = rite.m_HiResFreq;
			left.m_RefFreq	   = rite.m_RefFreq;
			left.m_HiResFreq   = rite.m_HiResFreq;
			
			return left;
		}
	}
	/// <summary>
	/// NFDeltaInfo - Describes increments
	/// </summary>
	public class NFDeltaInfo : NFInfo 
	{
		/// <summary>
		/// NF is the original quantity which defines the state of this object.
		/// </summary>
		protected double m_NF;	// this value is relative to [0, 1/RefFreq)
		/// <summary>
		/// Constructor for NFDeltaInfo - Basically a wrapper on
		/// the value of the base class constructor.
		/// </summary>
		public NFDeltaInfo(double refFreq):base(refFreq)
		{
			m_NF = 0.0;
		}
		#region accessors
		/// <summary>
		/// NFDeltaInfo::get_NF  Standard accessor.
		/// </summary>
		public override double NF
		{
			get{	return (m_NF);	}
			set { m_NF = value; m_Active = true; }
		}
		#endregion
		/// <summary>
		/// NFDeltaInfo::SetNF.
		/// </summary>
		/// <remarks>Hi-precision analog to Set accessor; abstracts to the
		/// lower precision "double" version for sensitive sets.
		/// Implementation is available in all NFInfo derived classes.  
		/// Common to all classes.</remarks>
		public override void SetNF(decimal value)
		{
			this.NF = (double)value;
		}
		#region operators and overrides
		/// <summary>
		/// NFDeltaInfo::op_Inequality == Necessary to quell a compilation worrywart.
		/// </summary>
		public static bool operator != (NFDeltaInfo left, NFDeltaInfo rite)
		{
			return ((left.m_Active != rite.m_Active) ||
				(left.m_NF != rite.m_NF) ||
				(left.m_RefFreq != rite.m_RefFreq));
		}
		/// <summary>
		/// NFDeltaInfo::op_equality == Necessary to quell a compilation worrywart.
		/// </summary>
		public static bool operator ==(NFDeltaInfo left, NFDeltaInfo rite)
		{
			return ((left.m_Active == rite.m_Active) &&
				(left.m_NF == rite.m_NF) &&
				(left.m_RefFreq == rite.m_RefFreq));
		}
		/// <summary>
		/// NFDeltaInfo::Equals - Necessary to quell a compilation worrywart.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj is NFDeltaInfo)
			{
				NFDeltaInfo rite = (NFDeltaInfo)obj;
				return (this == rite);
			}
			return false;
		}
		/// <summary>
		/// NFDeltaInfo::GetHashCode - Necessary to quell a compilation worrywart.
		/// </summary>
		public override int GetHashCode()
		{
			return (base.GetHashCode());
		}
		#endregion
		/// <summary>
		/// NFDeltaInfo::op_Assign - Necessary to reproduce C++ properly, in which
		/// this function is always available.
		/// </summary>
		public static NFDeltaInfo op_Assign(ref NFDeltaInfo left, NFDeltaInfo rite)
		{
			left.m_Active = rite.m_Active;
			left.m_NF = rite.m_NF; 
			left.m_RefFreq	   = rite.m_RefFreq;
			
			return left;
		}
	}
	#region extended increment classes
	/// <summary>
	/// NFExtIncInfo - Describes extended increments
	/// </summary>
	public class NFExtIncInfo : NFDeltaInfo 
	{
		/// <summary>
		/// The hi-resolution NF.
		/// </summary>
		private decimal m_HiResNF;
		/// <summary>
		/// The extended increment has its own constructor.
		/// </summary>
		public NFExtIncInfo(double refFreq) : base(refFreq)
		{
		}

		#region accessors
		/// <summary>
		/// NFExtIncInfo::set_NF - Standard accessor.
		/// </summary>
		public override double NF
		{
			set
			{
				m_HiResNF = (decimal)value;
				m_NF = value; 
				m_Active = true;
			}
		}
		/// <summary>
		/// NFExtIncInfo::get_HiResNF - Standard accessor.
		/// </summary>
		public override decimal HiResNF
		{
			get { return m_HiResNF; }
		}
		/// <summary>
		/// NFExtIncInfo::get_Bits - Standard accessor.
		/// </summary>
		public override ulong Bits
		{
			get
			{
				// Scales |NF| by 2^80 and adds 0.5, so the cast below rounds to the nearest
				// integer instead of truncating.
				decimal tmp, nfScaled = Math.Abs(this.HiResNF) * NFInfo.TwoRaisedTo80D + 5.0E-1M;
				UInt64 result;

				// Keeps only the IncrementMask bits of the scaled value divided by 2^9.
				// Multiplying back by 2^9 gives the part that the next step subtracts.
				tmp = nfScaled / NFInfo.TwoRaisedTo9D;
				try
				{
					result = ((UInt64)tmp) & IncrementMask;
					tmp = result * NFInfo.TwoRaisedTo9D;
				}
				catch(System.OverflowException)
				{
					// A decimal to UInt64 cast throws OverflowException when out of range. The
					// sign bit is used as a marker so the check below saturates the result.
					result = NegativeSign;
				}
				if((0UL != (NegativeSign & result)))
				{
					// If the masked part reaches the sign bit, the whole result saturates to the
					// largest positive value before any negation.
					result = MaxIncBitVal;
				}
				else
				{
					try
					{
						result = (UInt64)(nfScaled - tmp);
					}
					catch(System.OverflowException)
					{
						result = MaxULVal;
					}
				}

				// The magnitude is encoded first and negated as two's complement afterwards. Zero
				// stays zero.
				if(0.0M > this.HiResNF) // Fix the negative sign, as needed.
				{
					result = ~result;	// One's compliment
					result++;			// Twos compliment
				}

				return result;
			}
		}
		#endregion
		/// <summary>
		/// NFExtIncInfo::SetNF
		/// </summary>
		public override void SetNF(decimal value)
		{
			m_HiResNF = value;
			m_NF = (double)value; 
			m_Active = true;
		}
	}
	/// <summary>
	/// NFCompInfo - Describes extended compensations
	/// </summary>
	public class NFCompInfo : NFDeltaInfo 
	{
		/// <summary>
		/// NF is the original quantity which defines the state of this object.
		/// </summary>
		private decimal m_HiResNF;
		private readonly NFExtIncInfo m_ExtIncPtr;
		/// <summary>
		/// Constructor for NFCompInfo - Has additional requirement.
		/// </summary>
		public NFCompInfo(double refFreq, NFExtIncInfo incPtr):base(refFreq)
		{
			m_ExtIncPtr = incPtr;
		}
		#region accessors
		/// <summary>
		/// NFCompInfo::set_NF - Standard accessor.
		/// </summary>
		public override double NF
		{
			set
			{
				m_HiResNF = (decimal)value;
				m_NF = value; 
				m_Active = true;
			}
		}
		/// <summary>
		/// NFCompInfo::get_HiResNF - Standard accessor.
		/// </summary>
		public override decimal HiResNF
		{
			get { return m_HiResNF; }
		}
		/// <summary>
		/// NFCompInfo::get_Bits - Standard accessor.
		/// </summary>
		public override ulong Bits
		{
			get
			{
				decimal tmp;
				UInt64 result;
				long decprod;
				// The upper 9 bits hold the rounded increment from m_ExtIncPtr, and the low 55
				// bits hold this object's compensation.
				tmp = Math.Abs(m_ExtIncPtr.HiResNF) * NFInfo.TwoRaisedTo80D + 5.0E-1M;
				tmp /= NFInfo.TwoRaisedTo9D;

				try
				{
					result = (UInt64)tmp;
				}
				catch(System.OverflowException)
				{
					result = NegativeSign;
				}
				if((0UL != (NegativeSign & result)))
				{
					// Saturates to the largest positive value so that two's complement negation
					// stays representable.
					result = MaxIncBitVal;
				}
				if(0.0M > m_ExtIncPtr.HiResNF) // Fix the negative sign, as needed.
				{
					result = ~result;	// One's compliment
					result++;			// Twos compliment
				}
				// Negation runs before masking, so the increment bits keep the sign of the
				// increment.
				result &= NFCompInfo.IncrementMask; // AND out whatever in compensation region
				// Write the compensation bit-by-bit. 1/3 bit comp == 0x15555555555555 decimal.
				if(0.0M > HiResNF)
				{
					// For a negative value, subtracting 0.5 rounds away from zero. For example, NF
					// = -2^-80 scales to -1.5 and casts to -1.
					tmp = HiResNF * NFInfo.TwoRaisedTo80D - 5.0E-1M;
					try
					{
						decprod = (Int64)tmp;
					}
					catch(System.OverflowException)
					{
						// The fallback of 1 fails the check below on purpose, so an overflow
						// clamps to MinCompBitVal.
						decprod = 1;
					}
					if((NFCompInfo.MinCompBitVal > decprod) || (0 < decprod))
					{
						decprod = NFCompInfo.MinCompBitVal;
					}
				}
				else
				{
					tmp = HiResNF * NFInfo.TwoRaisedTo80D + 5.0E-1M;
					try
					{
						decprod = (Int64)tmp;
					}
					catch(System.OverflowException)
					{
						// The fallback of -1 fails the range check, so an overflow clamps to
						// MaxCompBitVal.
						decprod = -1;
					}
					if((NFCompInfo.MaxCompBitVal < decprod) || (0 > decprod))
					{
						decprod = NFCompInfo.MaxCompBitVal;
					}
				}
				// Masking keeps the sign-extended low 55 bits of a negative compensation and
				// leaves the increment bits set above.
				result = result | (ulong)(decprod & (long)NFCompInfo.CompensationMask);
				return result;
			}
		}
		#endregion
		/// <summary>
		/// NFCompInfo::SetNF.
		/// </summary>
		/// <remarks>Hi-precision analog to Set accessor; supersedes the
		/// lower precision "double" version for sensitive sets.
		/// Implementation is available in all NFInfo derived classes.  
		/// Common to all classes.</remarks>
		public override void SetNF(decimal value)
		{
			m_HiResNF = value;
			m_NF = (double)value; 
			m_Active = true;
		}
	}
	#endregion
	#region support classes within higher classes

	/// <summary>
	/// FracNSweepInfo
	/// </summary>
	public abstract class FracNSweepInfo
	{
		#region protected members
		protected double m_RefFreq;
		protected NFFreqInfo m_Start;
		protected NFFreqInfo m_Stop;
		protected NFInfo m_Increment;
		protected NFInfo m_PreStart;
		protected NFFreqInfo m_PostStop;
		protected NFInfo m_Step;
		protected NFInfo m_GateBackupStep;
		#endregion
		/// <summary>
		/// Prevent the creation of objects of this base class, which
		/// is only intended to be a retrospective, never proactive, 
		/// operation.
		/// </summary>
		public FracNSweepInfo() 
		{
			System.Diagnostics.Trace.Assert(false);
		}

		protected FracNSweepInfo(double refFreq)
		{
			m_RefFreq = refFreq;
		}
		#region accessors
		/// <summary>
		/// Accessor to member NFFreqInfo m_Start
		/// </summary>
		public NFFreqInfo Start{get{return this.m_Start;}}
		/// <summary>
		/// Accessor to member NFFreqInfo m_Stop
		/// </summary>
		public NFFreqInfo Stop{get{return this.m_Stop;}}
		/// <summary>
		/// Accessor to member NFInfo m_Increment
		/// </summary>
		public NFInfo Increment{get{return this.m_Increment;}}
		/// <summary>
		/// Accessor to member NFInfo m_PreStart
		/// </summary>
		public NFInfo PreStart{get{return this.m_PreStart;}}
		/// <summary>
		/// Accessor to member NFFreqInfo m_PostStop
		/// </summary>
		public NFFreqInfo PostStop{get{return this.m_PostStop;}}
		/// <summary>
		/// Accessor to member NFInfo m_Step
		/// </summary>
		public NFInfo Step{get{return this.m_Step;}}
		/// <summary>
		/// Accessor to member NFInfo m_GateBackupStep
		/// </summary>
		public NFInfo GateBackupStep{get{return this.m_GateBackupStep;}}
		/// <summary>
		/// Accessor to member RefFreq;
		/// </summary>
		public double RefFreq{get{return this.m_RefFreq;}}
		#endregion
	}
	/// <summary>
	/// ReferenceLOFracNSweepInfo
	/// </summary>
	public class ReferenceLOFracNSweepInfo : FracNSweepInfo
	{
		public ReferenceLOFracNSweepInfo(double refFreq) : base(refFreq)
		{
			m_Start = new NFFreqInfo(refFreq);
			m_Stop = new NFFreqInfo(refFreq);
			m_Increment = new NFFreqInfo(refFreq);
			m_PreStart = new NFFreqInfo(refFreq);
			m_PostStop = new NFFreqInfo(refFreq);
			m_Step = new NFFreqInfo(refFreq);
			m_GateBackupStep = new NFFreqInfo(refFreq);
		}
	}
	/// <summary>
	/// WallabyLOFracNSweepInfo
	/// </summary>
	public class WallabyLOFracNSweepInfo : FracNSweepInfo
	{
		public WallabyLOFracNSweepInfo(double refFreq) : base(refFreq)
		{
			m_Start = new NFFreqInfo(refFreq);
			m_Stop = new NFFreqInfo(refFreq);
			m_Increment = new NFDeltaInfo(refFreq);
			m_PreStart = new NFFreqInfo(refFreq);
			m_PostStop = new NFFreqInfo(refFreq);
			m_Step = new NFDeltaInfo(refFreq);
			m_GateBackupStep = new NFDeltaInfo(refFreq);
		}
	}

	/// <summary>
	/// CRFSLOFracNSweepInfo	
	/// </summary>
	public class CRFSLOFracNSweepInfo : FracNSweepInfo
	{
		public CRFSLOFracNSweepInfo(double refFreq) : base(refFreq)
		{
			m_Start = new NFFreqInfo(refFreq);
			m_Stop = new NFFreqInfo(refFreq);
			m_Increment = new NFDeltaInfo(refFreq);
			m_PreStart = new NFFreqInfo(refFreq);
			m_PostStop = new NFFreqInfo(refFreq);
			m_Step = new NFDeltaInfo(refFreq);
			m_GateBackupStep = new NFDeltaInfo(refFreq);
		}
	}
	/// <summary>
	/// DualLoopLOFracNSweepInfo
	/// </summary>
	public class DualLoopLOFracNSweepInfo : FracNSweepInfo
	{
		public DualLoopLOFracNSweepInfo(double refFreq) : base(refFreq)
		{
			m_Start = new NFFreqInfo(refFreq);
			m_Stop = new NFFreqInfo(refFreq);
			m_Increment = new NFExtIncInfo(refFreq);
			// PreStart holds a reference to Increment, not a copy. Its Bits therefore read
			// whatever increment is current when they are requested.
			m_PreStart = new NFCompInfo(refFreq, m_Increment as NFExtIncInfo);
			m_PostStop = new NFFreqInfo(refFreq);
			m_Step = new NFDeltaInfo(refFreq);
			m_GateBackupStep = new NFDeltaInfo(refFreq);
		}
	}
	#endregion

	/// <summary>
	/// Signed fixed point with 48 fractional bits. For example, 0.5 is stored as 0x800000000000 and
	/// -1 as -2^48.
	/// </summary>
	public class NFflt64 
	{
		public NFflt64() 
		{ 
			m_NfIntVal = 0;
		}
		public NFflt64(NFflt64 inVal)
		{
			m_NfIntVal = inVal.m_NfIntVal;
		}
		public NFflt64(double fltVal)
		{
			m_NfIntVal = ((NFflt64)fltVal).m_NfIntVal;
		}
		public NFflt64(decimal decVal)
		{
			decimal tmp = decVal * (decimal)NFflt64.TwoRaisedTo48;
			try
			{
				// If the decimal product is outside Int64, this retries through double.
				m_NfIntVal = (System.Int64)tmp;
			}
			catch
			{
				double tTmp = (double)tmp;
				m_NfIntVal = (System.Int64)tTmp;
			}	
		}
		virtual public void Dispose()
		{
		}
		#region bunch of overloaded operators and implicit conversions
		/// <summary>
		/// op_double_implicitNFflt64 - cast double to NFflt64
		/// </summary>
		public static implicit operator NFflt64(double inVal)
		{
			double tmp = inVal * TwoRaisedTo48;
			NFflt64 tmpFlt = new NFflt64();
			// The double path truncates toward zero, so the decimal and double constructors can
			// differ in the last bit.
			tmpFlt.m_NfIntVal = (System.Int64)tmp;
			return tmpFlt;
		}
		public static bool operator ==(NFflt64 ImpliedObject, NFflt64 inVal)
		{
			return ImpliedObject.m_NfIntVal == inVal.m_NfIntVal;
		}
		public static bool operator ==(NFflt64 ImpliedObject, double inVal)
		{
            NFflt64 tmp = (NFflt64)inVal;
			return ImpliedObject.m_NfIntVal == tmp.m_NfIntVal;
		}
		public static bool operator ==(NFflt64 ImpliedObject, decimal inVal)
		{
			NFflt64 tmp = new NFflt64(inVal);
			return ImpliedObject.m_NfIntVal == tmp.m_NfIntVal;
		}
		public override bool Equals(Object obj)
		{
			if(obj is NFflt64) return (this.m_NfIntVal == ((NFflt64)obj).m_NfIntVal);
			else if (obj is double)
			{
				NFflt64 tmp = (NFflt64)(double)obj;
				return this.m_NfIntVal == tmp.m_NfIntVal;
			}
			else if (obj is decimal)
			{
				NFflt64 tmp = new NFflt64((decimal)obj);
				return this.m_NfIntVal == tmp.m_NfIntVal;
			}
			else return false;
		}
		public override int GetHashCode()
		{
			return (int)m_NfIntVal;
		}
		public static bool operator !=(NFflt64 ImpliedObject, NFflt64 inVal)
		{
			return ImpliedObject.m_NfIntVal != inVal.m_NfIntVal;
		}
		public static bool operator !=(NFflt64 ImpliedObject, double inVal)
		{
            NFflt64 tmp = (NFflt64)inVal;
			return ImpliedObject.m_NfIntVal != tmp.m_NfIntVal;
		}
		public static bool operator !=(NFflt64 ImpliedObject, decimal inVal)
		{
			NFflt64 tmp = new NFflt64(inVal);
			return ImpliedObject.m_NfIntVal != tmp.m_NfIntVal;
		}
		#endregion

		public void setLSB()
		{
			m_NfIntVal |= 0x01;
		}
		public void clrLSB()
		{
			m_NfIntVal &= ~0x01;
		}

		public  ulong getBits()
		{
			// Reinterprets the signed value, so negative NF values come out as two's-complement
			// bit patterns.
			return (ulong)m_NfIntVal;
		}
		public const double TwoRaisedTo48 = 281474976710656.0D;
		private Int64 m_NfIntVal;

	}
}
