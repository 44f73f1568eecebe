// Placeholder for the picture of 001's Lic.WarningForm: the art is not shipped, so the form shows
// a blank image of the picture box's size.
using System.Drawing;

namespace CommonObjects.Properties
{
    internal class Resources
    {
        internal static Bitmap _3
        {
            get { return new Bitmap(57, 51); }
        }
    }
}
