/*
 * On mobile platforms only, resizes a UI element once at Start. Its anchors are scaled about a
 * fixed point, its size delta is scaled by the same factors, and each child LayoutElement's
 * minimum and preferred sizes are scaled by a separate pair of factors.
 */
using UnityEngine;
using UnityEngine.UI;
using com.lordelix.TIAD;

namespace com.lordelix.TIAD
{
    public class UIPlatformScaling : MonoBehaviour
    {
        [SerializeField]
        private Vector2 rectScalar = Vector2.one;
        
        [SerializeField]
        private Vector2 layoutElementScalar = Vector2.one;
        
        [SerializeField]
        private Vector2 scaleFromAnchor = new Vector2(0.5f, 0.5f);

        private void Start()
        {
            if (!Application.isMobilePlatform)
            {
                return;
            }

            // The factors multiply the current values, so running this a second time would
            // compound them.
            RectTransform rectTransform = GetComponent<RectTransform>();

            ScaleAnchors(rectTransform);

            Vector2 sizeDelta = rectTransform.sizeDelta;

            sizeDelta.x *= rectScalar.x;
            sizeDelta.y *= rectScalar.y;

            rectTransform.sizeDelta = sizeDelta;
            
            // Includes this object's own LayoutElement, if it has one, and skips inactive
            // children.
            var children = GetComponentsInChildren<LayoutElement>();
            
            foreach (var child in children)
            {
                child.minWidth *= layoutElementScalar.x;
                child.minHeight *= layoutElementScalar.y;
                child.preferredWidth *= layoutElementScalar.x;
                child.preferredHeight *= layoutElementScalar.y;
            }
        }

        /// <summary>
        /// Scales each anchor's offset from scaleFromAnchor. For example, anchorMax (1,1) around
        /// (0.5,0.5) with scale (1.2,1.2) has its offset grow from 0.5 to 0.6, so anchorMax becomes
        /// (1.1,1.1).
        /// </summary>
        private void ScaleAnchors(RectTransform rectTransform)
        {
            Vector2 anchorMaxDist = rectTransform.anchorMax - scaleFromAnchor;
            Vector2 anchorMinDist = rectTransform.anchorMin - scaleFromAnchor;

            anchorMaxDist.x *= rectScalar.x;
            anchorMaxDist.y *= rectScalar.y;

            anchorMinDist.x *= rectScalar.x;
            anchorMinDist.y *= rectScalar.y;

            rectTransform.anchorMax = scaleFromAnchor + anchorMaxDist;
            rectTransform.anchorMin = scaleFromAnchor + anchorMinDist;
        }
    }
}
