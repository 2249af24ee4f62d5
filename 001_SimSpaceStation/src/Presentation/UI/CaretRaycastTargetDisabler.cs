using System.Collections;
using Dorredor.EngineExtensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorredor.SimSpaceStation.Presentation.UI
{
    /// <summary>
    /// Disables the raycast target of all selection carets when the input field is selected.
    /// This behavior exists because otherwise the background turns black when hovering over the input field.
    /// </summary>
    [RequireComponent(typeof(TMP_InputField))]
    public class CaretRaycastTargetDisabler : MonoBehaviour
    {
        /// <summary>
        /// Runs on every enable, so carets rebuilt after re-enabling are handled too.
        /// </summary>
        private void OnEnable()
        {
            StartCoroutine(DoDisableRaycastTarget());
        }

        private IEnumerator DoDisableRaycastTarget()
        {
            // Wait one frame so carets the input field creates during setup exist before the
            // search.
            yield return null;
            
            transform.ForEachChildTopDown(t =>
            {
                var selectionCarets = t.GetComponent<TMP_SelectionCaret>();
                if (selectionCarets)
                {
                    selectionCarets.raycastTarget = false;
                }
            });
        }
    }
}
