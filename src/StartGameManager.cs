/*
 * Main-menu controller that stores the chosen mode under GameMode before loading that mode's
 * scene, where GameManagerMainAD reads it, and keeps the mute toggle, the saved Mute flag and the
 * background music in step.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StartGameManager : MonoBehaviour
{
    public Toggle toggleMute;
    /// <summary>
    /// Pushed to BGMManager every frame by Update.
    /// </summary>
    public bool isMuted;

    // Start is called before the first frame update
    void Start()
    {
        //重启游戏将保持静音状态
        if(PlayerPrefs.HasKey("Mute") && PlayerPrefs.GetInt("Mute") == 1)
        {
            isMuted = true;
            toggleMute.isOn = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        //检测是否静音
        BGMManager.instance.Mute(isMuted);

        //清除游戏数据
        if (Input.GetKeyDown(KeyCode.P))
        {
            ClearPlayerPrefs();
        }
    }

    public void ToClassic()
    {
        // These mode strings must match the cases GameManagerMainAD switches on.
        PlayerPrefs.SetString("GameMode", "Classic");
        SceneManager.LoadScene("02-classic");

    }
    public void ToTimer()
    {
        PlayerPrefs.SetString("GameMode", "Timer");
        SceneManager.LoadScene("03-timer");

    }
    public void ToEndless()
    {
        PlayerPrefs.SetString("GameMode", "Endless");
        SceneManager.LoadScene("04-endless");

    }

    public void ToRank()
    {
        SceneManager.LoadScene("05-rank");
    }

    public void ToAboutUs()
    {
        SceneManager.LoadScene("06-aboutUs");
    }



    public void Mute()
    {
        // The toggle state is applied now and saved as 1 or 0 for the mute checks at scene start.
        isMuted = toggleMute.isOn;
        if (!isMuted)
        {
            PlayerPrefs.SetInt("Mute", 0);
        }
        else
        {
            PlayerPrefs.SetInt("Mute", 1);
        }

    }

    public void ClearPlayerPrefs()
    {
        // Removes every key, including bests, the saved name and the mute flag.
        PlayerPrefs.DeleteAll();
    }
}
