using Xamarin.Forms;

namespace RenlaVik.Controls
{
    /// <summary>
    /// An entry drawn with rounded corners and a coloured border line. With no platform renderer
    /// the two values are kept for the platform and the entry behaves as a plain Entry.
    /// </summary>
    public class RoundedEntry : Entry
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(RoundedEntry), 0);

        public static readonly BindableProperty LineColorProperty =
            BindableProperty.Create(nameof(LineColor), typeof(Color), typeof(RoundedEntry), Color.Default);

        public int CornerRadius
        {
            get { return (int)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public Color LineColor
        {
            get { return (Color)GetValue(LineColorProperty); }
            set { SetValue(LineColorProperty, value); }
        }
    }
}
