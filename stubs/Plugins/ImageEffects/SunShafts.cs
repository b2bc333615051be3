// Stand-in for Unity Standard Assets' SunShafts (sun shafts image effect; global namespace, as the game names it): holds its settings, draws nothing.
using UnityEngine;

public class SunShafts : MonoBehaviour
{
}
