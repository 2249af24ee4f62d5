/*
 * Finds the first receptacle in a buffer that can take in, or give out, a given resource, and
 * returns it together with its index. Bidirectional slots match both searches. When nothing
 * matches, the result is a default element with index -1, so callers must check the index before
 * writing back at it.
 */
using Dorredor.SimSpaceStation.Common;
using Unity.Entities;

namespace Dorredor.SimSpaceStation.Simulation.Data.Resources
{
    public static class ResourceReceptacleBufferExtensions
    {
        public static (ResourceReceptacleElement element, int index) GetInput(this DynamicBuffer<ResourceReceptacleElement> buffer, Resource resource)
        {
            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i].IsInput && buffer[i].Resource == resource)
                {
                    return (buffer[i], i);
                }
            }

            return (default, -1);
        }

        public static (ResourceReceptacleElement element, int index) GetOutput(this DynamicBuffer<ResourceReceptacleElement> buffer, Resource resource)
        {
            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i].IsOutput && buffer[i].Resource == resource)
                {
                    return (buffer[i], i);
                }
            }

            return (default, -1);
        }
    }
}
