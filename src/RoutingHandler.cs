/*
 * Turns one configured route into a reflected method call on a named hardware object. Bind
 * resolves the type, the method, the hardware instance and the enabled and disabled arguments from
 * strings, throwing an error with the handler's name on the first one that cannot be resolved.
 * EnableRoute then calls the method with one of the two resolved integers. SettlingInMillisecs is
 * only stored here and is read by SignalRouting.
 */
using System;
using System.Reflection;
using Agilent.Physics.Logical;

namespace HADS
{
    public class RoutingHandler : LogicalMeasHW
    {
        public string RouteType;
        public string HardwareName;
        public string SetFunction;
        public string EnabledValue;
        public string DisabledValue;
        public int SettlingInMillisecs;
        public bool Optional;

        Type m_RouteTypeObject;
        MethodInfo m_SetMethod;
        object m_RoutingObject;
        int m_EnabledNumber;
        int m_DisabledNumber;

        public RoutingHandler()
        {

            SettlingInMillisecs = 0;
            Optional = false;
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // Type names are matched case-insensitively without throwing; a name that is not found
            // is retried in the Agilent.Physics.LogicalHardware assembly.
            m_RouteTypeObject = Type.GetType(RouteType, false, true);
            if (m_RouteTypeObject == null)
            {
                m_RouteTypeObject = Type.GetType(RouteType + ", Agilent.Physics.LogicalHardware", false, true);
            }
            //use reflection to set which function to call
            m_SetMethod = m_RouteTypeObject.GetMethod(SetFunction);
            // GetMethod with just a name finds only a public method.
            if (m_SetMethod == null)
            {
                string errorMsg = string.Format("RoutingHandler: {0} - Failed to get SetFunction: {1}", Name, SetFunction);
                throw new Exception(errorMsg);
            }

            m_RoutingObject = hwMgr.GetHardware(HardwareName);
            // An Optional handler tolerates a missing hardware object; m_RoutingObject then stays
            // null and EnableRoute does nothing.
            if (m_RoutingObject == null && Optional == false)
            {
                string errorMsg = string.Format("RoutingHandler: {0} - Failed to get {1} hardware", Name, HardwareName);
                throw new Exception(errorMsg);
            }

            // EnabledValue and DisabledValue are each either an integer literal or an enum
            // constant written as type name, a dot and field name. For example, "Ns.ModeEnum.On"
            // splits at the last dot into type "Ns.ModeEnum" and field "On", and the field's
            // constant is converted to an int.
            if (Int32.TryParse(EnabledValue, out m_EnabledNumber) == false)
            {
                //not a simple value, must be an enum
                string enumType = EnabledValue.Substring(0, EnabledValue.LastIndexOf('.'));
                Type enumTypeObject = Type.GetType(enumType, false, true);
                if (enumTypeObject == null)
                {
                    enumTypeObject = Type.GetType(enumType + ", Agilent.Physics.LogicalHardware", false, true);
                }
                if (enumTypeObject == null)
                {
                    string errorMsg = string.Format("RoutingHandler: {0} - Unable to get enum type {1} for EnabledValue: {2}", Name, enumType, EnabledValue);
                    throw new Exception(errorMsg);
                }

                FieldInfo field = enumTypeObject.GetField(EnabledValue.Substring(EnabledValue.LastIndexOf('.') + 1));
                if (field == null)
                {
                    string errorMsg = string.Format("RoutingHandler: {0} - Undefined enum field for EnabledValue: {1}", Name, EnabledValue);
                    throw new Exception(errorMsg);
                }
                m_EnabledNumber = Convert.ToInt32(field.GetRawConstantValue());
            }
            // Resolved the same way as EnabledValue, with the same assembly fallback.
            if (Int32.TryParse(DisabledValue, out m_DisabledNumber) == false)
            {
                string enumType = DisabledValue.Substring(0, DisabledValue.LastIndexOf('.'));
                Type enumTypeObject = Type.GetType(enumType, false, true);
                if (enumTypeObject == null)
                {
                    enumTypeObject = Type.GetType(enumType + ", Agilent.Physics.LogicalHardware", false, true);
                }
                if (enumTypeObject == null)
                {
                    string errorMsg = string.Format("RoutingHandler: {0} - Unable to get enum type for DisabledValue: {1}", Name, DisabledValue);
                    throw new Exception(errorMsg);
                }

                FieldInfo field = enumTypeObject.GetField(DisabledValue.Substring(DisabledValue.LastIndexOf('.') + 1));
                if (field == null)
                {
                    string errorMsg = string.Format("RoutingHandler: {0} - Undefined enum field for DisabledValue: {1}", Name, DisabledValue);
                    throw new Exception(errorMsg);
                }
                m_DisabledNumber = Convert.ToInt32(field.GetRawConstantValue());
            }
        }

        /// <summary>
        /// Nothing to initialise; all resolution happens in Bind.
        /// </summary>
        public override void Init()
        {
        }

        public void EnableRoute(bool arg)
        {
            // Does nothing until Bind has found both the method and the hardware object; the
            // argument is passed boxed as an int.
            if (null != m_SetMethod && null != m_RoutingObject)
            {
                if (arg == true)
                {
                    m_SetMethod.Invoke(m_RoutingObject, new object[] { m_EnabledNumber });

                }
                else
                {
                    m_SetMethod.Invoke(m_RoutingObject, new object[] { m_DisabledNumber });
                }
            }
        }


    }
}
