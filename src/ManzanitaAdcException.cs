/*
 * Exception whose only data is the message passed to Exception.
 */
using System;

namespace HADS
{
    public class ManzanitaAdcException : Exception
    {
        public ManzanitaAdcException(string message)
            : base(message)
        {
        }
    }
}
