using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// Changes scenes after a short transition delay: the next level, or the same one again after the
/// player's death.
/// </summary>
public class SceneTransitionManager : MonoBehaviour
{
    [SerializeField] private float transitionDelay = 1f;

    public void LoadLevel(string sceneName)
    {
        StartCoroutine(LoadAfterDelay(sceneName));
    }

    public void OnPlayerDeath()
    {
        StartCoroutine(LoadAfterDelay(SceneManager.GetActiveScene().name));
    }

    private IEnumerator LoadAfterDelay(string sceneName)
    {
        yield return new WaitForSeconds(transitionDelay);
        SceneManager.LoadScene(sceneName);
    }
}
