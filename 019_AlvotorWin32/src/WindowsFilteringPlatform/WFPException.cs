using System;


namespace Alvotor.Win32.WindowsFilteringPlatform
{
    /// <summary>
    /// Custom exception handling for <see cref="WFPNative.FWP_E"/> codes.
    /// </summary>
    public class WFPException : Exception
    {
        #region Private members

        private WFPNative.FWP_E _error;

        #endregion

        #region Public interface

        /// <summary>
        /// Error code of the exception
        /// </summary>
        public WFPNative.FWP_E Error
        {
            get { return _error; }
            // Private setter: the code is fixed when the exception is constructed.
            private set { _error = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Create an instance of the exception with a specific error code
        /// </summary>
        /// <param name="error">Error code</param>
        public WFPException(WFPNative.FWP_E error)
            : base()
        {
            // With no message, the default Exception text is used and Message still appends the
            // code.
            Error = error;
        }

        /// <summary>
        /// Create an instance of the exception with a specific error code and custom message.
        /// The code will be appended to the end of the given message.
        /// </summary>
        /// <param name="error">Error code</param>
        /// <param name="message">Custom message of the exception</param>
        public WFPException(WFPNative.FWP_E error, string message)
            : base(message)
        {
            Error = error;
        }

        /// <summary>
        /// Create an instance of the exception with a specific error code, custom message, and inner exception.
        /// The code will be appended to the end of the given message.
        /// </summary>
        /// <param name="error">Error code</param>
        /// <param name="message">Custom message of the exception</param>
        /// <param name="innerException">Inner exception</param>
        public WFPException(WFPNative.FWP_E error, string message, Exception innerException)
            : base(message, innerException)
        {
            Error = error;
        }

        #endregion

        #region Overrides

        public override string Message
        {
            get
            {
                // Every message ends with the error code's enum name in brackets, e.g. "Failed to
                // open WFP." followed by " (" + Error + ")".
                return base.Message + " (" + Error.ToString() + ")";
            }
        }
        #endregion
    }
}
