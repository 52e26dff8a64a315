using UnityEngine;

namespace com.lordelix.TIAD
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Clones an inactive template next to it (under the template's parent, or under the
        /// caller when the template has none) and activates the clone. The template itself stays
        /// inactive, so callers can clear the active siblings and keep it.
        /// </summary>
        public static T InstantiateTemplate<T>(this Component owner, T template) where T : Component
        {
            T clone = Object.Instantiate(template);
            Transform parent = template.transform.parent != null ? template.transform.parent : owner.transform;
            clone.transform.SetParent(parent, false);
            clone.gameObject.SetActive(true);
            return clone;
        }
    }
}
