using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Hands out the mixer group that sound effects play through.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }

    [SerializeField] private AudioMixerGroup sfxGroup;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public AudioMixerGroup GetSFXGroup() => sfxGroup;
}
