using RenlaVik.Settings;

namespace RenlaVik.Models
{
    /// <summary>
    /// A tile of the home menu; Url is the web page of a screening tile. The site key picker
    /// reuses it for its images, with IsNotification marking the chosen one.
    /// </summary>
    public class TileItem
    {
        public string Title { get; set; }
        public string ImageName { get; set; }
        public string Url { get; set; }
        public bool IsNotification { get; set; }
        public TileType Type { get; set; }
    }
}
