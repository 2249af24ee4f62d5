/*
 * Declares serializable resource collections: a resource-to-quantity dictionary and a resource
 * set. The set's second constructor adds each item of the given sequence in turn.
 */
using System.Collections.Generic;

namespace Dorredor.SimSpaceStation.Common
{
    [System.Serializable] public class ResourceQuantityDictionary : UnitySerializedDictionary<Resource, float> { }

    [System.Serializable]
    public class ResourceSet : UnitySerializedHashSet<Resource>
    {
        public ResourceSet() { }

        public ResourceSet(IEnumerable<Resource> initialContents)
        {
            initialContents.ForEach(r => Add(r));
        }
    }
}
