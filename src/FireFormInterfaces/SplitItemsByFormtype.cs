using System.Collections.Generic;
using System.Linq;

namespace FireFormInterfaces
{
    public static class SplitItemsByFormtype
    {
        /// <summary>
        /// Splits the items into consecutive chunks of at most <paramref name="size"/> items, in
        /// order; for example 1200 items with size 500 give chunks of 500, 500 and 200.
        /// </summary>
        public static List<List<object>> ChunkBy(List<object> items, int size)
        {
            return items.Chunk(size).Select(chunk => chunk.ToList()).ToList();
        }
    }
}
