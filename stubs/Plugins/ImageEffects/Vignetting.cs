// Stand-in for Unity Standard Assets' Vignetting (vignette image effect; global namespace, as the game names it): holds its settings, draws nothing.
using UnityEngine;

public class Vignetting : MonoBehaviour
{
    public float intensity = 0.375f;
}
