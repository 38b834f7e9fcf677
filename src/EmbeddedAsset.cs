/*
 * Opens a resource embedded in this assembly, or returns null when the assembly has no resource at
 * the given path.
 */
using System.IO;
using System.Reflection;

namespace TrollVisualUpgrade
{
    public static class EmbeddedAsset
    {
        public static Stream LoadEmbeddedAsset(string assetPath)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            // Resource names are the assembly name, a dot, then the dotted path, so
            // "Assets.Bundles.trollreplacement" gets the assembly name and a dot in front.
            string resourcePath = assembly.GetName().Name + "." + assetPath;

            if (assembly.GetManifestResourceInfo(resourcePath) != null)
            {
                return assembly.GetManifestResourceStream(resourcePath);
            }

            return null;
        }
    }

}
