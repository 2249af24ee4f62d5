/*
 * Each LateUpdate, while both From and To are set, sets LineGraphicsContainer's height to the
 * distance between them plus its own width and rotates LineRoot so that its up axis points from
 * From to To.
 */
using UnityEngine;

namespace Dorredor.SimSpaceStation.Presentation.UI.Elements
{
    public class UiLine : MonoBehaviour
    {
        public RectTransform From;
        public RectTransform To;
        public RectTransform LineGraphicsContainer;
        public RectTransform LineRoot;

        private void LateUpdate()
        {
            if (From && To)
            {
                Vector2 fromPos = From.position;
                Vector2 toPos = To.position;
                float distance = Vector2.Distance(fromPos, toPos);
                Vector2 sizeDelta = LineGraphicsContainer.sizeDelta;
                LineGraphicsContainer.sizeDelta = new Vector2(sizeDelta.x, distance + sizeDelta.x);
                LineRoot.rotation = Quaternion.Euler(0.0f, 0.0f, Vector2.SignedAngle(Vector2.up, toPos - fromPos));
            }
        }
    }
}
