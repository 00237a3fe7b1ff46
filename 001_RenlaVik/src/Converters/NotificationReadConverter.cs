namespace RenlaVik.Converters
{
    /// <summary>
    /// True while the bound item is not read (or not uploaded) yet: shows the pending mark.
    /// </summary>
    public class NotificationReadConverter : BooleanConverter
    {
    }
}
