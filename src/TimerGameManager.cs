/*
 * Runs a timed colour-spotting round and submits the saved best score online. Start sizes and
 * draws the first grid. Update counts the shared timer down each frame. A tap on the odd tile
 * redraws a larger grid, while a tap on any other tile ends the game. GameOver keeps the best
 * score in PlayerPrefs under "HighestTimer". Submission goes CheckName, then SetName when no name
 * is saved, then Upload, which finds the player's row in the GameScore table and creates or
 * updates it through asynchronous callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using cn.bmob.api;
using cn.bmob.exception;
using cn.bmob.io;
using cn.bmob.response;
using cn.bmob.http;

public class TimerGameManager : MonoBehaviour
{
    public const string TABLENAME = "GameScore";
    public GameObject GridHolder;
    public Slider timerSlider;
    public int score;
    public Text scoreText;
    public GameObject colorBlock;
    public GameObject gameOverPanel;
    public Text finalScoreText;
    public Text highestScoreText;
    public Text infoText;
    public GameObject nameInputPanel;
    public Text nameText;
    public Text errorText;

    public Color correctColor = Color.green;
    float scaleRate;
    public float standardWidth = 1440;
    public float standardHeight = 2560;
    float panelWidth;
    public float levelTime = 5;
    int level = 1;
    float timer;
    public float spacing = 10;
    public float colorMaxOffset = 0.15f;
    public float colorMinOffset = 0.05f;

    GridLayoutGroup gridLayOutGroup;
    BmobUnity bmobUnity;

    void Start()
    {
        bmobUnity = gameObject.GetComponent<BmobUnity>();
        // Ratio of design height to real screen height, e.g. 2560 / 1280 = 2, so new blocks are
        // scaled by 1/2 in DrawPanel.
        scaleRate = standardHeight / Screen.height;
        timer = levelTime;
        timerSlider.maxValue = levelTime;
        gridLayOutGroup = GridHolder.GetComponent<GridLayoutGroup>();
        gameOverPanel.SetActive(false);
        nameInputPanel.SetActive(false);
        DrawPanel(level);
    }

    void Update()
    {
        scoreText.text = "" + score;
        timerSlider.value = timer;
        // Once the timer reaches zero it stays there, so GameOver runs again on every later frame.
        if (timer <= 0)
        {
            timer = 0;
            GameOver();
        }
        else
        {
            timer -= Time.deltaTime;
        }
        // While P is held, all PlayerPrefs are cleared, including the saved name and best score,
        // so the next CheckName asks for a name again.
        if(Input.GetKey(KeyCode.P))
        {
            PlayerPrefs.DeleteAll();
        }
    }

    void DrawPanel(int level)
    {
        // Caps the grid at 10 x 10 tiles however high the level climbs.
        level = Mathf.Min(level, 9);
        RectTransform rect = GridHolder.GetComponent<RectTransform>();
        // Square cells: holder width split into level + 1 columns minus spacing, e.g. width 1000
        // at level 1 gives 1000 / 2 - 10 = 490.
        gridLayOutGroup.cellSize = new Vector2(rect.sizeDelta.x / (level + 1) - spacing, rect.sizeDelta.x / (level + 1) - spacing);
        // The integer Random.Range excludes its maximum, so the odd tile's index is 0 to n*n-1,
        // e.g. 0 to 3 for a 2 x 2 grid.
        int rightNum = Random.Range(0, (level + 1) * (level + 1));

        Color targetColor = GetRandomColor();
        for (int i = 0; i < (level + 1) * (level + 1); i++)
        {
            GameObject currentColorBlock = Instantiate(colorBlock, GridHolder.transform.position, Quaternion.identity);
            RectTransform realRect = currentColorBlock.GetComponent<RectTransform>();
            realRect.localScale = realRect.localScale / scaleRate;
            currentColorBlock.transform.SetParent(GridHolder.transform);
            Image image = currentColorBlock.GetComponent<Image>();
            Button button = currentColorBlock.GetComponent<Button>();

            // Every tile gets the base colour first; only the chosen index is then recoloured and
            // wired to RightClick.
            image.color = targetColor;
            if (i == rightNum)
            {
                image.color = GetCloseColor(targetColor);
                button.onClick.AddListener(RightClick);
            }
            else
            {
                button.onClick.AddListener(GameOver);
            }
        }
    }

    Color GetRandomColor()
    {
        return new Color(Random.value, Random.value, Random.value);
    }

    Color GetCloseColor(Color targetColor)
    {
        // Each channel is shifted by up to colorMaxOffset either way.
        Color result = new Color(Random.Range(targetColor.r - colorMaxOffset, targetColor.r + colorMaxOffset),
                                 Random.Range(targetColor.g - colorMaxOffset, targetColor.g + colorMaxOffset),
                                    Random.Range(targetColor.b - colorMaxOffset, targetColor.b + colorMaxOffset));
        // A result counts as too close only when all three channels are within colorMinOffset.
        // With the defaults, offsets (0.02, 0.03, 0.04) are rejected and (0.10, 0.01, 0.0) are
        // kept.
        bool tooClose = Mathf.Abs(result.r - targetColor.r) < colorMinOffset &&
            Mathf.Abs(result.g - targetColor.g) < colorMinOffset && Mathf.Abs(result.b - targetColor.b) < colorMinOffset;
        if (!tooClose)
        {
            return result;
        }
        else
        {
            // Retries recursively until at least one channel differs by colorMinOffset or more.
            return GetCloseColor(targetColor);
        }
    }

    void RightClick()
    {
        score++;
        // Destroy takes effect at the end of the frame, so the old tiles are still children while
        // DrawPanel adds the new ones.
        for (int i = 0; i < GridHolder.transform.childCount; i++)
        {
            Destroy(GridHolder.transform.GetChild(i).gameObject);
        }
        level++;
        DrawPanel(level);
    }

    void GameOver()
    {
        gameOverPanel.SetActive(true);
        // GetInt returns 0 when the key is absent, so the first finished game always stores its
        // score.
        int highestTimer = PlayerPrefs.GetInt("HighestTimer");
        highestTimer = Mathf.Max(highestTimer, score);
        PlayerPrefs.SetInt("HighestTimer", highestTimer);
        finalScoreText.text = "本局得分：" + score;
        highestScoreText.text = "最高得分：" + highestTimer;
    }

    public void CheckName()
    {
        // A saved name has already passed the uniqueness check in SetName, so it is uploaded
        // directly.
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
        BmobQuery queryName = new BmobQuery();
        // Asks the server for rows that already use this nickname. The name is saved only when
        // none are found.
        queryName.WhereEqualTo("playerName", nameText.text);
        bmobUnity.Find<GameScore>(TABLENAME, queryName, (respQuery, exceptionQuery) =>
        {
            if (exceptionQuery != null)
            {
                // On a query error the message is only printed, and the name panel stays open.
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
        // Sends the stored best score, not the score of the round just played.
        data.playerName = PlayerPrefs.GetString("Name");
        data.scoreTimer = PlayerPrefs.GetInt("HighestTimer");

        BmobQuery queryGame = new BmobQuery();
        queryGame.WhereEqualTo("playerName", data.playerName);
        bmobUnity.Find<GameScore>(TABLENAME, queryGame, (respQuery, exceptionQuery) =>
        {
            if (exceptionQuery != null)
            {
                infoText.text = "提交失败";
            }
            else
            {
                // No row for this name yet, so a new one is created; otherwise the existing row is
                // updated.
                if (respQuery.results.Count == 0)
                {
                    bmobUnity.Create(TABLENAME, data, (resp, exception) =>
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
                else
                {
                    // Only the first matching row is updated, and its name and score are
                    // overwritten with the local values.
                    string scoreCardId = respQuery.results[0].objectId;
                    bmobUnity.Update(TABLENAME, scoreCardId, data, (resp, exception) =>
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
