using UnityEngine;
using UnityEngine.SceneManagement;

public class BGMManager : MonoBehaviour
{
    public AudioClip[] bgmClips;
    public AudioSource bgmSource;

    private static BGMManager _instance;

    public static BGMManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<BGMManager>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

    void Start()
    {
        bgmSource = GetComponent<AudioSource>();

        bgmSource.clip = bgmClips[Random.Range(0, bgmClips.Length)];
        bgmSource.Play();
    }

    void Awake()
    {
        //If _instance reference hasn't been set, then set it, else if it has been set to a different instance, destroy this instance.
        //This part is what prevents clones
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }
        else if (this != _instance)
        {
            Destroy(gameObject);
        }
    }

    void Update()
    {
        if (!bgmSource.isPlaying)
        {
            bgmSource.clip = bgmClips[Random.Range(0, bgmClips.Length)];
            bgmSource.Play();
        }
    }

    public void Mute(bool isMuted)
    {
        bgmSource.mute = isMuted;
    }
}
