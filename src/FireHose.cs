/*
 * Controls a water hose's particles, sound and hit detection. Setting IsActive to a new value
 * turns water on or off. While it is on, a coroutine casts a ray from the camera through the hose
 * every waterHitUpdateTime seconds, reporting hits to windows (with steam at the hit point) or
 * washing characters. IsEnabled shows or hides the whole hose and always leaves it inactive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FireHose : MonoBehaviour
{
    public Transform cameraTransform;
    public GameObject waterParticleObject;
    public GameObject outOfwaterParticleObject;
    public LayerMask widowLayer;
    /// <summary>
    /// Static, so the polling interval is shared by every hose.
    /// </summary>
    public static float waterHitUpdateTime = 0.2f;
    public SteamParticleController steamParticleController;
    private bool isActive;
    private bool isEnabled;

    public bool IsActive
    {
        get
        {
            return isActive;
        }
        set
        {
            if (value != isActive)
            {
                isActive = value;
                UpdateHoseState();
            }
           
        }
    }
    public bool IsEnabled
    {
        get
        {
            return isEnabled;
        }
        set
        {
            if (value != isEnabled)
            {
                isEnabled = value;
                EnableHose();
            }

        }
    }

    private void EnableHose()
    {
        // Writes the field, not IsActive, so UpdateHoseState does not run here.
        isActive = false;
        outOfwaterParticleObject.SetActive(false);
        waterParticleObject.SetActive(isActive);
        gameObject.SetActive(isEnabled);
    }
    public void StopParticles()
    {
        isActive = false; 
        outOfwaterParticleObject.SetActive(false);
        waterParticleObject.SetActive(isActive);
    }
    private void UpdateHoseState()
    {
        waterParticleObject.SetActive(isActive);

        if (isActive)
        {
            // A loop still waiting from an earlier turn-on is stopped, so only one loop runs.
            StopAllCoroutines();
            StartCoroutine(RaysastToWindow());
            Game.AudioHandler.StartHoseSound();
        }
        else
        {
            steamParticleController.StopEmission();
            Game.AudioHandler.StopHoseSound();
        }
    }

    private IEnumerator RaysastToWindow()
    {
        while (IsActive)
        {
            RaycastHit hit;
            // The ray points from the camera to the hose and is cast up to 100 units, only against
            // widowLayer.
            if (Physics.Raycast(cameraTransform.position, this.transform.position - cameraTransform.position, out hit, 100, widowLayer))
            {
                if (hit.collider.tag.Equals("Window"))
                {
                   // A false result from the window stops the steam instead of moving it.
                   bool isNotOutsideParticle = hit.collider.gameObject.GetComponent<FireWindow>().OnWaterHit();
                    if (isNotOutsideParticle){
                        steamParticleController.transform.position = hit.point;
                        steamParticleController.StartEmission();
                    }
                    else{
                        steamParticleController.StopEmission();
                    }
                }
                else if (hit.collider.tag.Equals("Character"))
                {
                    var character = hit.collider.GetComponent<FireMissionCharacter>();
                    if (character != null)
                    {
                        character.OnCharacterWashed();
                    }
                }
            }
            else
            {
                // A miss stops the steam; a hit on an object with another tag leaves it unchanged.
                steamParticleController.StopEmission();
            }
            // The loop re-checks IsActive after each wait, so it ends within one interval of
            // turning off.
            yield return new WaitForSeconds(waterHitUpdateTime);
        }
    }

    public void RunOutOfWaterAnimation()
    {
        // Only swaps the particles; isActive stays set, so the raycast loop keeps running.
        waterParticleObject.SetActive(false);
        outOfwaterParticleObject.SetActive(true);
    }
}
