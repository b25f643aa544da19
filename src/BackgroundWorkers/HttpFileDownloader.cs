/*
 * Downloads files and probes remote files over HTTP or HTTPS with HttpWebRequest, and for most
 * failures returns status details instead of throwing. DownloadFiles checks connectivity once,
 * then calls DownloadFile for each URI. The overloads that take a date store it in m_lastModified,
 * delegate, and clear it in a finally block, so the date only becomes an If-Modified-Since header
 * for that one call. DownloadFile streams the body to a file named after the last segment of the
 * final response URI and records the status code, or ExpectationFailed when there is no HTTP
 * status. DateLastModified and CheckFile send HEAD requests.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Evritra.EvritraPatchUtility.Util.Logging;

namespace Evritra.EvritraPatchUtility.BackgroundWorkers
{
    /// <summary>
    /// A file downloader utility based on the http protocol.
    /// </summary>
    internal class HttpFileDownloader
    {
        #region FIELDS
        /// <summary>
        /// Sent as the User-Agent header on every request when it is neither null nor empty;
        /// otherwise no User-Agent is set.
        /// </summary>
        private string m_strUserAgent;
        /// <summary>
        /// Milliseconds (120000 = 2 minutes) allowed for reads from the response stream; waiting
        /// for the response itself falls under the request's own Timeout, not this value.
        /// </summary>
        private readonly int m_readWriteTimeOut = 120000; //2 mins
        /// <summary>
        /// Per-call slot read by DownloadFile(Uri, string, bool); it is non-null only while a
        /// date-taking overload runs, and that overload resets it to null in a finally block even
        /// when the call throws.
        /// </summary>
        private DateTime? m_lastModified = null;

        #endregion

        #region MEMEBER METHODS

        /// <summary>
        /// A null or empty agent string leaves the User-Agent header unset on all requests.
        /// </summary>
        public HttpFileDownloader(string strUserAgent)
        {
            m_strUserAgent = strUserAgent;
        }

        /// <summary>
        /// Returns one entry per input URI, in the same order, or null when the connectivity check
        /// returns false or throws. An entry is null when its URI is null or when DownloadFile
        /// threw, for example a ConnectionFailureException for an unreachable host. Other failures
        /// come back as an entry with HttpStatus set, and any existing file of the same name is
        /// deleted first.
        /// </summary>
        public HttpFileDownloadInfo[] DownloadFiles(Uri[] uris, string downloadDir)
        {
            HttpFileDownloadInfo[] downloadInfos = null;

            if (uris == null)
            {
                throw new ArgumentNullException("uris", "The parameter uris is null");
            }
            if (downloadDir == null)
            {
                throw new ArgumentNullException("downloadDir", "The parameter downloadDir is null");
            }
            try 
            {
                // The check runs once for the whole batch; if it returns false the array is never
                // allocated and the method returns null.
                if (Util.NetTools.IsInternetAvailable("download.example"))
                {
                    downloadInfos = new HttpFileDownloadInfo[uris.Length];
                    for (int i = 0; i < uris.Length; i++)
                    {
                        try
                        {
                            if (uris[i] != null)
                            {
                                downloadInfos[i] = DownloadFile(uris[i], downloadDir, true);
                            }
                        }
                        catch (Exception e)
                        {
                            // Logging and moving on keeps one failed URI from stopping the rest of
                            // the batch.
                            EventLogger.WriteException(string.Format(
                                "Exception occurred while HttpFileDownloader downloading files. Error message: {0}",
                                e.Message));
                            downloadInfos[i] = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogger.WriteError(string.Format("HttpFileDownloader download failed: {0}",
                                                     ex.Message));
            }
            return downloadInfos;
        }

        /// <summary>
        /// Behaves like DownloadFiles(Uri[], string), but every request in the batch carries
        /// If-Modified-Since set to lastModified; unlike the single-file overload, this one rejects
        /// a null date.
        /// </summary>
        public HttpFileDownloadInfo[] DownloadFiles(Uri[] uris, DateTime? lastModified, string downloadDir)
        {
            if (lastModified == null)
            {
                throw new ArgumentNullException("lastModified", "The parameter lastModified is null");
            }
            m_lastModified = lastModified;
            try
            {
                return DownloadFiles(uris, downloadDir);
            }
            finally
            {
                // Cleared even when the batch throws, so later calls without a date do not inherit
                // this one.
                m_lastModified = null;
            }
        }


        /// <summary>
        /// Download file based on its uri and lastModification time.
        /// </summary>
        /// <param name="uri">Uri of which to be downloaded.</param>
        /// <param name="lastModified">date/time the file was last modified</param>
        /// <param name="downloadDir">download direct will place the file</param>
        /// <param name="deleteExsitingFile">Indicate whether delete the existing file.</param>
        /// <returns>the downloaded file descriptor.</returns>
        public HttpFileDownloadInfo DownloadFile(Uri uri,
                                                    DateTime? lastModified,
                                                    string downloadDir,
                                                    bool deleteExsitingFile)
        {
            // A null date is allowed here; it simply sends no If-Modified-Since header.
            m_lastModified = lastModified;
            try
            {
                return DownloadFile(uri, downloadDir, deleteExsitingFile);
            }
            finally
            {
                m_lastModified = null;
            }
        }

        /// <summary>
        /// Streams one response body to disk and returns an info object, unless an argument is null
        /// or the server cannot be reached at all. In that case ConnectFailure and
        /// NameResolutionFailure are rethrown as ConnectionFailureException. A failure that has an
        /// HTTP response records that response's status; a failure without one, including I/O
        /// errors, records ExpectationFailed. A partly written file is left in place.
        /// </summary>
        public HttpFileDownloadInfo DownloadFile(Uri uri, string downloadDir, bool deleteExsitingFile)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri", "The parameter uri is null");
            }
            if (downloadDir == null)
            {
                throw new ArgumentNullException("downloadDir", "The parameter downloadDir is null");
            }
            // An empty directory means the process's current directory at the time of the call.
            if (downloadDir == string.Empty)
            {
                downloadDir = Environment.CurrentDirectory;
            }

            HttpFileDownloadInfo downloadInfo = null;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            BinaryReader reader = null;
            BinaryWriter writer = null;
            int len = 1024;
            // Each read fills at most the first len (1024) bytes of the buffer.
            byte[] buff = new byte[len + 1];
            Int32 count = 0, totalBytesRead = 0;
            Int64 filesize = 0;

            try
            {
                downloadInfo = new HttpFileDownloadInfo();
                request = (HttpWebRequest)WebRequest.Create(uri);

                request.AllowAutoRedirect = true;
                request.ReadWriteTimeout = m_readWriteTimeOut;
                if (m_lastModified != null)
                {
                    // Lets the server report the file as unchanged instead of sending the body;
                    // HttpWebRequest reports non-success statuses through WebException, which the
                    // handler below records.
                    request.IfModifiedSince = (DateTime)m_lastModified;
                }

                if (!string.IsNullOrEmpty(m_strUserAgent))
                    request.UserAgent = m_strUserAgent;

                // Redirects are followed, so the response and its ResponseUri describe the final
                // location.
                response = (HttpWebResponse)request.GetResponse();
                if (response != null)
                {
                    downloadInfo.DateLastModified = response.LastModified.ToUniversalTime();
                    downloadInfo.DownloadDir = downloadDir;
                    downloadInfo.HttpStatus = response.StatusCode;

                    // The file name comes from the final URI path, not the requested one. For
                    // example, /patches/v2/fix.cab splits into patches, v2 and fix.cab and gives
                    // fix.cab, while a bare / gives no tokens and a null name.
                    string[] tokens = response.ResponseUri.AbsolutePath.Split(new char[] { '/' },
                                                                     StringSplitOptions.RemoveEmptyEntries);
                    if (tokens == null)
                    {
                        throw new System.IO.InvalidDataException("The FileName tokens from the ResponseUri.AbsolutePath are Null");
                    }
                    downloadInfo.FileName = tokens.Length > 0 ? tokens[tokens.Length - 1] : null;

                    // The directory is created before the name check, so it can exist even when
                    // that check then fails.
                    if (Directory.Exists(downloadDir) == false)
                        Directory.CreateDirectory(downloadInfo.DownloadDir);

                    // InvalidDataException is not an IOException, so the general catch below
                    // handles it and records ExpectationFailed.
                    if (downloadInfo.FileName == null || downloadInfo.FileName.Length == 0)
                    {
                        throw new System.IO.InvalidDataException("No File Name Could be obtained from the URL "+ uri.AbsoluteUri);
                    }

                    // Deleting is required because the file is opened with FileMode.CreateNew,
                    // which throws IOException when the file exists. With deleteExsitingFile
                    // false, an existing file therefore ends in the IOException branch with
                    // ExpectationFailed.
                    if (deleteExsitingFile == true)
                    {
                        if (File.Exists(downloadInfo.AbsoulteFileName))
                            File.Delete(downloadInfo.AbsoulteFileName);
                    }

                    // ContentLength is -1 when the server sends no length.
                    filesize = response.ContentLength;
                    // The encoding only affects character reads; the byte Read calls below copy
                    // raw bytes.
                    reader = new BinaryReader(response.GetResponseStream(), System.Text.Encoding.Default);
                    writer = new BinaryWriter(new FileStream(downloadInfo.AbsoulteFileName,
                                                         FileMode.CreateNew, FileAccess.Write, FileShare.None));
                    //'BinaryReader.Read method returns "total number of bytes read
                    //'BinaryWriter.Write method Writes the given byte array to the underlying stream

                    count = reader.Read(buff, 0, len);
                    // Read returns 0 only at the end of the stream; a read that stalls past
                    // m_readWriteTimeOut throws and is handled by one of the catches below.
                    while (count > 0)
                    {
                        totalBytesRead += count;
                        writer.Write(buff, 0, count);
                        count = reader.Read(buff, 0, len);
                    }

                    // Assume package is downloaded completely (regardless of file size less or equal to server size) if no exception is thrown.
                    if (filesize == totalBytesRead)
                    {
                        downloadInfo.HttpStatus = response.StatusCode;
                    }
                    else
                    {
                        downloadInfo.HttpStatus = response.StatusCode;
                    }
                }
            }
            catch (System.Net.WebException webException)
            {
                EventLogger.WriteException(string.Format(
                    "HttpFileDownloader failed to download the file \"{0}\". Error message: {1}",
                    uri.ToString(), webException.Message));

                // Only these two statuses escape the method, so callers can tell a missing network
                // apart from a server-side failure.
                if (webException.Status == WebExceptionStatus.ConnectFailure ||
                    webException.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    // When network is not connected
                    throw new Exceptions.ConnectionFailureException();
                }

                // Protocol errors such as 404 carry the server's response and status; closing that
                // response frees its connection.
                if (webException.Response != null)
                {
                    downloadInfo.HttpStatus = ((HttpWebResponse)webException.Response).StatusCode;
                    webException.Response.Close();
                }
                else
                {
                    // ExpectationFailed marks failures that produced no HTTP status, for example a
                    // timeout.
                    downloadInfo.HttpStatus = HttpStatusCode.ExpectationFailed;
                }
            }
            catch (System.IO.IOException ioException)
            {
                EventLogger.WriteException(string.Format(
                    "HttpFileDownloader failed to download the file \"{0}\". Error message: {1}",
                    uri.ToString(), ioException.Message));

                downloadInfo.HttpStatus = HttpStatusCode.ExpectationFailed;
            }
            catch (Exception ex)
            {
                EventLogger.WriteException(string.Format(
                    "HttpFileDownloader failed to download the file \"{0}\". Error message: {1}",
                    uri.ToString(), ex.Message));

                downloadInfo.HttpStatus = HttpStatusCode.ExpectationFailed;
            }
            finally
            {
                // Cleanup runs on every path, and each object is closed only if it was created
                // before the failure.
                if (reader != null)
                {
                    reader.Close();
                }
                if (writer != null)
                {
                    writer.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
            return downloadInfo;
        }

        /// <summary>
        /// Returns last modification time of the file specified by its URI.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public DateTime? DateLastModified(Uri uri)
        {
            // Returns the server's Last-Modified time in UTC from a HEAD request, so no body is
            // transferred. Any network or HTTP error is logged and gives null, while a null URI or
            // a scheme other than http or https throws before any request is made.
            if (uri == null)
            {
                throw new ArgumentNullException("uri", "The parameter uri is null");
            }

            // The comparison is case-sensitive, but Uri reports schemes in lower case, so an
            // upper-case HTTPS URI still passes.
            if (uri.Scheme != "http" && uri.Scheme != "https")
            {
                throw new System.IO.InvalidDataException("the uri object must follow the http protocol");
            }

            DateTime? lastModified = null;
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;

            try
            {
                httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpWebRequest.AllowAutoRedirect = true;
                httpWebRequest.Method = "HEAD";
                httpWebRequest.ReadWriteTimeout = m_readWriteTimeOut;
                if (!string.IsNullOrEmpty(m_strUserAgent))
                    httpWebRequest.UserAgent = m_strUserAgent;

                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                if (httpWebResponse != null)
                {
                    lastModified = httpWebResponse.LastModified.ToUniversalTime();
                }

            }
            catch (System.Net.WebException webException)
            {
                EventLogger.WriteException(
                    string.Format("WebException in HttpFileDownloader.DateLastModified. Error message: {0}",
                                  webException.Message));
                lastModified = null;
            }
            catch (Exception exception)
            {
                EventLogger.WriteException(string.Format("Exception in HttpFileDownloader.DateLastModified. Error message: {0}",
                    exception.Message));
                lastModified = null;
            }
            finally
            {
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }

            return lastModified;
        }

        /// <summary>
        /// Returns true only when a HEAD request, after redirects, ends with exactly 200 OK; any
        /// other success status such as 204, any error status, and any exception give false.
        /// </summary>
        public bool CheckFile(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri", "The parameter uri is null");
            }

            if (uri.Scheme != "http" && uri.Scheme != "https")
            {
                throw new System.IO.InvalidDataException("the uri object must follow the http protocol");
            }

            bool fileExists = false;
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;

            try
            {
                httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpWebRequest.AllowAutoRedirect = true;
                httpWebRequest.Method = "HEAD";
                httpWebRequest.ReadWriteTimeout = m_readWriteTimeOut;
                if (!string.IsNullOrEmpty(m_strUserAgent))
                {
                    httpWebRequest.UserAgent = m_strUserAgent;
                }

                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                if (httpWebResponse != null && httpWebResponse.StatusCode == HttpStatusCode.OK)
                {
                    fileExists = true;
                }

            }
            catch (System.Net.WebException webException)
            {
                EventLogger.WriteException(
                    string.Format("WebException in HttpFileDownloader.CheckFile. Error message: {0}",
                    webException.Message));
            }
            catch (Exception exception)
            {
                EventLogger.WriteException(string.Format("Exception in HttpFileDownloader.CheckFile. Error message: {0}",
                    exception.Message));
            }
            finally
            {
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }

            return fileExists;
        }
        #endregion
    }
}
