/*
 * Holds three flags: whether a testing package exists, whether consent is unsigned, and whether
 * remind-me-later is hidden.
 */
using RenlaVik.Helpers;

namespace RenlaVik.Models
{
    //TestingStatusModel
    public class TestingStatusModel
    {
        public bool HasTestingPackage { get; set; }

        public bool ConsentNotSigned { get; set; }

        public bool HideRemindMeLater { get; set; }
    }
}
