// Stand-in for the vignetting image effect: not the effect. Vignette on the world camera, turned on and off
// from the options menu (found there by its type name); nothing is drawn here.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class Vignetting : MonoBehaviour
{
}
