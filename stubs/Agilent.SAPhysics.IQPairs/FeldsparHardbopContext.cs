// Stand-in for the I/Q pairs library's hardbop table key (outside HADS): which receiver setting an
// entry of a hardbop state table is. A key names the class (Receiver, ReceiverChannel, Filter,
// Accumulation), the channel, the instance (InputFilter or ChannelFilter for a filter) and the
// property, or a method such as SetCustomFilterTaps; its string form is
// "state:class:channel:instance:name". Two keys are equal when state, class and name match, so one
// key per property finds that property for every channel and instance.
using System;

namespace Agilent.SAPhysics.IQPairs
{
    public class FeldsparHardbopContext
    {
        public enum StateType
        {
            property,
            method
        }

        public FeldsparHardbopContext()
        {
            ClassName = "";
            InstanceName = "";
            PropertyName = "";
        }

        /// <summary>Reads a key from its string form.</summary>
        public FeldsparHardbopContext(string key)
            : this()
        {
            string[] parts = (key ?? "").Split(':');
            if (parts.Length != 5)
                throw new ArgumentException("Not a hardbop key: " + key);
            State = (StateType)Enum.Parse(typeof(StateType), parts[0]);
            ClassName = parts[1];
            Channel = int.Parse(parts[2]);
            InstanceName = parts[3];
            PropertyName = parts[4];
        }

        public StateType State { get; set; }

        public string ClassName { get; set; }

        public int Channel { get; set; }

        public string InstanceName { get; set; }

        public string PropertyName { get; set; }

        public bool IsProperty
        {
            get { return State == StateType.property; }
        }

        public override string ToString()
        {
            return State + ":" + ClassName + ":" + Channel + ":" + InstanceName + ":" + PropertyName;
        }

        public override bool Equals(object obj)
        {
            FeldsparHardbopContext other = obj as FeldsparHardbopContext;
            return other != null && other.State == State &&
                string.Equals(other.ClassName, ClassName) && string.Equals(other.PropertyName, PropertyName);
        }

        public override int GetHashCode()
        {
            return ((int)State * 31 + (ClassName ?? "").GetHashCode()) * 31 + (PropertyName ?? "").GetHashCode();
        }
    }
}
