using System;

namespace DorroRix.UpdateService
{
    public class UpdateServiceException : Exception
    {
        public UpdateServiceException(string exceptionMessage, Exception innerException = null) : base(exceptionMessage, innerException)
        {
        }
    }
}
