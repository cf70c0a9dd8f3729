/*
 * Empty abstract MonoBehaviour base that adds no members of its own.
 */
using UnityEngine;

public abstract class AqMonoBehaivourWithCustomInspector : MonoBehaviour 
{		
}
