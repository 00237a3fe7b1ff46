using Xamarin.Forms;

namespace RenlaVik.Controls
{
    /// <summary>
    /// A button whose text may run over more than one line; with no platform renderer it is a
    /// plain Button.
    /// </summary>
    public class MultiLineButton : Button
    {
    }
}
