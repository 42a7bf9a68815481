/*
 * When the player touches this trigger, the pickup grants itemId to the first RadialMenu found in
 * the scene, plays a pickup sound and destroys itself. If there is no RadialMenu, nothing happens
 * and the pickup stays.
 */
using UnityEngine;

public class MaskDash : MonoBehaviour
{
    // ID для RadialMenu. 0 - пусто, 1 - рывок, 2-ой прыжок, 3 - прыжок о стенку
    public int itemId = 1; 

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
        // The sound plays from a separate object placed at the pickup's position, because this
        // pickup is destroyed right after and would stop any source attached to it.
        GameObject tempAudio = new GameObject("TempAudio_DashPickup");
        tempAudio.transform.position = transform.position;
        AudioSource source = tempAudio.AddComponent<AudioSource>();
        source.clip = pickupSfx;
        source.spatialBlend = 0.5f;
        source.pitch = Random.Range(0.9f, 1.1f);
        if (AudioManager.Instance != null) { source.outputAudioMixerGroup = AudioManager.Instance.GetSFXGroup(); }
        source.Play();
        Destroy(tempAudio, pickupSfx.length + 0.1f);
    }
}
