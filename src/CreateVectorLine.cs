using UnityEngine;

/// <summary>
/// Empty behaviour; Start does nothing.
/// </summary>
public class CreateVectorLine : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	}
}
