/*
 * Turns on a set of scene lights once, when an outside caller invokes UnlockFullLighting. Start
 * gathers every Light under the assigned objects into allLights and switches them off. An unlock
 * then activates the assigned GameObjects and enables the gathered lights, while Update runs a
 * timed pass over allLights in array order. isUnlocked makes unlocking one-shot until ResetToDim
 * clears it, and allLights must be built by CollectAllLights (from Start or ResetToDim) before
 * either unlock method reads it.
 */
using UnityEngine;

/// <summary>
/// DARE Mask - Unlocks full area lighting by turning on all torch lights.
/// When collected, transitions from dim scattered lights to bright MC-style illumination.
/// </summary>
public class DareMaskAbility : MonoBehaviour
{
    [Header("Lighting Settings")]
    [Tooltip("GameObjects containing lights (can be parent objects with light children)")]
    public GameObject[] areaLightObjects;
    
    /// <summary>
    /// transitionDuration divides the elapsed time in Update, so it sets the pass length in
    /// seconds; with 2 the last light is reached two seconds after unlock.
    /// </summary>
    [Header("Transition")]
    [Tooltip("How fast the lights activate (seconds)")]
    [SerializeField] private float transitionDuration = 2f;
    
    /// <summary>
    /// isUnlocked guards both unlock methods so repeated calls do nothing; isTransitioning and
    /// transitionTimer drive the timed pass in Update and are reset on each unlock.
    /// </summary>
    private bool isUnlocked = false;
    private bool isTransitioning = false;
    private float transitionTimer = 0f;
    
    /// <summary>
    /// Flattened, duplicate-free list of Light components found under areaLightObjects; null until
    /// CollectAllLights runs, then at least an empty array.
    /// </summary>
    private Light[] allLights;

    void Start()
    {
        Debug.Log("<color=cyan>═══════════════════════════════════════</color>");
        Debug.Log("<color=cyan>DARE MASK ABILITY - INITIALIZING</color>");
        Debug.Log("<color=cyan>═══════════════════════════════════════</color>");
        
        // Collect all lights from assigned objects
        CollectAllLights();
        
        // Start with all lights OFF
        if (allLights != null && allLights.Length > 0)
        {
            // Only the Light components are switched off here; the assigned GameObjects keep
            // whatever active state the scene gave them.
            Debug.Log($"<color=yellow>→ Disabling {allLights.Length} lights initially...</color>");
            for (int i = 0; i < allLights.Length; i++)
            {
                if (allLights[i] != null)
                {
                    allLights[i].enabled = false;
                }
            }
            Debug.Log($"<color=green>✓ Dare Mask Ability: {allLights.Length} lights disabled (waiting for 2nd mask)</color>");
        }
        else
        {
            Debug.LogWarning("<color=orange>⚠️ No lights to disable. GameObjects will be activated instead when mask is collected.</color>");
        }
    }
    
    void Update()
    {
        // Handle smooth transition
        if (isTransitioning)
        {
            transitionTimer += Time.deltaTime;
            // t is progress from 0 to 1; Clamp01 holds it at 1 once the timer passes
            // transitionDuration, so the pass can finish.
            float t = Mathf.Clamp01(transitionTimer / transitionDuration);
            
            // Gradually activate lights (staggered wave effect)
            int totalLights = allLights.Length;
            // Number of lights, counted from the start of the array, that should be on by now.
            // Example: 4 lights, duration 2 s, 0.6 s elapsed gives t = 0.3 and floor(1.2) = 1, so
            // only allLights[0] qualifies; at t = 1 all 4 do.
            int lightsToActivate = Mathf.FloorToInt(t * totalLights);
            
            // Activate lights gradually
            for (int i = 0; i < lightsToActivate && i < allLights.Length; i++)
            {
                // Skips lights already on, so each is enabled and logged at most once; when the
                // pass follows UnlockFullLighting, which enables every light up front, this check
                // finds them on.
                if (allLights[i] != null && !allLights[i].enabled)
                {
                    allLights[i].enabled = true;
                    Debug.Log($"<color=green>  ✓ Light {i + 1}/{totalLights} activated: {allLights[i].gameObject.name}</color>");
                }
            }
            
            // Transition complete
            if (t >= 1f)
            {
                // Clearing the flag stops the per-frame work, so the completion log prints once.
                isTransitioning = false;
                Debug.Log("<color=green>═══════════════════════════════════════</color>");
                Debug.Log("<color=green>★★★ ALL AREA LIGHTS ACTIVATED! ★★★</color>");
                Debug.Log($"<color=green>Total Lights Enabled: {allLights.Length}</color>");
                Debug.Log("<color=green>═══════════════════════════════════════</color>");
            }
        }
    }
    
