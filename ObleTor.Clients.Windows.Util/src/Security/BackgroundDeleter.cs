namespace ObleTor.Clients.Windows.Util.Security
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using NLog;

    /// <summary>
    /// Deletes a folder after a delay, in the background, trying again while a file in it is
    /// still in use.
    /// </summary>
    public static class BackgroundDeleter
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private const int Attempts = 10;

        public static Task DeleteDirectory(string path, bool recursive, TimeSpan delay)
        {
            return Task.Run(async () =>
            {
                // The delay comes before every attempt, including the first. With 10 attempts, the
                // total wait is at least 10 times delay.
                for (int attempt = 0; attempt < Attempts; attempt++)
                {
                    await Task.Delay(delay);
                    // Only IOException and UnauthorizedAccessException are retried. Any other
                    // exception faults the returned task.
                    try
                    {
                        // A folder that is already gone counts as success and ends the loop.
                        if (Directory.Exists(path))
                            Directory.Delete(path, recursive);
                        return;
                    }
                    catch (IOException e)
                    {
                        logger.Debug("Could not delete {0} yet: {1}", path, e.Message);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        logger.Debug("Could not delete {0} yet: {1}", path, e.Message);
                    }
                }
                // After the last attempt the folder is left in place. Only a warning records it.
                logger.Warn("Gave up deleting {0}", path);
            });
        }
    }
}
