using UnityEngine;

// The Goliath debug client of the scene; the debug keys switch it on and off (F11) through `enabled`.
public class GoliathClient : MonoBehaviour
{
}
