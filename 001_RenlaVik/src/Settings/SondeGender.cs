/*
 * Names three uppercase gender values: MALE, FEMALE and OTHER.
 */
namespace RenlaVik.Settings
{
    public enum SondeGender
    {
        MALE,
        FEMALE,
        OTHER
    }
}
