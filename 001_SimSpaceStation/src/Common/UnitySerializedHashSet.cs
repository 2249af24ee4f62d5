/*
 * Lets a hash set survive Unity serialization by mirroring its contents into a plain list, which
 * Unity can store.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Common
{
    [System.Serializable]
    public abstract class UnitySerializedHashSet<T> : HashSet<T>, ISerializationCallbackReceiver
    {
        [SerializeField, HideInInspector] private List<T> _values = new();

        /// <summary>
        /// Rebuilds the set from the stored list; duplicate list entries collapse into one.
        /// </summary>
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // clear current keys
            Clear();

            // restore the hash set
            foreach (var item in _values)
            {
                Add(item);
            }
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            _values.Clear();
            _values.AddRange(this);
        }
    }
}
