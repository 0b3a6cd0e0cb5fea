/*
 * Wraps a reader failure as an exception with a user text, a log text and a numeric status. The
 * short constructor calls the full one with no inner exception, and the full one gives the user
 * text to Exception.
 */
using System;

namespace ComponenteLumidigm.Fingerprint
{
    /// <summary>
    /// A reader failure: Message is for the user, InternalMessage for the log, and StatusCode is
    /// the value of the Code that ReaderEvent.Failed receives.
    /// </summary>
    class ReaderException : Exception
    {
        /// <summary>
        /// Members take their values from their position, starting at zero, so inserting or
        /// reordering them shifts every StatusCode that follows.
        /// </summary>
        public enum Code
        {
            DLL_NOT_FOUND,
            ERROR_LUMI_QUERY_NUMBER_DEVICES,
            NO_DEVICES_FOUND,
            ERROR_LUMI_QUERY_DEVICE,
            ERROR_LUMI_INIT,
            ERROR_SET_PRESENCE_DETECTION_MODE,
            ERROR_GET_PROCESSING_MODE,
            ERROR_SET_PROCESSING_MODE,
            ERROR_LUMI_SET_OPTION,
            ERROR_LUMI_GET_IMAGE_PARAMS,
            LUMI_STATUS_ERROR_TIMEOUT,
            LUMI_STATUS_CANCELLED_BY_USER,
            ERROR_LUMI_CAPTURE_EX,
            ERROR_LUMI_MATCH,
            UNEXPECTED_ERROR,
            ERROR_LUMI_GET_DEVICE_CAPS
        }

        public ReaderException(string message, string internalMessage, Code code)
            : this(message, internalMessage, code, null)
        {
        }

        public ReaderException(string message, string internalMessage, Code code, Exception innerException)
            : base(message, innerException)
        {
            InternalMessage = internalMessage;
            // The cast keeps only the number, so NO_DEVICES_FOUND becomes 2, and the enum value
            // itself is not stored.
            StatusCode = (int)code;
        }

        public string InternalMessage { get; }

        public int StatusCode { get; }
    }
}
