/*
 * Names four medical history kinds, from vaccination to document.
 */
namespace RenlaVik.Settings
{
    public enum MedicalHistoryType
    {
        vaccination,
        antibodytitertest,
        testing,
        document
    }
}
