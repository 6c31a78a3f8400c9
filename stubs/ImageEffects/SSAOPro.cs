// Stand-in for the SSAO Pro image effect: not the effect. Ambient occlusion on the world camera, turned on and
// off from the options menu; nothing is drawn here.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class SSAOPro : MonoBehaviour
{
}
