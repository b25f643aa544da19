using System;

namespace Evritra.EvritraPatchUtility.Exceptions
{
    /// <summary>
    /// Thows when Lpu running as application folder patch mode and cannot find a WER ID.
    /// </summary>
    [Serializable]
    class WEREventIDNotFoundException : Exception
    {
        public WEREventIDNotFoundException()
            : base()
        {
        }

        public WEREventIDNotFoundException(string message)
            : base(message)
        {
        }

        public WEREventIDNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Needed alongside [Serializable] so the exception can be rebuilt when deserialized.
        /// </summary>
        protected WEREventIDNotFoundException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

    }
}
