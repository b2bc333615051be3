/*
 * Storage item contract: a position, string ids through GetGuid and GetGUID, and byte-array
 * serialization.
 */
using UnityEngine;

namespace SydaVio.Zentevel.WorldStream.Grid
{
    public interface ISpaceStorage
    {
        Vector3 GetPosition();

        string GetGuid();

        byte[] Serialize();

        void Deserialize(byte[] data);

        string GetGUID();
    }
}
