/*
 * Game service lifecycle contract: Init, OnServiceStart, Update and LateUpdate with matching Need
 * queries, hashtable serialization, and Destroy.
 */
using System.Collections;

namespace SydaVio.Interfaces
{
    public interface IGameService
    {
        bool NeedUpdate();
        bool NeedLateUpdate();

        void Init();
        void Update();
        void LateUpdate();

        void OnServiceStart();

        void Serialize(string directory, Hashtable data, Hashtable dtWorld);

        void Destroy();
    }
}
