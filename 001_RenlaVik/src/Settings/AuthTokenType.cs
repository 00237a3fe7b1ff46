/*
 * Names the auth token kinds; SondeBasic is used for Sonde token fetches.
 */
namespace RenlaVik.Settings
{
    public enum AuthTokenType
    {
        ObraVoBasic,
        ObraVoBearer,
        SondeBasic,
        SondeBearer,
        MaintenanceBasic
    }
}
