// Stand-in for the register-cluster definitions of the varcap/aclip board (outside framework, not
// part of HADS): the value of the preamp-path field that means the preamp is bypassed, in the
// terms a sweep segment carries it.
using Agilent.Physics;

namespace AciClst
{
    public static class AciVarcapAclip
    {
        public static class VsHcCtlPreampPath
        {
            public const PreAmpMode Bypass = PreAmpMode.PreAmpBypass;
        }
    }
}
