/*
 * Writes text messages both to the physics trace and to a log file, with Write and CreateLog
 * serialized on one lock. CreateLog sets the target file and writes a time-stamped header; each
 * Write then appends one line. File and trace errors are traced and never thrown.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using Agilent.Physics;
using Agilent.Physics.Logging;

namespace HADS
{
    public class RFIO8Logger
    {
        string m_filename;
        private object m_SyncObject;

        public RFIO8Logger()
        {
            m_SyncObject = new Object();
            // Used until CreateLog replaces it.
            m_filename = @"e:\log.txt";
        }
        public void Write(string message, TraceEventType traceLevel)
        {
            Monitor.Enter(m_SyncObject);
            try
            {
                
                PhysicsTrace.Trace( traceLevel, message);
                WriteLog(message, true);
            }
            catch (Exception physicsException)
            {
                PhysicsTrace.TraceException("RFIO8Logger:Write", physicsException);
            }
            finally
            {
                Monitor.Exit(m_SyncObject);
            }
        }
        /// <summary>
        /// path must already exist
        /// </summary>
        /// <param name="fullnameAndPath"></param>
        /// <param name="append"></param>
        public void CreateLog(string fullnameAndPath, bool append)
        {
            Monitor.Enter(m_SyncObject);
            try
            {
                m_filename = fullnameAndPath;
                // With append false the file is truncated, so a fresh log starts.
                WriteLog(String.Format("Log at: {0}", DateTime.Now.ToString()), append);
            }
            catch (Exception physicsException)
            {
                PhysicsTrace.TraceException("RFIO8Logger:CreateLog", physicsException);
            }
            finally
            {
                Monitor.Exit(m_SyncObject);
            }
        }
        private void WriteLog(string message, bool append)
        {
            StreamWriter sw = null;
            try
            {
                // The file is opened and closed for each message, so nothing stays open between
                // calls.
                sw = new StreamWriter(m_filename, append);
                sw.WriteLine(message);
                sw.Flush();
            }
            catch (Exception physicsException)
            {
                PhysicsTrace.TraceException("RFIO8Logger:WriteLog", physicsException);
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }
        }
    }
}
