/*
 * Holds the outcome of one file download: the folder and name the file was saved under, the HTTP
 * status, and an optional last-modified date. All four values are plain settable properties, and
 * AbsoulteFileName joins folder and name again on every read.
 */
using System;
using System.IO;
using System.Net;

namespace Evritra.EvritraPatchUtility.BackgroundWorkers
{
    /// <summary>
    /// The result of a file downloaded by <see cref="HttpFileDownloader"/>
    /// </summary>
    internal class HttpFileDownloadInfo
    {
        private DateTime? dateLastModified = null;
        private string downloadDir;
        private string fileName;
        private HttpStatusCode httpStatus;

        public DateTime? DateLastModified
        {
            get { return dateLastModified; }
            set { dateLastModified = value; }
        }

        public string DownloadDir
        {
            get { return downloadDir; }
            set { downloadDir = value; }
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public HttpStatusCode HttpStatus
        {
            get { return httpStatus; }
            set { httpStatus = value; }
        }

        /// <summary>
        /// Full path of the downloaded file
        /// </summary>
        public string AbsoulteFileName
        {
            // Path.Combine throws on a null part, so DownloadDir and FileName must both be set
            // before this is read. A rooted FileName replaces the folder entirely.
            get { return Path.Combine(downloadDir, fileName); }
        }
    }
}
