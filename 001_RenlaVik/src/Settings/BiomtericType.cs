/*
 * Enumerates biometric sensor kinds, from none to face; each member carries a Description
 * attribute that holds a readable label.
 */
using System.ComponentModel;

namespace RenlaVik.Settings
{
    public enum BiomtericType
    {
        /// <summary>
        /// No biometric sensor identified (yet).
        /// </summary>
        [Description("None")]
        none,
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
