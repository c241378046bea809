using System.Drawing;
using System.Resources;

namespace NorviVo
{
    /// <summary>
    /// The pictures of the contract dialog's steps (Vorlagen.resx): done and next.
    /// </summary>
    internal static class Vorlagen
    {
        private static readonly ResourceManager ResourceManager = new ResourceManager("NorviVo.Vorlagen", typeof(Vorlagen).Assembly);

        internal static Bitmap done => (Bitmap)ResourceManager.GetObject("done");

        internal static Bitmap next => (Bitmap)ResourceManager.GetObject("next");
    }
}
