/*
 * An empty component with no fields or behaviour of its own.
 */
namespace Dorredor.SimSpaceStation.Presentation.UI.Elements
{
    using UnityEngine;

    public class MixedResourceFractionBar : MonoBehaviour
    {
    }
}
