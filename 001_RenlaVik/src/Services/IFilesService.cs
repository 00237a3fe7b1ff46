/*
 * Declares file operations: a storage directory, downloading a URL into a folder, an
 * OnFileDownloaded event, and opening a path.
 */
using System;

namespace RenlaVik.Services
{
    public interface IFilesService
    {
        string StorageDirectory { get; }
        void DownloadFile(string url, string folder);
        event EventHandler<Helpers.DownloadEventArgs> OnFileDownloaded;
        void OpenFile(string path);
    }
}
