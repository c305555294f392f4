/*
 * Two exception types that carry only a message, kept distinct so callers can catch each
 * preference failure separately.
 */
using System;

namespace MDSS_Project
{
    public class CouldNotDeserializePrefException : Exception
    {
        public CouldNotDeserializePrefException(string message) : base(message)
        {
        }
    }

    public class DownloadPrefException : Exception
    {
        public DownloadPrefException(string message) : base(message)
        {
        }
    }
}
