using System;

namespace Agilent.SAPhysics
{
	/// <summary>
	/// Label for an Analog Debug testpoint, which is to be exposed through the COM/XML interface.
	/// </summary>
	public class AnalogDebugTestpointAttribute : Attribute
	{
		/// <summary>Label used for a public property.</summary>
        /// <remarks>For some specific properties (MXA-eraser), this is the real testpoint or register name.
        /// It can lso be just a label for a method.</remarks>
		public AnalogDebugTestpointAttribute(string name)
		{ m_Name = name; }

		#region Public Interface
		/// <summary>
		/// Serves as the label exposed for the testpoint, or, for some properties, the real
		/// register name.
		/// </summary>
		public string Name
		{
            get { return m_Name; }
		}
		#endregion


		#region Data Members
		string m_Name;
		#endregion
	}

}//namespace
