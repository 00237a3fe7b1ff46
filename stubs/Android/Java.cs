// Stand-in for Mono.Android (Java.Lang, Java.IO, Java.Net, Java.Util).
using System;
using System.Globalization;

namespace Java.Lang
{
    /// <summary>
    /// Base of every Java-side object; a Java.Lang.Object[] converts to it, as in the bindings.
    /// </summary>
    public class Object
    {
        public static implicit operator Object(Object[] value) => value == null ? null : new global::Android.Runtime.JavaArray<Object>(value);
    }

    public class String : Object
    {
        readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public override string ToString() => value;
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }

        public void PrintStackTrace() => Console.Error.WriteLine(this);
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

namespace Java.IO
{
    /// <summary>
    /// A file path on this machine, read and created through System.IO.
    /// </summary>
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

        public bool Mkdirs()
        {
            if (Exists())
            {
                return false;
            }
            System.IO.Directory.CreateDirectory(Path);
            return true;
        }

        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            string folder = directory?.AbsolutePath ?? System.IO.Path.GetTempPath();
            // No check on the prefix here, while Java throws when it is shorter than three
            // characters.
            string path = System.IO.Path.Combine(folder, prefix + Random.Shared.NextInt64(1, long.MaxValue) + (suffix ?? ".tmp"));
            System.IO.File.Create(path).Dispose();
            return new File(path);
        }

        public override string ToString() => Path;
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class UnsupportedEncodingException : IOException
    {
        public UnsupportedEncodingException() { }
        public UnsupportedEncodingException(string message) : base(message) { }
    }
}

namespace Java.Net
{
    public static class URLEncoder
    {
        /// <summary>
        /// The encoding name is ignored and a space becomes %20, while Java's URLEncoder gives '+'
        /// for a space and throws for an unknown encoding.
        /// </summary>
        public static string Encode(string s, string enc) => Uri.EscapeDataString(s);
    }
}

namespace Java.Util
{
    /// <summary>
    /// The device locale is the culture of this process's user interface.
    /// </summary>
    public class Locale : Java.Lang.Object
    {
        public string Language { get; private set; }

        public static Locale GetDefault(Category category) => new Locale { Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName };

        public sealed class Category : Java.Lang.Object
        {
            public static Category Display { get; } = new Category();
        }
    }
}
