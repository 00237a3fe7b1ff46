/*
 * Enumerates eleven tile kinds, from About through Order, as named constants.
 */
namespace RenlaVik.Settings
{
    public enum TileType
    {
        About,
        Settings,
        Notifications,
        Testing,
        MedicalHistory,
        DailyScreening,
        Risk,
        RTW,
        DailySymptomsTracker,
        Attestation,
        Order
    }
}
