/*
 * Defines an ImageAlignment enum with two values, Left and Right.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenlaVik.Controls
{
    public enum ImageAlignment
    {
        Left,
        Right
    }
}
