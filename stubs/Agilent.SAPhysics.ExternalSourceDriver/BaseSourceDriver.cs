// Stand-in for the external source driver library's driver base (outside HADS): opening a driver
// reaches the instrument at the source's address, which answers only when the setting names it
// (SourceInfoUtility); no instrument there is an error.
using System;

namespace Agilent.SAPhysics.ExternalSourceDriver
{
    public abstract class BaseSourceDriver
    {
        protected BaseSourceDriver(CompatibleSource source)
        {
            if (SourceInfoUtility.CheckCompatibleSource(source.VisaAddress) == null)
                throw new Exception("No source answers at " + source.VisaAddress);
            SourceInfo = source;
            SourceCapability = SourceInfoUtility.GetSourceCapability(source);
        }

        public CompatibleSource SourceInfo { get; private set; }

        public SourceCapability SourceCapability { get; private set; }

        /// <summary>The bus keeps no session for the instrument, so there is nothing to release.</summary>
        public void CloseSource()
        {
        }
    }
}
