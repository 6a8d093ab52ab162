/*
 * Looks up two bitmaps by name through one shared ResourceManager built for this type, and casts
 * each lookup to Bitmap every time the property is read.
 */
using System.Drawing;
using System.Resources;

namespace JalreBex.BelneTo.Revit.Properties
{
    internal class Resources
    {
        private static readonly ResourceManager resourceManager = new ResourceManager(typeof(Resources));

        internal static Bitmap TmLogo
        {
            get { return (Bitmap)resourceManager.GetObject("TmLogo"); }
        }

        internal static Bitmap Information_Sign
        {
            get { return (Bitmap)resourceManager.GetObject("Information_Sign"); }
        }
    }
}
