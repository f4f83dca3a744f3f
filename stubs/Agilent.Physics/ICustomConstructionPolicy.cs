// Stand-in for the framework's custom-construction policy (outside HADS): the host asks it how the
// objects marked construction="custom" are replicated over the boards it found.
using System.Collections.Generic;

namespace Agilent.Physics
{
    public interface ICustomConstructionPolicy
    {
        List<CustomConstructionInfo> GetSuffixes(List<string> boards, int[] suffixList);
    }
}
