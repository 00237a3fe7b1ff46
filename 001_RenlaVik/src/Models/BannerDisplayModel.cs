/*
 * Groups two display flags, one for the banner and one for the menu, with a maintenance warning
 * text.
 */
namespace RenlaVik.Models
{
    public class BannerDisplayModel
    {
        public bool ShouldShowBanner { get; set; }
        public bool ShouldShowMenu { get; set; }
        public string MaintainanceWarningString { get; set; }
    }
}
