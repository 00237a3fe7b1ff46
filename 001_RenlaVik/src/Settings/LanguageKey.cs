/*
 * Lists three language codes as enum members: en, es and fr.
 */
namespace RenlaVik.Settings
{
    public enum LanguageKey
    {
        en,
        es,
        fr
    }   
}
