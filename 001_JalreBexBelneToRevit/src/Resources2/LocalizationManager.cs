using System.Resources;

namespace Resources2
{
    internal static class LocalizationManager
    {
        private static readonly ResourceManager resourceManager = new ResourceManager(typeof(LocalizationManager));

        internal static string GetString(string key)
        {
            return resourceManager.GetString(key);
        }
    }
}
