/*
 * Spawns a random blood decal from the object pool at a position and returns it to the pool 17
 * seconds later. The wait runs as a coroutine on GameController.instance, which must stay active
 * for the release to happen.
 */
using Assets.Scripts.goliath.fx;
using System.Collections;
using UnityEngine;

namespace SydaVio.Main.Services.Blood
{
    using SydaVio.Core;
    using SydaVio.Services;
    public class BloodService : BaseService
    {
        private string[] projectorType = {"BlotBlood", "SprayBlood", "StratchedBlood"};
        /// <summary>
        /// Variant counts are matched to projectorType by index, so both arrays must keep the same
        /// length.
        /// </summary>
        private int[] sizes= {4, 7, 3};

        public void AddBlood(Vector3 position)
        {
            var type = Random.Range(0, projectorType.Length);

            // Integer Random.Range excludes its upper bound, so type 0 yields BlotBlood1 through
            // BlotBlood4.
            var projectorName = projectorType[type] + Random.Range(1, sizes[type] + 1);
            var go = GameController.instance.pooler.Fetch(projectorName, true);
            if (go != null)
            {
                go.AddComponent<FadeOutShader>();
                go.transform.position = position;
                if (go.name.StartsWith("StratchedBlood"))
                {
                    go.transform.rotation = Quaternion.Euler(-90 + Random.Range(-25, 25),
                        Random.Range(-360, 360), Random.Range(-360, 360));
                }
                
                GameController.instance.StartCoroutine(Fading(go));
            }
        }

        IEnumerator Fading(GameObject gameObject)
        {
            yield return new WaitForSeconds(17f);
            // The component is removed before release because AddBlood attaches a new
            // FadeOutShader on every fetch.
            Object.Destroy(gameObject.GetComponent<FadeOutShader>());
            GameController.instance.pooler.Release(gameObject);
        }
    }
}
