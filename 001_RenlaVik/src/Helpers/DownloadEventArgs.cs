namespace RenlaVik.Helpers
{
    /// <summary>
    /// Declare custom EventArgs class
    /// </summary>
    public class DownloadEventArgs : System.EventArgs
    {
        /// <summary>
        /// True when the file was saved.
        /// </summary>
        public bool FileSaved;

        public DownloadEventArgs(bool isSuccessful)
        {
            FileSaved = isSuccessful;
        }
    }


}
