// Stand-in for Unity's WWWForm (UnityEngine): the fields of a multipart form post.
using System.Collections.Generic;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<(string field, byte[] data, string fileName)> parts = new List<(string, byte[], string)>();

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            parts.Add((fieldName, contents, fileName));
        }
    }
}
