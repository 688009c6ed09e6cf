// A plain stand-in of the Android platform for running the app on .NET: java.io.File, a path on the
// machine's file system (System.IO.Path), and java.io.IOException.
namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname ?? throw new System.ArgumentNullException(nameof(pathname));
        }

        /// <summary>The path as given.</summary>
        public string Path { get; }

        /// <summary>The path made absolute against the current directory.</summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path.Length == 0 ? "." : Path);

        /// <summary>The last part of the path.</summary>
        public string Name => System.IO.Path.GetFileName(Path);

        public override string ToString() => Path;
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }
}
