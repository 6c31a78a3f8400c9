/*
 * Makes a light flicker by easing its intensity toward a random target near its starting
 * intensity, then choosing a new target once it gets there. Flickering pauses while the light is
 * disabled or a lighting transition is running.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class FlickerLight : MonoBehaviourBase
{
  [SerializeField]
  float variance = 0.25f;

  [SerializeField]
  float changeSpeed = 3f;

  float startingIntensity, targetIntensity, currentSpeed;
  Light cachedLight;

  // Use this for initialization
  void Start()
  {
    cachedLight = GetComponent<Light>();
    // The base is captured once, so targets never drift: with 1.0 and variance 0.25 they stay
    // within 0.75 to 1.25.
    startingIntensity = cachedLight.intensity;
    targetIntensity = startingIntensity;
  }

  // Update is called once per frame
  void Update()
  {
    if (!LightingManager.IsTransitioning && cachedLight.enabled)
    {
      cachedLight.intensity = Mathf.MoveTowards(cachedLight.intensity, targetIntensity, changeSpeed * Time.deltaTime);
      // Exact equality is reachable because MoveTowards returns the target itself once it is
      // within one step.
      if (cachedLight.intensity == targetIntensity)
        targetIntensity = startingIntensity + UnityEngine.Random.Range(-variance, variance);
    }
  }
}
