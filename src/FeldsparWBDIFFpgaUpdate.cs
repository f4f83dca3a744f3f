/*
 * Reads the FPGA revision and writes new FPGA bitstream images through a shell-command utility on
 * the instrument. The image file is first copied to a fixed temporary path, and the flash program
 * runs on it only if that copy succeeds. Bind marks the assembly programmable once the utility is
 * found.
 */
using System;
using System.Text;
using Agilent.Physics;
using Agilent.PhysicsServices;

namespace HADS
{
    public class FeldsparWBDIFFpgaUpdate : FPGAUpdate
    {
    	private FeldsparWBDIFUtil m_Util;
    	
    	public override ushort ControlCodeVersion 
        {
            get
            {
                StringBuilder result = new StringBuilder();
                ushort revision = 0;

                m_Util.getFpgaRev(result);

                try
                {
                    // Any text that is not a whole number in 0..65535 throws here and is reported
                    // as revision 0.
                    revision = Convert.ToUInt16(result.ToString());
                }
                catch(Exception)
                {
                    revision = 0;
                }

                return revision;
            }
        }
        
        public override void Bind(HardwareManager hwMgr)
        {
        	// A failure in base.Bind is swallowed, and the utility lookup in finally still runs,
        	// so updates stay possible.
        	try
        	{
        		base.Bind(hwMgr);
        	}
        	catch(Exception)
        	{
        	}
            finally
            {
        	    m_Util = hwMgr.GetHardware("FeldsparWBDIFUtil") as FeldsparWBDIFUtil;

                if (m_Util != null)
                    m_IsProgramable = true;
            }
        }
        
        public override bool ReBind(HardwareManager hwMgr)
        {
        	m_Util = hwMgr.GetHardware("FeldsparWBDIFUtil") as FeldsparWBDIFUtil;
            return false;
        }
        
        public override void UpdateAssembly(string srcFile)
        {
            if (m_Util.SendFile(srcFile, "/tmp/fpga.bit"))
            {
                StringBuilder result = new StringBuilder();
                m_Util.SendCommand("/flash/opt/feldspar/bin/progImageFlash -b " + "/tmp/fpga.bit", result, 1000000);
            }
        }

        public virtual void UpdateAssembly(string srcFile, uint imageNumber, string imageName)
        {
            if (m_Util.SendFile(srcFile, "/tmp/fpga.bit"))
            {
                StringBuilder argBuffer = new StringBuilder();
                StringBuilder result = new StringBuilder();
                argBuffer.Append("/flash/opt/feldspar/bin/progImageFlash -b /tmp/fpga.bit");
                argBuffer.Append(" -n ");
                argBuffer.Append(imageNumber.ToString());

                // A null name leaves out the -N option entirely.
                if (imageName != null)
                {
                    argBuffer.Append(" -N \"");
                    // Backslash is escaped first, so the backslashes added before quote, dollar
                    // and backtick are not doubled; for example, a"b becomes a\"b inside the
                    // double-quoted argument.
                    argBuffer.Append(imageName.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("$", "\\$").Replace("`", "\\`"));
                    argBuffer.Append("\"");
                }

                m_Util.SendCommand(argBuffer.ToString(), result, 1000000);
            }
        }

        public override string UpdateFormat()
    	{
    		return "bit";
    	}
    }
}
