namespace RenlaVik.Converters
{
    /// <summary>
    /// The opposite of the bound flag, both ways (as BooleanConverter).
    /// </summary>
    public class InverterConverter : BooleanConverter
    {
    }
}
