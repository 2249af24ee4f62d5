/*
 * Abstract Odin serialized ScriptableObject base that gives subclasses empty, overridable OnEnable
 * and OnValidate hooks.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace Dorredor.SimSpaceStation.Common {
    public abstract class PreLoadableSerializedScriptableObject : SerializedScriptableObject {
        protected virtual void OnEnable() {}

        protected virtual void OnValidate() {}
    }
}
