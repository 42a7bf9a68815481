/*
 * Sends the player to the scene named in sceneToLoad when an object tagged Player enters this
 * trigger, going through SceneTransitionManager when one exists.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelTrigger : MonoBehaviour
{
    [Tooltip("Точное название сцены, на которую нужно перейти")]
    [SerializeField] private string sceneToLoad;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            SceneTransitionManager transitionManager = FindFirstObjectByType<SceneTransitionManager>();
            if (transitionManager != null)
            {
                transitionManager.LoadLevel(sceneToLoad);
            }
            else
            {
                // Without a manager the scene loads at once by name, with no transition.
                SceneManager.LoadScene(sceneToLoad);
            }
        }
    }
}
