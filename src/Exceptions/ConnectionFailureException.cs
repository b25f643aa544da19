/*
 * Thrown by HttpFileDownloader.DownloadFile when a connection cannot be opened or the host name
 * cannot be resolved, so callers can tell network absence from other download failures.
 */
namespace Evritra.EvritraPatchUtility.Exceptions
{
    [global::System.Serializable]
    public class ConnectionFailureException : global::System.Exception
    {
        public ConnectionFailureException() { }
        public ConnectionFailureException(string message) : base(message) { }
        public ConnectionFailureException(string message, global::System.Exception inner) : base(message, inner) { }
        protected ConnectionFailureException(
            global::System.Runtime.Serialization.SerializationInfo info,
            global::System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
