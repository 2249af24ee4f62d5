// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour (base of UI components).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}
