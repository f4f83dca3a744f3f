using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics;

namespace HADS
{
	/***********************************************************
	 * Overview:	class to manage external amplitude correction datasets

	 * Cores:		Core3

	**********************************************************/


	/***********************************************************
	 * Overview:	External Amp Cor Manager

	 * Cores:		Core3

	**********************************************************/
	public class ExternalAmpCorManager
	{
		#region Local Variables

		/// <summary>
		/// Created once by the static constructor and shared by all callers, with no locking around
		/// the tables.
		/// </summary>
		private static ExternalAmpCorManager m_instance;
		/// <summary>
		/// Keyed by ID. The data table and the description table must always hold the same set of
		/// IDs.
		/// </summary>
		private Hashtable m_AmpCorDataHT;
		private Hashtable m_AmpCorInfoHT;

		#endregion // Local Variables


		//****************************************************
		// Instance Properties
		//****************************************************/

		public static ExternalAmpCorManager Instance
		{
			get
			{
				return m_instance;
			}
		}

		//****************************************************
		// Constructors
		//****************************************************/
		static ExternalAmpCorManager()
		{
			m_instance = new ExternalAmpCorManager();
		}
		
		private ExternalAmpCorManager()
		{
			m_AmpCorDataHT = new Hashtable();

			m_AmpCorInfoHT = new Hashtable();

		}


		#region ISABridge Members



		public void AddAmpCorData(System.Guid owner, string id, string description, double[] frequency, double[] amplitude)
		{
			// The ID is the only key, so a second client cannot reuse an ID that another client
			// owns.
			AmplitudeCorrectionData ampCorData = m_AmpCorDataHT[id] as AmplitudeCorrectionData;

			if (ampCorData != null)
			{
				//if the data exists, we first check if the client is the owner
				//if yes it's OK to modify it. If not, we throw exception
				if (ampCorData.IsOwner(owner) == true)
				{
					// The owner's old entry is removed from both tables first, because
					// Hashtable.Add throws on a duplicate key.
					m_AmpCorDataHT.Remove(id);
					m_AmpCorInfoHT.Remove(id);
				}
				else
				{
					throw new Exception("Specified Amp Cor ID already exists. Can't modify its data except its owner.");
				}
			}   

			//create an new amp cor data object
			ampCorData = new AmplitudeCorrectionData(owner, id, description, frequency, amplitude);
			
			//and put it into hash table
			m_AmpCorDataHT.Add(id, ampCorData);
			// The description is stored twice, in the data object and here, so changes must update
			// both.
			m_AmpCorInfoHT.Add(id, description);

		}

		public void RemoveAmpCorData(System.Guid owner, string ampCorID)
		{
			//see if the amp cor id exists
			AmplitudeCorrectionData ampCorData = m_AmpCorDataHT[ampCorID] as AmplitudeCorrectionData;

			if (ampCorData != null)
			{
				if (ampCorData.IsOwner(owner) == true)	//if the client is the owner, we can delete it
				{
					m_AmpCorDataHT.Remove(ampCorID);		//remove the amp cor data from hash table
					m_AmpCorInfoHT.Remove(ampCorID);
				}
				else
					throw new Exception("Can't remove the specified Amp Cor data except its owner");
			}
			else
			{
				throw new Exception("Specified Amp Cor ID does not exist");
			}

		}

		public void ModifyAmpCorData(System.Guid owner, string ampCorID, string newDescription)
		{
			AmplitudeCorrectionData ampCorData = m_AmpCorDataHT[ampCorID] as AmplitudeCorrectionData;
			if (ampCorData != null)
			{
				// Unlike the other changers, this one does not check the owner, so any caller can
				// change the description.
				ampCorData.ModifyDescription(newDescription);
				// Remove then Add keeps the info table in step with the data object.
				m_AmpCorInfoHT.Remove(ampCorID);
				m_AmpCorInfoHT.Add(ampCorID, newDescription);
			}
			else
			{
				throw new Exception("Specified Amp Cor ID does not exist");
			}
		}


		public void ModifyAmpCorData(System.Guid owner, string ampCorID, double[] newFreq, double[] newAmp)
		{
			AmplitudeCorrectionData ampCorData = m_AmpCorDataHT[ampCorID] as AmplitudeCorrectionData;
			if (ampCorData != null)
			{
				if (ampCorData.IsOwner(owner) == true)
				{
					// The arrays are stored as given, so later changes by the caller to them show
					// up in the corrections.
					ampCorData.ModifyData(newFreq, newAmp);
				}
				else
					throw new Exception("Can't modify Amp Cor data except its owner");
			}
			else
			{
				throw new Exception("Specified Amp Cor ID does not exist");
			}

		}

