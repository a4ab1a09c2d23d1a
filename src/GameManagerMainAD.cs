/*
 * Runs one round of a spot-the-different-colour game. Start reads the mode and mute setting from
 * PlayerPrefs and draws the first grid, in which one cell is tinted slightly off from the rest. A
 * right click schedules RedrawPanel, which scores a point, clears the grid and draws a larger one.
 * A wrong click pauses play and offers a rewarded-ad revive, or ends the round. Update runs the
 * countdown outside Endless mode, GameOver keeps a per-mode best in PlayerPrefs, and CheckName,
 * SetName and Upload send that best to the GameScore table after claiming a unique name.
 */
using System.Collections;
using System.Collections.Generic;
using Together;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using cn.bmob.api;
using cn.bmob.exception;
using cn.bmob.http;
using cn.bmob.io;
using cn.bmob.response;

public class GameManagerMainAD : MonoBehaviour
{
    //倒计时提供复活次数
    public int rebornChance = 1;
    /// <summary>
    /// Seconds on the countdown. Classic refills it after each correct pick and each revive, while
    /// Timer mode spends one allowance over the whole round.
    /// </summary>
    public float levelTime = 5f;

    public int score;  //得分
    public Text scoreText, finalScoreText, highestScoreText,infoText;
    public Text nameText;  //昵称
    public Text errorText;  //提示

    public Slider timerSlider;  //倒计时
    public GameObject GridHolder; //方块区域
    public GameObject colorBlock; //按钮预设体
    public GameObject gameOverPanel; //GameOverPanel
    public GameObject nameInputPanel;  //取昵称
    public GameObject adPanel;

    public AudioSource effect;
    public AudioSource error;
    public AudioSource timeStart, timeOver;

    /// <summary>
    /// Reference resolution; only the height is read here, to compute scaleRate.
    /// </summary>
    public float standardWidth = 1440f;
    public float standardHeight = 2560f;

    /// <summary>
    /// Pixels taken off each cell's side in DrawPanel.
    /// </summary>
    public float spacing = 10f;
    /// <summary>
    /// GetCloseColor moves each channel of the odd cell at least colorMinOffset and at most
    /// colorMaxOffset away from the grid colour.
    /// </summary>
    public float colorMaxOffset = 0.075f;
    public float colorMinOffset = 0.04f;
    /// <summary>
    /// Colour given to infoText once an upload succeeds; a failure keeps whatever colour it had.
    /// </summary>
    public Color correctColor = Color.green;


    public const string TABLENAME = "GameScore";
    public const string SCENEID = "YOUR_TGSDK_SCENE_ID";

    public const string APPID = "YOUR_TGSDK_APP_ID";

    /// <summary>
    /// The grid has level + 1 cells per side, and DrawPanel caps that at 10.
    /// </summary>
    int level = 1;
    /// <summary>
    /// Overwritten in Start from PlayerPrefs, which StartGameManager sets before loading a mode
    /// scene.
    /// </summary>
    string gameMode = "Classic";
    /// <summary>
    /// Set by GameOver; it stops the countdown in Update.
    /// </summary>
    bool isGameOver;
    float timer, scaleRate, panelWidth;

    //bmob
    BmobUnity bmobUnity;
    GridLayoutGroup gridLayOutGroup;
    RectTransform rt;
    void Start()
    {
        // The SDK is initialised and an ad preloaded up front, so Reborn can ask CouldShowAd
        // later.
        TGSDK.Initialize(APPID);
        TGSDK.PreloadAd();

        // A missing key reads as an empty string, which matches none of the mode names and so
        // takes the non-Endless branches.
        gameMode = PlayerPrefs.GetString("GameMode");
        rt = GridHolder.GetComponent<RectTransform>();

        //检测静音
        if (PlayerPrefs.HasKey("Mute") && PlayerPrefs.GetInt("Mute") == 1)
        {
            effect.mute = true;
            timeStart.mute = true;
            timeOver.mute = true;
            error.mute = true;
        }

        //初始化时间
        if (gameMode != "Endless")
        {
            // Endless leaves the timer and slider untouched, and Update skips the countdown there
            // too.
            timer = levelTime;
            timerSlider.maxValue = levelTime;
        }

        //初始化数据库
        bmobUnity = this.gameObject.GetComponent<BmobUnity>();
        scaleRate = standardHeight / Screen.height;

        //隐藏GameOver面板及昵称输入框
        gridLayOutGroup = GridHolder.GetComponent<GridLayoutGroup>();
        gameOverPanel.SetActive(false);
        nameInputPanel.SetActive(false);

        // Level starts at 1, so the first grid is 2 by 2.
        DrawPanel(level);
    }

