// Stand-in for MvvmCross's platform resource loader (the Android assets / iOS bundle files): the
// app's local HTML pages, which ServiceApp.Core carries as resources named by their file names.
using System.IO;
using System.Reflection;
using MvvmCross.Base;
using ServiceApp.Core;

namespace ServiceApp.Platform
{
    public class ResourceLoader : IMvxResourceLoader
    {
        private static readonly Assembly Resources = typeof(CoreApp).Assembly;

        public bool ResourceExists(string resourcePath) => Resources.GetManifestResourceInfo(resourcePath) != null;

        public string GetTextResource(string resourcePath)
        {
            using (var stream = Resources.GetManifestResourceStream(resourcePath) ?? throw new FileNotFoundException("No such resource", resourcePath))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
