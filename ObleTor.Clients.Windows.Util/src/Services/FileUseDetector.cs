namespace ObleTor.Clients.Windows.Util.Services
{
    using System.IO;

    /// <summary>
    /// Tells whether a file is in use: it is while it can't be opened for writing.
    /// </summary>
    public class FileUseDetector
    {
        public FileUseDetector(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public bool IsInUse
        {
            get
            {
                try
                {
                    using (new FileStream(Path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                        return false;
                    }
                }
                catch (IOException)
                {
                    return File.Exists(Path);
                }
                catch (System.UnauthorizedAccessException)
                {
                    return true;
                }
            }
        }
    }
}
