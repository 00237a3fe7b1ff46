/*
 * Carries an app version string and whether updating is compulsory.
 */
namespace RenlaVik.Models
{
    public class VersionUpdateModel
    {
        public string AppVersion { get; set; }
        public bool IsAppUpdateCompulsory { get; set; }
	}
}
