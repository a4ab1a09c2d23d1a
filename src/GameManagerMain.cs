/*
 * Drives the Classic, Timer and Endless modes of the colour-matching game, chosen by the GameMode
 * string that Start reads. Each round draws a one-colour square grid in which GetCloseColor shifts
 * a single block. A correct click plays a sound and, after a 0.3 s coroutine wait, scores a point
 * and redraws one size larger. A wrong click or an expired timer calls GameOver. Outside Endless,
 * Update counts the timer down and drives the slider; Classic refills the timer every round, while
 * Timer mode never does. GameOver saves the best score for the mode, and CheckName, SetName and
 * Upload register a unique name and push that mode's best score to the Bmob GameScore table.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using cn.bmob.io;
using cn.bmob.http;
using cn.bmob.api;
using cn.bmob.response;
using cn.bmob.exception;



public class GameManagerMain : MonoBehaviour
{

    public int score;
    public const string TABLENAME = "GameScore";
    

    /// <summary>
    /// Seconds on the countdown: Classic refills it on each correct answer, while Timer mode spends
    /// it once over the whole run.
    /// </summary>
    public float levelTime = 5f;
    public float standardWidth = 1440f;
    public float standardHeight = 2560f;
    public float spacing = 10f;
    public float colorMaxOffset = 0.15f;
    /// <summary>
    /// Because GetCloseColor tests with OR, every channel of the odd block ends 0.075–0.15 away
    /// from the panel colour.
    /// </summary>
    public float colorMinOffset = 0.075f;
    public Color correctColor = Color.green;

    public Text scoreText;
    public Text finalScoreText;
    public Text highestScoreText;
    public Text infoText;
    public Text nameText;
    public Text errorText;
    public Slider timerSlider;
    public GameObject GridHolder;
    public GameObject colorBlock;
    public GameObject gameOverPanel;
    public GameObject nameInputPanel;
    public AudioSource effect;
    public AudioSource error;
    public AudioSource timeStart;
    public AudioSource timeOver;
    /// <summary>
    /// Set by GameOver; it stops the countdown in Update so a timeout cannot end the game twice.
    /// </summary>
    private bool isGameOver;
    private float timer;
    private int level = 1;
    /// <summary>
    /// Start overwrites this from PlayerPrefs; a missing key gives an empty string, which runs the
    /// countdown as Timer mode does but matches no case in GameOver or Upload.
    /// </summary>
    private string gameMode = "Classic";

    private float scaleRate;
    private float panelWidth;
    private BmobUnity bmobUnity;
    private GridLayoutGroup gridLayOutGroup;
    private RectTransform rt;



    // Use this for initialization
    void Start ()
    {
        gameMode = PlayerPrefs.GetString("GameMode");
        rt = GridHolder.GetComponent<RectTransform>();

        // A stored 1 mutes all four effect sources for this scene.
        if (PlayerPrefs.HasKey("Mute") && PlayerPrefs.GetInt("Mute") == 1)
        {
            effect.mute = true;
            timeStart.mute = true;
            timeOver.mute = true;
            error.mute = true;
        }

        // Endless never arms the timer, and Update skips the countdown for it as well.
        if (gameMode != "Endless")
        {
            timer = levelTime;
            timerSlider.maxValue = levelTime;
        }
            

        

        

        
        bmobUnity = this.gameObject.GetComponent<BmobUnity>();
        scaleRate = standardHeight / Screen.height;
        gridLayOutGroup = GridHolder.GetComponent<GridLayoutGroup>();
        gameOverPanel.SetActive(false);
        nameInputPanel.SetActive(false);





        DrawPanel(level);

    }
	
	// Update is called once per frame
	void Update ()
    {
        
        scoreText.text = score.ToString();
        if (Input.GetKey(KeyCode.P))
        {
            // Holding P wipes every saved key: mode, mute flag, best scores and the registered
            // name.
            PlayerPrefs.DeleteAll();
        }

        // The slider is set before the decrement, so it shows the value from the start of this
        // frame.
        if(gameMode != "Endless" && !isGameOver)
        {
            timerSlider.value = timer;
            // On expiry the timer is refilled and GameOver sets isGameOver, which freezes the
            // countdown; e.g. 5 s at 60 fps lasts about 300 frames.
            if (timer <= 0)
            {
                timer = levelTime;
                timeOver.Play();
                GameOver();
            }
            else
            {
                timer -= Time.deltaTime;
            }
                
        }
    }


    private void DrawPanel(int level)
    {
        // Caps the grid at 10×10, so later levels redraw at that size.
        level = Mathf.Min(level, 9);
        
        // level+1 cells span the holder width; e.g. width 1000 at level 2 gives 1000 / 3 − 10 ≈
        // 323.3.
        gridLayOutGroup.cellSize = new Vector2((rt.sizeDelta.x / (level + 1) - spacing), (rt.sizeDelta.x / (level + 1) - spacing));
        int randomIndex = UnityEngine.Random.Range(0, (level + 1) * (level + 1));

        Color panelColor = GetRandomColor();
        for (int i = 0; i < (level + 1) * (level + 1); i++)
        {
            GameObject block = Instantiate(colorBlock, GridHolder.transform.position, Quaternion.identity);
            // Passing false keeps the prefab's local position, rotation and scale under the
            // holder.
            block.transform.SetParent(GridHolder.transform, false);
            Image blockImg = block.GetComponent<Image>();
            Button blockButton = block.GetComponent<Button>();
            blockImg.color = panelColor;
            // One random block of the (level+1)² gets the shifted colour and RightClick; every
            // other block loses when clicked.
            if (i == randomIndex)
            {
                blockImg.color = GetCloseColor(panelColor);
                blockButton.onClick.AddListener(RightClick);
            }
            else
            {
                blockButton.onClick.AddListener(WrongClick);
                
            }
        }
    }

    private Color GetRandomColor()
    {
        return new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
    }

    private Color GetCloseColor(Color targetColor)
    {
        Color tmpColor = new Color(UnityEngine.Random.Range(targetColor.r - colorMaxOffset, targetColor.r + colorMaxOffset), 
            UnityEngine.Random.Range(targetColor.g - colorMaxOffset, targetColor.g + colorMaxOffset), 
            UnityEngine.Random.Range(targetColor.b - colorMaxOffset, targetColor.b + colorMaxOffset));
        // A candidate is rejected if any channel is closer than colorMinOffset; e.g. target green
        // 0.5 leaves only 0.35–0.425 or 0.575–0.65.
        bool colorTooClose = Mathf.Abs(tmpColor.r - targetColor.r) < colorMinOffset ||
            Mathf.Abs(tmpColor.g - targetColor.g) < colorMinOffset ||
            Mathf.Abs(tmpColor.b - targetColor.b) < colorMinOffset;

        if (!colorTooClose)
        {

            return tmpColor;
        }
        else
        {
            // Retries with a fresh random draw until all three channels pass.
            return GetCloseColor(targetColor);
        }
    }

    IEnumerator RedrawPanel()
    {
        // For 0.3 s the old grid stays on screen and clickable, and the countdown keeps running.
        yield return new WaitForSeconds(0.3f);
        score += 1;
        if(this.gameMode == "Classic")
        {
            // Only Classic refills the timer on a correct answer.
            timer = levelTime;
        }
        // Destroy takes effect at the end of the frame, so childCount stays fixed through this
        // loop.
        for (int i = 0; i < GridHolder.transform.childCount; i++)
        {
            Destroy(GridHolder.transform.GetChild(i).gameObject);
        }
        level += 1;
        DrawPanel(this.level);
    }

    private void RightClick()
    {
        effect.Play();
        // Stopping by name cancels a pending redraw that was also started by name, so repeated
        // correct clicks within 0.3 s restart the wait and score only once.
        StopCoroutine("RedrawPanel");
        StartCoroutine("RedrawPanel");
        
    }

    private void WrongClick()
    {
        error.Play();
        GameOver();
    }
    private void GameOver()
    {
        // Set first, so the Update countdown stops and a later timeout cannot call GameOver again.
        isGameOver = true;
        gameOverPanel.SetActive(true);
        int highestScore = 0;
        // Each mode has its own best-score key; GetInt yields 0 when the key is unset, so a first
        // game records its own score.
        switch (this.gameMode)
        {
            case "Classic":
                highestScore = PlayerPrefs.GetInt("HighestClassic");
                highestScore = Mathf.Max(highestScore, score);
                PlayerPrefs.SetInt("HighestClassic", highestScore);
                
                break;



            case "Timer":
                highestScore = PlayerPrefs.GetInt("HighestTimer");
                highestScore = Mathf.Max(highestScore, score);
                PlayerPrefs.SetInt("HighestTimer", highestScore);
                
                break;

            case "Endless":
                highestScore = PlayerPrefs.GetInt("HighestEndless");
                highestScore = Mathf.Max(highestScore, score);
                PlayerPrefs.SetInt("HighestEndless", highestScore);
                
                break;
        }
        finalScoreText.text = "本局得分：" + score;
        highestScoreText.text = "最高得分：" + highestScore;
    }

    public void CheckName()
    {
        if (!PlayerPrefs.HasKey("Name"))
        {
            nameInputPanel.SetActive(true);
        }
        else
        {
            Upload();
        }
    }

    public void SetName()
    {
        if (nameText.text == string.Empty)
        {
            errorText.text = "昵称不能为空";
            return;
        }
        BmobQuery query = new BmobQuery();
        // The name is stored only if no server row already uses it.
        query.WhereEqualTo("playerName", nameText.text);
        bmobUnity.Find<GameScore>(TABLENAME, query, (respQuery, exceptionQuery) =>
        {
            if (exceptionQuery != null)
            {
                // A failed query closes the name panel and shows a connection error, and no upload
                // is made.
                nameInputPanel.SetActive(false);
                infoText.text = "无法连接至服务器";
                print(exceptionQuery.Message);
            }
            else
            {
                if (respQuery.results.Count == 0)
                {
                    nameInputPanel.SetActive(false);
                    PlayerPrefs.SetString("Name", nameText.text);
                    Upload();
                }
                else
                {
                    errorText.text = "该昵称已被注册";

                }
            }
        });
    }

    public void Upload()
    {
        GameScore data = new GameScore();
        // Only the current mode's score field is filled, from the saved best score rather than
        // this round's score.
        data.playerName = PlayerPrefs.GetString("Name");
        switch (gameMode)
        {
            case "Classic":
                data.scoreClassic = PlayerPrefs.GetInt("HighestClassic");
                break;
            case "Timer":
                data.scoreTimer = PlayerPrefs.GetInt("HighestTimer");
                break;
            case "Endless":
                data.scoreEndless = PlayerPrefs.GetInt("HighestEndless");
                break;
        }

        BmobQuery query = new BmobQuery();
        query.WhereEqualTo("playerName", data.playerName);
        bmobUnity.Find<GameScore>(TABLENAME, query, (respQuery, exceptionQuery) =>
        {
            if (exceptionQuery != null)
            {
                infoText.text = "提交失败";
            }
            else
            {
                // With no row for this name, a new row is created; otherwise the first match is
                // updated by its objectId.
                if(respQuery.results.Count == 0)
                {
                    bmobUnity.Create(TABLENAME, data, (resp, exception) =>
                    {
                        if (exception != null)
                        {
                            infoText.text = "提交失败";
                        }
                        else
                        {
                            // Only a success recolours the text, using correctColor.
                            infoText.color = correctColor;
                            infoText.text = "提交成功";
                        }
                    });
                }
                else
                {
                    string objId = respQuery.results[0].objectId;
                    bmobUnity.Update(TABLENAME, objId, data, (resp, exception) =>
                    {
                        if (exception != null)
                        {
                            infoText.text = "提交失败";
                        }
                        else
                        {
                            infoText.color = correctColor;
                            infoText.text = "提交成功";
                        }
                    });
                }
                
            }
        });
    }
}
