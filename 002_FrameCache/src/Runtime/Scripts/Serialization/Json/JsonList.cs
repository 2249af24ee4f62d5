/*
 * The array node type that Read builds for JSON arrays.
 */
using System.Collections.Generic;

namespace Dorredor.Serialization.Json
{
    public sealed class JsonList : List<object>
    {
    }
}
