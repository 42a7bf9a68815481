/*
 * Adds itemId to the first RadialMenu found when the player enters the trigger, then plays a
 * pickup sound and destroys the pickup. Without a RadialMenu it does nothing and remains in the
 * scene.
 */
using UnityEngine;

public class MaskDoubleJump : MonoBehaviour
{
    public int itemId = 2; // ID для двойного прыжка
    
    [Header("Audio")]
    public AudioClip pickupSfx;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            RadialMenu menu = Object.FindFirstObjectByType<RadialMenu>();
            if (menu != null) 
            {
                menu.AddItem(itemId);
                PlayPickupSound();
                Destroy(gameObject);
            }
        }
    }

    private void PlayPickupSound()
    {
        if (pickupSfx == null) return;
        GameObject tempAudio = new GameObject("TempAudio_DJumpPickup");
        tempAudio.transform.position = transform.position;
        AudioSource source = tempAudio.AddComponent<AudioSource>();
        source.clip = pickupSfx;
        source.spatialBlend = 0.5f;
        source.pitch = Random.Range(0.9f, 1.1f);
        if (AudioManager.Instance != null) { source.outputAudioMixerGroup = AudioManager.Instance.GetSFXGroup(); }
        source.Play();
        // The temporary object is removed 0.1 seconds after the clip's length, so a 2-second clip
        // keeps it alive for 2.1 seconds.
        Destroy(tempAudio, pickupSfx.length + 0.1f);
    }
}