		public Hashtable GetAmpCorInfo()
		{
			// The live table is returned, so callers that change it put it out of step with the
			// data table.
			return m_AmpCorInfoHT;
		}

		public AmplitudeCorrectionData GetAmpCorDataByID(string ampCorID)
		{
			AmplitudeCorrectionData ampCorData = m_AmpCorDataHT[ampCorID] as AmplitudeCorrectionData;
			return ampCorData;
		}
		#endregion
	}



	/***********************************************************
	 * Overview:	External Amp Cor Data

	 * Cores:		Core3

	**********************************************************/
	public class AmplitudeCorrectionData
	{

		#region Local Variables

		private string m_ID;
		private string m_Description;
		private double[] m_Frequency;
		private double[] m_Amplitude;

		/// <summary>
		/// Replaced by the constructor argument, so an owner is only matched by an equal Guid.
		/// </summary>
		private System.Guid m_OwnerGuid = new Guid();

		#endregion

		public AmplitudeCorrectionData(System.Guid owner, 
							            string id, 
										string description,
										double[] frequency,
										double[] amplitude)
		{
			m_OwnerGuid = owner;
			m_ID = id;
			m_Description = description;
			m_Frequency = frequency;
			m_Amplitude = amplitude;
		}

		public string ID
		{
			get
			{
				return m_ID;
			}
		}

		public string Description
		{
			get
			{
				return m_Description;
			}
		}

		public void ModifyDescription(string newDescription)
		{
			m_Description = newDescription;
		}

		public void ModifyData(double[] newFreq, double[] newAmp)
		{
			m_Frequency = newFreq;
			m_Amplitude= newAmp;
		}

		public double[] GetAmpCorFrequency()
		{
			return m_Frequency;
		}

		public double[] GetAmpCorAmplitude()
		{
			return m_Amplitude;
		}

		public bool IsOwner(System.Guid guid)
		{
			return (guid == m_OwnerGuid);
		}
	}


	/***********************************************************
	 * Overview:	External Amp Cor Compensator

	 * Cores:		Core3

	**********************************************************/

	public class ExternalAmplitudeCorrectionCompensator : CompensatorHw
	{


		private ExternalAmpCorManager m_ExtAmpCorMgr;
		
		//interpolation utility for ampcor values; set in Bind
		private FreqRespUtility m_Evaluator;

		//default constructor
		public ExternalAmplitudeCorrectionCompensator()
		{
		}

		public override void Bind(HardwareManager hwMgr)
		{
			// Both shared instances are taken at bind time. The hardware manager is not used.
			m_ExtAmpCorMgr = ExternalAmpCorManager.Instance;
			m_Evaluator = FreqRespUtility.Instance;
		}

		public void GetExtAmpCorPoints(
										string[] ampCorIDs,
										ArraySegment<double> frequencyPoints,
										ArraySegment<double> magnitudePoints)
		{

			int i,j;

			// The frequency segment sets the number of points. The magnitude segment must be at
			// least as long.
			int numDataPoints = frequencyPoints.Count;
			
			string ampCorID;

			//use this array to sum all external amp cor data points
			double[] sumPoints = new double[numDataPoints];

			for (i = 0; i < numDataPoints; i++)
			{
				sumPoints[i] = 0.0;
			}

			//find all ampcor data by ID
			for (i = 0; i < ampCorIDs.Length; i++)
			{
				ampCorID = ampCorIDs[i];

				//get amp cor data
				AmplitudeCorrectionData ampCorData = m_ExtAmpCorMgr.GetAmpCorDataByID(ampCorID);

				if (ampCorData != null)
				{
					double[] freq = ampCorData.GetAmpCorFrequency();
					double[] amp = ampCorData.GetAmpCorAmplitude();

					//interpolate measured instrument points
					for (j = 0; j < numDataPoints; j++)
					{
						// Each table is interpolated at the segment's own frequencies, using the
						// offset into the array behind it.
						sumPoints[j] += m_Evaluator.DetermineValue(freq, amp, frequencyPoints.Array[j + frequencyPoints.Offset]);
					}
				}
				else
					throw new Exception("A specified Amp Cor ID does not exist");
			}

			//add the ampcor data with rf flatness points
			AddAmpCorToRfFlatness(sumPoints, magnitudePoints);
		}

		private void AddAmpCorToRfFlatness(double[] ampCorPoints, ArraySegment<double> rfFlatnessPoints)
		{
			for (int i = 0; i < ampCorPoints.Length; i++)
			{
				// Writes go through the array behind the segment at its offset, so the caller's
				// magnitudes are changed in place.
				rfFlatnessPoints.Array[i + rfFlatnessPoints.Offset] += ampCorPoints[i];
			}
		}
	}
}
