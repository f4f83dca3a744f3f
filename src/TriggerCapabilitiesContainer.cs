using System.Collections;

namespace HADS
{
	/// <summary>
	/// Capabilities of one trigger, by name, as a table of capability values that
	/// HWCapabilitiesContainer hands out.
	/// </summary>
	public class TriggerCapabilitiesContainer
	{
		private string m_TriggerName;
		private Hashtable m_Capabilities;

		public TriggerCapabilitiesContainer(string triggerName)
		{
			m_TriggerName = triggerName;
			m_Capabilities = new Hashtable();
		}

		public string GetTriggerName()
		{
			return m_TriggerName;
		}

		public Hashtable GetTriggerCapabilitiesHashTable()
		{
			return m_Capabilities;
		}
	}
}