    void Update()
    {
        // The score text is refreshed every frame rather than where score changes.
        scoreText.text = score.ToString();

        // Holding P wipes every PlayerPrefs key, including bests, the saved name, the mode and the
        // mute flag.
        if (Input.GetKey(KeyCode.P))
        {
            PlayerPrefs.DeleteAll();
        }

        //倒计时
        if (gameMode != "Endless" && !isGameOver)
        {
            timerSlider.value = timer;

            if (timer <= 0)
            {
                // The timer is refilled before GameOver, and isGameOver then blocks further
                // counting.
                timer = levelTime;
                timeOver.Play();
                GameOver();
            }
            else
            {
                // While the ad panel is open Time.timeScale is 0, so deltaTime is 0 and the
                // countdown freezes.
                timer -= Time.deltaTime;
            }
        }

    }

    void DrawPanel(int level)
    {
        // The clamp changes only this parameter, so the field keeps growing. Example: holder width
        // 1000, spacing 10, level 1 gives 2 per side and cells of 1000 / 2 - 10 = 490; level 12
        // clamps to 9, giving 10 per side and cells of 90.
        level = Mathf.Min(level, 9);
        gridLayOutGroup.cellSize = new Vector2(rt.sizeDelta.x / (level + 1) - spacing, rt.sizeDelta.x / (level + 1) - spacing);
        // The integer Range excludes its max, so target is a cell index from 0 to (level + 1)² -
        // 1.
        int target = Random.Range(0, (level + 1) * (level + 1)); 

        Color targetColor = GetRandomColor();
        for (int i = 0; i < (level + 1) * (level + 1); i++)
        {
            GameObject cb = Instantiate(colorBlock, GridHolder.transform.position, Quaternion.identity);
            cb.transform.SetParent(GridHolder.transform, false);

            Image img = cb.GetComponent<Image>();
            Button btn = cb.GetComponent<Button>();

            // Every cell gets the base colour first; only the target is then retinted and wired to
            // RightClick, and all others go to WrongClick.
            img.color = targetColor; 
            if (i == target)
            {
                img.color = GetCloseColor(targetColor);
                btn.onClick.AddListener(RightClick);
            }
            else
            {
                btn.onClick.AddListener(WrongClick);
            }
        }
    }

    Color GetRandomColor()
    {
        // Each channel is uniform in 0 to 1, and alpha stays 1.
        return new Color(Random.value, Random.value, Random.value);
    }

    //将pointColor随机偏移
    Color GetCloseColor(Color targetColor)
    {
        // Each channel lands within colorMaxOffset of the base, so it may leave the 0 to 1 range
        // when the base is near an edge.
        Color rColor = new Color(Random.Range(targetColor.r - colorMaxOffset, targetColor.r + colorMaxOffset),
                                 Random.Range(targetColor.g - colorMaxOffset, targetColor.g + colorMaxOffset),
                                 Random.Range(targetColor.b - colorMaxOffset, targetColor.b + colorMaxOffset));
        // The sample is rejected if any channel moved less than colorMinOffset. With the defaults
        // one channel passes with chance (0.075 - 0.04) / 0.075 ≈ 0.47, and all three together
        // about 0.10, so around ten tries is typical.
        bool colorTooClose = Mathf.Abs(rColor.r - targetColor.r) < colorMinOffset ||
                 Mathf.Abs(rColor.g - targetColor.g) < colorMinOffset ||
                 Mathf.Abs(rColor.b - targetColor.b) < colorMinOffset;

        if (!colorTooClose) return rColor;

        // This resamples by recursion until every channel qualifies, so colorMinOffset must stay
        // below colorMaxOffset or it never returns.
        return GetCloseColor(targetColor);

    }




    IEnumerator RedrawPanel()
    {
        // WaitForSeconds runs on scaled time, so this delay stalls while timeScale is 0.
        yield return new WaitForSeconds(0.3f);
        score++;

        //Classic模式重置倒计时
        if (gameMode == "Classic")
        {
                // Timer mode keeps its running timer here.
                timer = levelTime;
        }

        //清除子物体
        for (int i = 0; i < GridHolder.transform.childCount; i++)
        {
            // Destroy takes effect at frame end, so childCount does not shrink inside the loop and
            // every old cell goes; the new cells are created after the loop and survive.
            Destroy(GridHolder.transform.GetChild(i).gameObject);
        }

        level++;

        DrawPanel(level);
    }

    //点击正确块
    void RightClick()
    {
        effect.Play();
        // Stopping by name first means a second correct click within the 0.3 s wait restarts the
        // delay instead of queuing another redraw, so the score rises once.
        StopCoroutine("RedrawPanel");
        StartCoroutine("RedrawPanel");

    }

    //点击错误色块
    void WrongClick()
    {
        error.Play();
        ShowADPanel();
    }

    //弹出广告提示
    void ShowADPanel()
    {
        // The revive offer appears only while chances remain, and the pause freezes the countdown.
        if (rebornChance > 0)
        {
            Time.timeScale = 0f;
            adPanel.SetActive(true);
        }
        else
        {
            GameOver();
        }
    }

