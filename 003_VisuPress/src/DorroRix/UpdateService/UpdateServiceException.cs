/*
 * Signals an update-service error, optionally wrapping the exception that caused it.
 */
using System;

namespace VisuPress.UpdateService
{
    public class UpdateServiceException : Exception
    {
        public UpdateServiceException(string exceptionMessage, Exception innerException = null) : base(exceptionMessage, innerException)
        {
        }
    }
}
