using System;

namespace Agilent.SAPhysics
{
	/// <summary>
	/// Label under which a setting type is offered as a sweep parameter.
	/// </summary>
	public class SweepParamAttribute : Attribute
	{
		/// <summary>Label of the sweep parameter.</summary>
		public SweepParamAttribute(string name)
		{ m_Name = name; }

		#region Public Interface
		/// <summary>
		/// The label given to the attribute.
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
