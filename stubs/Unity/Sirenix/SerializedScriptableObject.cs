// Stand-in for Odin Inspector's Sirenix.OdinInspector.SerializedScriptableObject.
using UnityEngine;

namespace Sirenix.OdinInspector
{
    /// <summary>
    /// Odin serializes extra fields through its own serializer, while this stub adds no
    /// serialization of its own.
    /// </summary>
    public abstract class SerializedScriptableObject : ScriptableObject, ISerializationCallbackReceiver
    {
        void ISerializationCallbackReceiver.OnAfterDeserialize() => OnAfterDeserialize();
        void ISerializationCallbackReceiver.OnBeforeSerialize() => OnBeforeSerialize();

        protected virtual void OnAfterDeserialize()
        {
        }

        protected virtual void OnBeforeSerialize()
        {
        }
    }
}
