namespace RenlaVik.ViewModels
{
    /// <summary>
    /// The image page: the path of the image file it shows.
    /// </summary>
    public class ImageViewModel : BaseViewModel
    {
        #region Properties

        private string _filePath;

        public string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
                NotifyPropertyChanged("FilePath");
            }
        }

        #endregion

        #region Constructor

        public ImageViewModel(string filePath)
        {
            FilePath = filePath;
        }

        #endregion
    }
}