    public void UnlockFullLighting()
    {
        Debug.Log("<color=cyan>=== UnlockFullLighting() called ===");
        
        // Second and later calls return here, so GameObjects are activated and the transition
        // started only once until ResetToDim.
        if (isUnlocked)
        {
            Debug.Log("<color=yellow>Already unlocked, ignoring</color>");
            return;
        }

        isUnlocked = true;
        
        Debug.Log("<color=cyan>★★★ DARE MASK COLLECTED - UNLOCKING FULL AREA LIGHTING! ★★★</color>");
        
        // ALWAYS activate GameObjects first (regardless of whether they have lights)
        if (areaLightObjects != null && areaLightObjects.Length > 0)
        {
            Debug.Log($"<color=cyan>→ Activating {areaLightObjects.Length} GameObjects...</color>");
            for (int i = 0; i < areaLightObjects.Length; i++)
            {
                if (areaLightObjects[i] != null)
                {
                    // Activation happens whether or not the object carries lights, so objects
                    // without a Light still appear.
                    areaLightObjects[i].SetActive(true);
                    Debug.Log($"<color=green>  ✓ GameObject activated: {areaLightObjects[i].name}</color>");
                }
            }
        }
        
        // Then start the transition to enable individual Light components (if any exist)
        if (allLights != null && allLights.Length > 0)
        {
            // Restarting the timer from zero begins the Update pass; it starts only when lights
            // were found, since Update reads allLights.Length.
            isTransitioning = true;
            transitionTimer = 0f;
            Debug.Log($"<color=cyan>→ Activating {allLights.Length} lights over {transitionDuration} seconds</color>");
            
            // Enable lights immediately as well
            for (int i = 0; i < allLights.Length; i++)
            {
                if (allLights[i] != null)
                {
                    allLights[i].enabled = true;
                    Debug.Log($"<color=green>  ✓ Enabled light: {allLights[i].gameObject.name}</color>");
                }
            }
        }
        else
        {
            Debug.LogWarning("<color=orange>No lights to enable, but GameObjects have been activated!</color>");
        }
    }
    
    /// <summary>
    /// Instant unlock without transition (for testing)
    /// </summary>
    public void UnlockFullLightingInstant()
    {
        // Shares the one-shot flag with UnlockFullLighting, so whichever runs first wins and the
        // other does nothing.
        if (isUnlocked) return;
        
        isUnlocked = true;
        
        // Activate all game objects
        if (areaLightObjects != null)
        {
            for (int i = 0; i < areaLightObjects.Length; i++)
            {
                if (areaLightObjects[i] != null)
                {
                    areaLightObjects[i].SetActive(true);
                }
            }
        }
        
        // Enable all lights instantly
        for (int i = 0; i < allLights.Length; i++)
        {
            // isTransitioning is not set here, so Update runs no timed pass after an instant
            // unlock.
            if (allLights[i] != null)
            {
                allLights[i].enabled = true;
            }
        }
        
        Debug.Log("<color=cyan>★★★ DARE MASK - FULL LIGHTING ACTIVATED INSTANTLY! ★★★</color>");
    }

