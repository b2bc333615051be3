// Stand-in for Tasharen's water (TasharenWater, global namespace): holds its render quality.
using UnityEngine;

public class TasharenWater : MonoBehaviour
{
    public enum Quality
    {
        Fastest,
        High
    }

    public Quality quality = Quality.High;
}
