/*
 * Names three password check results: requirement mismatch, maximum length and minimum length.
 */
namespace RenlaVik.Settings
{
    public enum PasswordCheckRespFrom
    {
        PasswordMismatchRequirement,
        PasswordMaxLength,
        PasswordMinLength
    }
}
