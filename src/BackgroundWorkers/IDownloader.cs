/*
 * Contract for copying a file from a source path to a destination path.
 */
namespace Evritra.EvritraPatchUtility.BackgroundWorkers
{
    interface IDownloader
    {
        void Download(string srcPath, string destPath);
    }
}
