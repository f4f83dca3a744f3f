// Stand-in for the DSP signal library's signal base (outside HADS): the whole data buffer of a
// signal. For a signal captured by several receivers that is the merged buffer; the derived
// signals' own Data gives the sub-buffer the merged buffer has active.
namespace Agilent.SAPhysics.DSPSignal
{
    public abstract class Signal
    {
        public IDataBuffer Data
        {
            get { return SignalData; }
        }

        protected abstract IDataBuffer SignalData { get; }
    }
}
