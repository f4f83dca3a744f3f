/*
 * Attribute that fixes a compensator's compensation type and implementation kind when it is
 * constructed. Both are exposed read-only through CompensationType and ImplementationType, and
 * nothing here changes them afterwards.
 */
using System;

namespace HADS
{
    public class CompensatorTypeAttribute : Attribute
    {
        private CompensatorAttributeType.CompensatorType m_Type;
        private CompensatorAttributeType.CompensatorImplementationType m_Implementation;

        public CompensatorTypeAttribute(CompensatorAttributeType.CompensatorType type, CompensatorAttributeType.CompensatorImplementationType how)
        {
            m_Type = type;
            m_Implementation = how;
        }

        public CompensatorAttributeType.CompensatorType CompensationType
        {
            get { return m_Type; }
        }

        public CompensatorAttributeType.CompensatorImplementationType ImplementationType
        {
            get { return m_Implementation; }
        }

    }
}
