using System;
using System.IO;
using System.Net;
using System.ComponentModel;
using Evritra.EvritraPatchUtility.Util.Logging;

namespace Evritra.EvritraPatchUtility.Engine
{
    /// <summary>
    /// Download package file from server
    /// </summary>
    internal class PatchDownloader
    {

        #region members
        private const int BUFSIZE = 4096;   //Buffer size
        private string m_ServerPath;        //Server path
        private string m_LocalPath;         //Local path
        private BackgroundWorker bWorker;   //BacgorundWorker

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="serverPath">Cab file path on server</param>
        /// <param name="localPath">The path on local machine. Using to save the downloaded file</param>
        /// <param name="bgw">BackgroundWorker that the download task will execute in</param>
        public PatchDownloader(string serverPath, string localPath, BackgroundWorker bgw)
        {
            m_ServerPath = serverPath;
            m_LocalPath = localPath;
            bWorker = bgw;
        }

        /// <summary>
        /// Download files from server to local machine. Call WriteToFile() implementation.
        /// </summary>
        /// <param name="totalSize">Total size of file on server</param>
        /// <param name="downloadedBytes">Downloaded bytes. for progress bar.</param>
        /// <param name="counter">Accumulated os times downloading was perofrmed.</param>
        /// <param name="bDownloading">Downloading or not</param>
        /// <param name="e">Event</param>
        /// <returns></returns>
        public bool Download(ref long totalSize, ref long downloadedBytes, ref int counter, ref bool bDownloading, DoWorkEventArgs e)
        {
            // Validation also creates the local file's directory when it is missing.
            if (!ValidateDownloadParameters(m_ServerPath, m_LocalPath))
            {
                EventLogger.WriteError("Server path or local path is not valid.");
                return false;
            }

			bool bDownloadStatus = false;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream responseStream = null;

            try {
                request = (HttpWebRequest)WebRequest.Create(m_ServerPath);
                response = (HttpWebResponse)request.GetResponse();

                // Set only once a response has arrived. It is not cleared here on failure or on
                // completion.
                bDownloading = true;
                // A ContentLength of zero or less keeps the caller's totalSize. HttpWebResponse
                // reports -1 when the server sends no length.
                if (response.ContentLength > 0) {
                    totalSize = response.ContentLength;
                }

                responseStream = response.GetResponseStream();

                WriteToFile(m_LocalPath, responseStream, totalSize, ref downloadedBytes, ref counter);
                if (response.ContentLength < 0) {
                    totalSize = downloadedBytes;    // No length from the server: what the stream gave is the whole file.
                }
				// Success needs every expected byte, so a cancelled transfer stops short and
				// returns false. downloadedBytes is added to, not reset, so this comparison
				// assumes the caller starts it at 0.
				if(totalSize == downloadedBytes) {
					bDownloadStatus = true;
				}
            }
            catch (WebException ex) {
                // WebException has to be caught before the general Exception clause. Both clauses
                // log and return false.
                EventLogger.WriteException(string.Format("WebException occurred when getting response, error message: {0}", ex.Message));
                return false;
            }
            catch (Exception ex) {
                EventLogger.WriteException(string.Format("Exception occurred when getting web response. Error message: {0}", ex.Message));
                return false;
            }
            finally {
                if (response != null) {
                    response.Close();
                }
            }

            return bDownloadStatus;
        }

        /// <summary>
        /// Validate server path and local path
        /// </summary>
        /// <param name="serverPath">Cab file path on server</param>
        /// <param name="localPath">The path on local machine. Using to save the downloaded file</param>
        /// <returns></returns>
        private static bool ValidateDownloadParameters(string serverPath, string localPath)
        {
            bool bIsValid = false;
            if (string.IsNullOrEmpty(serverPath) || string.IsNullOrEmpty(localPath))
            {
                EventLogger.WriteError("ServerPath or LocalPath is null or empty.");
            }
            else if (!Uri.IsWellFormedUriString(serverPath, UriKind.Absolute))
            {
                EventLogger.WriteError(string.Format("ServerPath {0} is not a well-formed Uri string.", serverPath));
            }
            else
            {
                try
                {
                    string directory = Path.GetDirectoryName(localPath);

                    // GetDirectoryName returns an empty string for a bare file name. That path
                    // stays relative to the current directory and needs no directory created.
                    if (directory != string.Empty && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    bIsValid = true;
                }
                catch (ArgumentException ex)
                {
                    EventLogger.WriteException(string.Format("Exception occurred when validating serverpath and localpath, error message: {0}", ex.Message));
                }
                catch (Exception ex)
                {
                    EventLogger.WriteException(string.Format("Exception occurred when validating serverpath and localpath, error message: {0}", ex.Message));
                }
            }
            return bIsValid;
        }

        /// <summary>
        /// Write downloadded stream to file on local machine
        /// </summary>
        /// <param name="localFile"></param>
        /// <param name="responseStream"></param>
        /// <param name="totalSize"></param>
        /// <param name="downloadedBytes"></param>
        /// <param name="counter"></param>
        private void WriteToFile(string localFile, Stream responseStream, long totalSize, ref long downloadedBytes, ref int counter)
        {
            // FileMode.Create truncates any existing file at this path.
            using (FileStream outputStream = new FileStream(localFile, FileMode.Create, FileAccess.Write))
            {
                byte[] data = new byte[BUFSIZE];
                int numRead = responseStream.Read(data, 0, BUFSIZE);


                while (numRead > 0)
                {
                    // Cancellation is checked after a read and before writing, so the chunk just
                    // read is dropped.
                    if (bWorker != null && bWorker.CancellationPending)
                    {
                        break;
                    }

                    outputStream.Write(data, 0, numRead);
                    downloadedBytes += numRead;

                    // Progress is reported only while below totalSize, so 100 is never reported
                    // here. A totalSize of 0 or less never reaches the division. Example: 4096 of
                    // 10000 bytes reports 40.
                    if (downloadedBytes < totalSize)
                    {
                        if (bWorker != null)
                        {
                            bWorker.ReportProgress((int)(100 * downloadedBytes / totalSize));
                        }
                    }

                    // Counts written chunks of up to BUFSIZE bytes.
                    counter++;
                    numRead = responseStream.Read(data, 0, BUFSIZE);
                }
            }// end using


        }
    }
}
