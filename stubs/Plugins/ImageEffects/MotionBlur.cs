// Stand-in for Unity Standard Assets' MotionBlur (motion blur image effect; global namespace, as the game names it): holds its settings, draws nothing.
using UnityEngine;

public class MotionBlur : MonoBehaviour
{
}
