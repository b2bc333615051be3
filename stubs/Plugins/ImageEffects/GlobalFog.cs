// Stand-in for Unity Standard Assets' GlobalFog (height fog image effect; global namespace, as the game names it): holds its settings, draws nothing.
using UnityEngine;

public class GlobalFog : MonoBehaviour
{
    public float height = 1f;
    public Color globalFogColor = Color.grey;
}
