/*
 * Looks up UI strings by key in the resources embedded for this class; a key that is not found
 * gives null.
 */
using System.Resources;

namespace Localization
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
