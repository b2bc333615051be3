// Stand-in for Unity Standard Assets' DepthOfFieldScatter (depth-of-field image effect; global namespace, as the game names it): holds its settings, draws nothing.
using UnityEngine;

public class DepthOfFieldScatter : MonoBehaviour
{
    public float focalLength = 10f;
    public float focalSize = 0.05f;
    public Transform focalTransform;
    public float aperture = 11.5f;
}
