// A JSON array of the values a JsonDictionary holds.
using System.Collections.Generic;

namespace Dorredor.Serialization.Json
{
    public sealed class JsonList : List<object>
    {
    }
}
