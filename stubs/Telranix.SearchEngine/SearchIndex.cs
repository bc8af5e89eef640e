// Stand-in for the outside Telranix.SearchEngine (not served): an in-memory keyword index over items with
// an integer id. Its binary form, read by Load from a file (a missing file leaves the index empty) and by
// LoadBinary from bytes, is [int32 count] and then per item [int32 id][words as a BinaryWriter string, UTF-8].
// A search expression matches the items that have, for each of its words, a word starting with it
// (case-insensitive); the items come back in index order.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Telranix.SearchEngine.Search
{
    public class SearchItemIntId
    {
        public int Id { get; set; }
    }

    public class SearchResult<T> : List<T>
    {
    }

    public class SearchIndex<T> where T : SearchItemIntId, new()
    {
        private readonly List<KeyValuePair<T, string[]>> _items = new List<KeyValuePair<T, string[]>>();

        public void Load(string fileName)
        {
            if (File.Exists(fileName))
                LoadBinary(File.ReadAllBytes(fileName));
        }

        public void LoadBinary(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
            {
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    T item = new T { Id = reader.ReadInt32() };
                    _items.Add(new KeyValuePair<T, string[]>(item, SplitWords(reader.ReadString())));
                }
            }
        }

        public SearchResult<T> QueryItemsBySearchExpression(string expression)
        {
            string[] words = SplitWords(expression);
            SearchResult<T> result = new SearchResult<T>();
            foreach (KeyValuePair<T, string[]> entry in _items)
            {
                if (words.Length > 0 && words.All(w => entry.Value.Any(iw => iw.StartsWith(w, System.StringComparison.Ordinal))))
                    result.Add(entry.Key);
            }
            return result;
        }

        private static string[] SplitWords(string text)
        {
            return Regex.Split((text ?? string.Empty).ToLowerInvariant(), @"\W+").Where(w => w.Length > 0).ToArray();
        }
    }
}