    private void CollectAllLights()
    {
        System.Collections.Generic.List<Light> lightList = new System.Collections.Generic.List<Light>();
        
        if (areaLightObjects == null || areaLightObjects.Length == 0)
        {
            Debug.LogWarning("<color=red>DareMaskAbility: No area light objects assigned! Please assign light GameObjects in inspector.</color>");
            // An empty array rather than null, so Start and Update can read Length.
            allLights = new Light[0];
            return;
        }
        
        Debug.Log($"<color=yellow>DareMaskAbility: Searching {areaLightObjects.Length} GameObjects for lights...</color>");
        
        foreach (GameObject obj in areaLightObjects)
        {
            if (obj != null)
            {
                // The true argument includes inactive children, which matters because the assigned
                // objects may be inactive until unlock; a Light on obj itself is included too.
                Light[] lights = obj.GetComponentsInChildren<Light>(true);
                
                if (lights.Length > 0)
                {
                    Debug.Log($"<color=cyan>  ✓ '{obj.name}' has {lights.Length} Light component(s)</color>");
                    
                    foreach (Light light in lights)
                    {
                        // Skips a light already added, e.g. when both a parent and its child are
                        // in areaLightObjects and their searches overlap.
                        if (!lightList.Contains(light))
                        {
                            lightList.Add(light);
                            Debug.Log($"    - Added light from: {light.gameObject.name} (Type: {light.type}, Intensity: {light.intensity})");
                        }
                    }
                }
                else
                {
                    Debug.LogWarning($"<color=orange>  ⚠️ '{obj.name}' has NO Light components (not even in children)</color>");
                    Debug.LogWarning($"<color=orange>     This GameObject will just be activated/deactivated, no lights to enable</color>");
                }
            }
            else
            {
                Debug.LogWarning($"<color=red>DareMaskAbility: Null GameObject in areaLightObjects array!</color>");
            }
        }
        
        // allLights keeps the order of areaLightObjects and, within each, the order
        // GetComponentsInChildren returns; that is the order the Update pass enables them.
        allLights = lightList.ToArray();
        
        if (allLights.Length > 0)
        {
            Debug.Log($"<color=green>✓ DareMaskAbility: Successfully collected {allLights.Length} lights total!</color>");
        }
        else
        {
            Debug.LogWarning($"<color=orange>⚠️ DareMaskAbility: No Light components found!</color>");
            Debug.LogWarning($"<color=orange>   Your Torch Holders don't have Light components.</color>");
            Debug.LogWarning($"<color=orange>   The GameObjects will still be activated, but no lights will be enabled.</color>");
            Debug.LogWarning($"<color=orange>   TIP: Add Light components to your Torch Holders if you want lighting effects.</color>");
        }
    }
    
    /// <summary>
    /// Auto-find all lights in scene (useful for setup)
    /// </summary>
    [ContextMenu("Auto-Find All Lights")]
    public void AutoFindLights()
    {
        // Context-menu helper: keeps the GameObject of every Point or Spot light found, dropping
        // other types such as Directional, and lists each object once.
        Light[] foundLights = FindObjectsByType<Light>(FindObjectsSortMode.None);
        System.Collections.Generic.List<GameObject> lightObjects = new System.Collections.Generic.List<GameObject>();
        
        foreach (Light light in foundLights)
        {
            if (light.type == LightType.Point || light.type == LightType.Spot)
            {
                GameObject lightObj = light.gameObject;
                if (!lightObjects.Contains(lightObj))
                {
                    lightObjects.Add(lightObj);
                }
            }
        }
        
        // Replaces the inspector list outright; allLights is not rebuilt here, so the change takes
        // effect at the next Start or a ResetToDim that finds allLights null.
        areaLightObjects = lightObjects.ToArray();
        Debug.Log($"<color=green>✓ Auto-found {areaLightObjects.Length} GameObject with lights (Point/Spot)</color>");
    }
    
    /// <summary>
    /// Reset to initial disabled state (for testing)
    /// </summary>
    [ContextMenu("Reset to Disabled")]
    public void ResetToDim()
    {
        isUnlocked = false;
        isTransitioning = false;
        
        // Builds allLights when this runs before Start has gathered them.
        if (allLights == null)
        {
            CollectAllLights();
        }
        
        // Only the Light components are switched off; GameObjects activated by an earlier unlock
        // stay active.
        for (int i = 0; i < allLights.Length; i++)
        {
            if (allLights[i] != null)
            {
                allLights[i].enabled = false;
            }
        }
        
        Debug.Log("Lights reset to disabled state");
    }
    
    /// <summary>
    /// Check if ability is unlocked
    /// </summary>
    public bool IsUnlocked()
    {
        return isUnlocked;
    }
}
