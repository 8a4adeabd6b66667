/*
 * Toggles the attached Light on and off repeatedly, each phase lasting a random time within its
 * serialized range. The first toggle runs in Start and flips whatever state the light began in.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class FlickeringLight : MonoBehaviour
{
    [SerializeField] private float minIntervalOn = 0.1f;
    [SerializeField] private float maxIntervalOn = 0.5f;
    [SerializeField] private float minIntervalOff = 0.1f;
    [SerializeField] private float maxIntervalOff = 0.5f;
    
    private Light lightSource;

    private void Start()
    {
        lightSource = GetComponent<Light>();
        FlickerLight();
    }
    
    private void FlickerLight()
    {
        // The state is read before toggling: a light that is on now is about to go off, so it gets
        // an off interval.
        float interval = lightSource.enabled ? Random.Range(minIntervalOff, maxIntervalOff) : 
            Random.Range(minIntervalOn, maxIntervalOn);
        
        lightSource.enabled = !lightSource.enabled;
        
        // Schedule the next toggle
        this.ExecuteAfterTime(interval, FlickerLight);
    }
}
