// Stand-in for Unity Standard Assets' Blur (blur image effect; global namespace, as the game names it): holds its settings, draws nothing.
using UnityEngine;

public class Blur : MonoBehaviour
{
    public float blurSize = 1f;
}
