/*
 * Defines a MonoBehaviour component with no fields or behaviour.
 */
using UnityEngine;
internal class DebugConsole : MonoBehaviour
{
}
