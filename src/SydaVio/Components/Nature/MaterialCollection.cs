using UnityEngine;

namespace SydaVio.Components.Nature
{
    // The materials a prefab may be dressed in; MaterialOverride picks from them by name.
    public class MaterialCollection : MonoBehaviour
    {
        /// <summary>
        /// Starts as an empty array, not null, so a collection left unset can still be iterated.
        /// </summary>
        public Material[] materials = new Material[0];
    }
}
