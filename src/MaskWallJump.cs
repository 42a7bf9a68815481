/*
 * On player contact, the pickup grants itemId to the RadialMenu and can point the camera at
 * hintObject for hintDuration seconds. It then plays a pickup sound and, if triggerEndGame is set,
 * loads nextSceneName. Each step is skipped on its own when its scene object or field is missing,
 * and the pickup is destroyed either way.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MaskWallJump : MonoBehaviour
{
    public int itemId = 3; // Прыжок о стену

    [Header("Camera Hint")]
    [Tooltip("Объект (или путышка), на который камера переведет фокус при подборе.")]
    public Transform hintObject; 
    [Tooltip("Сколько секунд камера будет фокусить.")]
    public float hintDuration = 3f; 

    [Header("End Game Settings")]
    [Tooltip("Если включено, подбор предмета завершит уровень.")]
    public bool triggerEndGame = false;
    [Tooltip("Название сцены, куда перекинет игрока (должна быть в Build Settings).")]
    public string nextSceneName = "EndGame";

    [Header("Audio")]
    public AudioClip pickupSfx;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Выдаем игроку предмет
            RadialMenu menu = Object.FindFirstObjectByType<RadialMenu>();
            // A missing RadialMenu only skips the grant; the pickup is still destroyed below.
            if (menu != null) 
            {
                menu.AddItem(itemId);
            }

            // Дергаем камеру
            if (hintObject != null)
            {
                // The camera hint runs only when hintObject is assigned and a CameraController
                // exists in the scene.
                CameraController cam = Object.FindFirstObjectByType<CameraController>();
                if (cam != null)
                {
                    cam.FocusOnTarget(hintObject, hintDuration);
                }
            }

            // The sound plays on a temporary object, so destroying this pickup does not stop it.
            PlayPickupSound();
            
            // Триггерим завершение игры
            if (triggerEndGame)
            {
               SceneTransitionManager sceneTransition = Object.FindFirstObjectByType<SceneTransitionManager>();
    
                if (sceneTransition != null)
                {
                    // The transition manager handles the scene change when present; the fallback
                    // below loads the scene directly and logs a warning.
                    sceneTransition.LoadLevel(nextSceneName);
                }
                else
                {
                    Debug.LogWarning("SceneTransitionManager не найден, грузим сцену напрЯмую.");
                    SceneManager.LoadScene(nextSceneName); // Если менеджера нет, грузим напрямую
                }
            }

            // This line is reached whether or not the steps above found their targets, so the
            // pickup can trigger only once.
            Destroy(gameObject);
        }
    }

    private void PlayPickupSound()
    {
        if (pickupSfx == null) return;
        GameObject tempAudio = new GameObject("TempAudio_WallJumpPickup");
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
