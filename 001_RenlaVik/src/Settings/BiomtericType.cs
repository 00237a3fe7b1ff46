using System.ComponentModel;

namespace RenlaVik.Settings
{
    /// <summary>
    /// Description holds the text shown to users; the member names are used as keys.
    /// </summary>
    public enum BiomtericType
    {
        [Description("Biometric")]
        biometric,
        [Description("Finger print")]
        fingerprint,
        [Description("Touch ID")]
        touchID,
        [Description("Face ID")]
        faceID,
        [Description ("Face")]
        face
    }
}
