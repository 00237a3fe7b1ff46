/*
 * Names two vendor kinds: OtherLabs and obravo.
 */
namespace RenlaVik.Settings
{
    public enum VendorTypes
    {
        OtherLabs,
        obravo
    }
}
