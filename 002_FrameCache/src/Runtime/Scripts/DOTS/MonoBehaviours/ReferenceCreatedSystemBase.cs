/*
 * Base for managed systems tied to a SystemTypeReference type; [Preserve] keeps the constructor
 * from being stripped.
 */
using Unity.Entities;
using UnityEngine.Scripting;

namespace Dorredor.DOTS.MonoBehaviours
{
    public abstract class ReferenceCreatedSystemBase<TReference> : SystemBase where TReference : SystemTypeReference
    {
        [Preserve]
        protected ReferenceCreatedSystemBase()
        {
        }
    }
}