    public void Reborn()
    {
        // When an ad is ready, play resumes only in its close callback; otherwise the revive is
        // granted at once.
        if (TGSDK.CouldShowAd(SCENEID))
        {
            TGSDK.ShowAd(SCENEID);
            // The callback resumes time before starting RedrawPanel, whose delay needs scaled
            // time, and then uses up one chance.
            TGSDK.AdCloseCallback = delegate (string ret)
            {
                Time.timeScale = 1f;
                adPanel.SetActive(false);

                // Reviving goes through RedrawPanel, so it also adds a point and advances the
                // level.
                StartCoroutine("RedrawPanel");

                rebornChance--;
            };
        }
        else
        {
            Time.timeScale = 1f;
            // Refilled for Classic now; RedrawPanel refills again after its delay.
            if (gameMode == "Classic")
            {
                timer = levelTime;
            }
            
            StartCoroutine("RedrawPanel");
            adPanel.SetActive(false);

            rebornChance--;
        }
    }

    public void GiveUp()
    {
        // Normal time is restored before the round ends.
        Time.timeScale = 1f;
        adPanel.SetActive(false);
        GameOver();
    }

    void GameOver()
    {
        isGameOver = true; //游戏结束
        gameOverPanel.SetActive(true);

        //显示得分，记录最高得分
        int highestScore = 0;
        // An unknown mode leaves highestScore at 0 and saves nothing. A missing key reads as 0.
        // Example: with a stored Classic best of 12, a score of 15 writes 15, while a score of 9
        // keeps 12.
        switch (gameMode)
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
            default:
                break;

        }

        finalScoreText.text = "本局得分：" + score;
        highestScoreText.text = "最高得分：" + highestScore;
    }

    //检查是否输入昵称
    public void CheckName()
    {
        // The first upload goes through the name panel, and SetName calls Upload once the name is
        // accepted.
        if (!PlayerPrefs.HasKey("Name"))
        {
            nameInputPanel.SetActive(true);
        }
        else
        {
            Upload();
        }
    }

    //检验昵称合法性
    public void SetName()
    {
        if (nameText.text == string.Empty)
        {
            errorText.text = "昵称不能为空";
        }
        else
        {
            BmobQuery query = new BmobQuery();
            query.WhereEqualTo("playerName", nameText.text);
            // The callback runs later, once the server has answered whether any GameScore row
            // already uses this name.
            this.bmobUnity.Find<GameScore>(TABLENAME, query, (respQuery, exceptionQuery) =>
            {
                if (exceptionQuery != null)
                {

                    nameInputPanel.SetActive(false);
                    infoText.text = "无法连接至服务器";
                    print(exceptionQuery.Message);
                }

                else
                {
                    //按昵称查询为空则可以添加,否则请求用户重新输入昵称
                    if (respQuery.results.Count == 0)
                    {
                        nameInputPanel.SetActive(false);
                        // The name is saved locally only after the server check, so later uploads
                        // skip the panel.
                        PlayerPrefs.SetString("Name", nameText.text);

                        Upload();

                    }
                    else
                    {
                        errorText.text = "该昵称已被注册";
                    }
                }
            }
            );
        }
    }


    //上传分数
    public void Upload()
    {
        //根据生成的Score类构造待上传对象
        GameScore gameScore = new GameScore();
        // Only the current mode's field is filled from its saved best; the other two score fields
        // stay unset.
        gameScore.playerName = PlayerPrefs.GetString("Name");

        //判断游戏模式
        switch (gameMode)
        {
            case "Classic":
                gameScore.scoreClassic = PlayerPrefs.GetInt("HighestClassic");
                break;
            case "Timer":
                gameScore.scoreTimer = PlayerPrefs.GetInt("HighestTimer");
                break;
            case "Endless":
                gameScore.scoreEndless = PlayerPrefs.GetInt("HighestEndless");
                break;
            default:
                break;
        }

        BmobQuery query = new BmobQuery();
        query.WhereEqualTo("playerName", gameScore.playerName);

        // Looks up the player's row by name: no match means Create, otherwise Update the first
        // match by objectId.
        this.bmobUnity.Find<GameScore>(TABLENAME, query, (respQuery, exceptionQuery) => {
            if (exceptionQuery != null)
            {
                infoText.text = "提交失败";
            }
            else
            {
                //如果搜索的昵称对应条目为空则新建
                if (respQuery.results.Count == 0)
                {
                    this.bmobUnity.Create(TABLENAME, gameScore, (resp, exception) => {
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
                //如果不为空则更新数据
                else
                {
                    // SetName refuses names already present, so the first match is taken as this
                    // player's row.
                    string objId = respQuery.results[0].objectId;
                    
                    this.bmobUnity.Update(TABLENAME, objId, gameScore, (resp, exception) => {
                        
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
