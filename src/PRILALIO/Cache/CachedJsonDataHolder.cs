/*
 * Contract for objects that supply cached JSON data together with its cache directory and
 * filename.
 */
namespace Prilalio.Cache
{
    public interface CachedJsonDataHolder
    {
        CachedJsonData GetJsonData();
        string GetCacheDirectory();
        string GetCacheFilename();
    }
}
