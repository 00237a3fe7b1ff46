/*
 * Declares one call that returns a duration, as a double, for a named file.
 */
namespace RenlaVik.Services
{
    public interface IPlayService
    {
        double GetDuration(string fileName);
    }
}
