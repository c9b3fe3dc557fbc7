using System.Drawing;
using System.Resources;

namespace SolvaTra
{
    /// <summary>
    /// Acces aux ressources de Resource1.resx
    /// </summary>
    internal class Resource1
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("SolvaTra.Resource1", typeof(Resource1).Assembly);
                return resourceMan;
            }
        }

        internal static Bitmap glorious_ultralight
        {
            get { return (Bitmap)ResourceManager.GetObject("glorious_ultralight"); }
        }
    }
}
