// Stand-in for Unity's Unity.VectorGraphics.SVGImage (an image graphic).
using UnityEngine.UI;

namespace Unity.VectorGraphics
{
    public class SVGImage : MaskableGraphic
    {
    }
}
