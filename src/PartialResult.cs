using Siemens.Welrator.Hmi.Utah.Common.Base;

namespace Siemens.Welrator.Hmi.Utah.Database.Transformer
{
    /// <summary>
    /// Our cached object (not yet completely resolved, only when 
    /// needed)
    /// </summary>
    public class PartialResult
    {
        /// <summary>
        /// Pairs a cached object with its persist object; both fields are public and assigned as
        /// given, with no null check.
        /// </summary>
        public ICachedObject CachedObject;
        public IHmiPersistObject PersistObject;

        public PartialResult(ICachedObject cachedObject, IHmiPersistObject persistObject)
        {
            // Kept as given, so the pair can be resolved later when needed.
            this.CachedObject = cachedObject;
            this.PersistObject = persistObject;
        }
    }
}
