/*
 * Gives back-end failures one base type, so a single catch of ServiceAccessException covers every
 * subclass. Callers can also catch each subclass on its own. The network and timeout subclasses
 * pass the message and inner exception straight through. ServerException holds the API's error
 * text apart from Message and has no inner exception.
 */
using System;

namespace MDSS_Project
{
    /// <summary>
    /// Raised when a back end can't be reached or answers with an error.
    /// </summary>
    public class ServiceAccessException : Exception
    {
        public ServiceAccessException(string message = null, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class NetworkException : ServiceAccessException
    {
        public NetworkException(string message = null, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class RequestTimeoutException : ServiceAccessException
    {
        public RequestTimeoutException(string message = null, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public class ServerException : ServiceAccessException
    {
        public string ApiErrorResponseMessage { get; }

        /// <summary>
        /// Message is not filled from the response text, so a null message gives Exception's
        /// default text. Display code must read ApiErrorResponseMessage instead.
        /// </summary>
        public ServerException(string apiErrorResponseMessage, string message = null) : base(message)
        {
            ApiErrorResponseMessage = apiErrorResponseMessage;
        }
    }
}
