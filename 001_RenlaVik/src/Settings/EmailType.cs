/*
 * Names three email kinds: Risk, Daily and Attestation.
 */
namespace RenlaVik.Settings
{
    public enum EmailType
    {
        Risk,
        Daily,
        Attestation
    }
}
