// Stand-in for the Fog Volume asset (FogVolume, global namespace): holds its fog colour and visibility, draws nothing.
using UnityEngine;

public class FogVolume : MonoBehaviour
{
    public Color FogColor = Color.grey;
    public float Visibility = 5f;
}
