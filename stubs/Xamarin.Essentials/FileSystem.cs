// Stand-in for Xamarin.Essentials FileSystem, FileBase, FileResult, ReadOnlyFile and ShareFile:
// the app's folders live under StandInHost.AppDataDirectory; a file is a path on this machine.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The app's data folder and its cache folder, created when asked for.
    /// </summary>
    public static class FileSystem
    {
        public static string AppDataDirectory => Directory.CreateDirectory(StandInHost.AppDataDirectory).FullName;

        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(StandInHost.AppDataDirectory, "cache")).FullName;
    }

    /// <summary>
    /// A file by its full path; its content type comes from its extension unless given.
    /// </summary>
    public class FileBase
    {
        private static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>
        {
            { ".pdf", "application/pdf" },
            { ".doc", "application/msword" },
            { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { ".bmp", "image/bmp" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".png", "image/png" },
        };

        public FileBase(string fullPath)
            : this(fullPath, null)
        {
        }

        public FileBase(string fullPath, string contentType)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
            ContentType = contentType
                ?? (ContentTypes.TryGetValue(Path.GetExtension(fullPath).ToLowerInvariant(), out var type) ? type : "application/octet-stream");
        }

        public string FullPath { get; }

        public string FileName { get; }

        public string ContentType { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath)
            : base(fullPath)
        {
        }
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath)
            : base(fullPath)
        {
        }
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath)
            : base(fullPath)
        {
        }
    }
}
