namespace BelraVel.Util.Cache
{
    /// <summary>
    /// Manager class for getting the suitable cache provider instance for
    /// this operating system
    /// </summary>
    public static class CacheManager
    {
        /// <summary>
        /// If the operating system is suitable for usage of ROT or
        /// not is found and the suitable cache object is returned
        /// </summary>
        /// <returns>
        /// A cache object that can be used for creation and retrieval
        /// of cached object instances.
        /// </returns>
        public static ICache GetCache()
        {
            // Always returns a new in-process cache; instances share static storage, so every
            // returned object sees the same entries.
            return new CorridorCache();
        }
    }
}
