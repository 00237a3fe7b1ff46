/*
 * Per-employer help settings with three separate help text fields, Help, HelpES and HelpFR. The
 * audit fields and ids are all strings, and the class holds data only.
 */
namespace RenlaVik.Models
{
    public class HelpConfigModel
    {
        public string CreatedBy { get; set; }
        public string CreatedDate { get; set; }
        public string EmployerId { get; set; }
        public string EmployerName { get; set; }
        public string Help { get; set; }
        public string HelpES { get; set; }
        public string HelpFR { get; set; }
        public string ModifiedBy { get; set; }
        public string ModifiedDate { get; set; }
    }
}
