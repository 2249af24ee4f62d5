/*
 * Dictionary that Unity can serialize: before saving, its entries are copied into parallel key and
 * value lists, and after loading it is rebuilt from them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorredor.SimSpaceStation.Common
{
    [System.Serializable]
    public abstract class UnitySerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField, HideInInspector] private List<TKey> _keys = new();
        [SerializeField, HideInInspector] private List<TValue> _values = new();

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            Clear();

            // Stops at the shorter list, so unmatched keys or values are dropped; a repeated key
            // keeps its last value.
            for (int i = 0; i < _keys.Count && i < _values.Count; i++)
            {
                this[_keys[i]] = _values[i];
            }
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            _keys.Clear();
            _values.Clear();

            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                _keys.Add(pair.Key);
                _values.Add(pair.Value);
            }
        }
    }
}
