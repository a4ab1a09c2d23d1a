/*
 * Runs a colour-matching round with no timer. A square grid of identical blocks is drawn with one
 * slightly different block. Clicking that block adds a point and redraws a larger grid, and
 * clicking any other block ends the game. Start must run before any click, because it caches the
 * Bmob component, the scale rate and the layout group that later steps use. At game over the best
 * endless score is kept in PlayerPrefs. CheckName, SetName and Upload then claim a unique player
 * name on Bmob and create or update that player's GameScore row.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using cn.bmob.api;
using cn.bmob.response;
using cn.bmob.io;
using cn.bmob.exception;
using cn.bmob.http;

public class EndlessGameManager : MonoBehaviour
{

    public const string TABLENAME = "GameScore";
    

    /// <summary>
    /// Grid side length minus one: it starts at 1, a 2×2 grid, and grows by one after each correct
    /// click.
    /// </summary>
    private int level = 1;

    public Color correctColor = Color.green;
    public float standardWidth = 1440f;
    public float standardHeight = 2560f;
    public float spacing = 10f;
    /// <summary>
    /// Both offsets feed GetCloseColor: each channel of the odd block is drawn within
    /// ±colorMaxOffset, and a draw is retried only if every channel lands within colorMinOffset.
    /// </summary>
    public float colorMaxOffset = 0.15f;
    public float colorMinOffset = 0.05f;

    private float scaleRate;
    private float panelWidth;
    public GameObject GridHolder;
    private GridLayoutGroup gridLayOutGroup;

    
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
    private BmobUnity bmobUnity;
 
    // Use this for initialization
    void Start ()
    {
        bmobUnity = this.gameObject.GetComponent<BmobUnity>();
        // Ratio of the reference height to the real screen height, e.g. 2560 / 1280 = 2; DrawPanel
        // divides each block's scale by it.
        scaleRate = standardHeight / Screen.height;
        gridLayOutGroup = GridHolder.GetComponent<GridLayoutGroup>();
        gameOverPanel.SetActive(false);
        nameInputPanel.SetActive(false);
        DrawPanel(level);

    }
	
	// Update is called once per frame
	void Update ()
    {
        scoreText.text = "" + score;
        if (Input.GetKey(KeyCode.P))
        {
            // Holding P wipes every saved key, including the best score and the registered name,
            // so CheckName will ask for a name again.
            PlayerPrefs.DeleteAll();
        }

    }


    private void DrawPanel(int level)
    {
        // Caps the grid at 10×10, so from level 9 on every round keeps that size.
        level = Mathf.Min(level, 9);
        RectTransform rt = GridHolder.GetComponent<RectTransform>();
        // Square cells sized so level+1 of them span the holder width, minus spacing; e.g. width
        // 1000 at level 1 gives 1000 / 2 − 10 = 490.
        gridLayOutGroup.cellSize = new Vector2((rt.sizeDelta.x / (level+1) - spacing), (rt.sizeDelta.x / (level+1) - spacing));
        // Integer Random.Range excludes its upper bound, so the index always names one of the
        // (level+1)² blocks.
        int randomIndex = UnityEngine.Random.Range(0, (level+1) * (level+1));

        Color panelColor = GetRandomColor();
        for(int i = 0; i < (level+1) * (level+1); i++)
        {
            GameObject block = Instantiate(colorBlock, GridHolder.transform.position, Quaternion.identity);
            RectTransform blockRT = block.GetComponent<RectTransform>();
            // Scaling happens before parenting; with scaleRate 2 the prefab scale is halved.
            blockRT.localScale = blockRT.localScale / scaleRate;
            block.transform.SetParent(GridHolder.transform);
            Image blockImg = block.GetComponent<Image>();
            Button blockButton = block.GetComponent<Button>();      
            blockImg.color = panelColor;
            // Only the block at randomIndex gets the shifted colour and the scoring listener;
            // every other block ends the game.
            if (i == randomIndex)
            {
                blockImg.color = GetCloseColor(panelColor);
                blockButton.onClick.AddListener(RightClick);
            }
            else
            {
                blockButton.onClick.AddListener(GameOver);
            }
        }
    }

    private Color GetRandomColor()
    {
        return new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
    }

    private Color GetCloseColor(Color targetColor)
    {
        // Channels are not clamped here, so a target channel near 0 or 1 can give a candidate
        // outside 0–1.
        Color tmpColor = new Color(UnityEngine.Random.Range(targetColor.r - colorMaxOffset, targetColor.r + colorMaxOffset),
            UnityEngine.Random.Range(targetColor.g - colorMaxOffset, targetColor.g + colorMaxOffset),
            UnityEngine.Random.Range(targetColor.b - colorMaxOffset, targetColor.b + colorMaxOffset));
        
        // A candidate is rejected only when all three channels are close; e.g. target (0.5, 0.5,
        // 0.5) with candidate (0.52, 0.47, 0.6) passes, because blue differs by 0.1.
        bool colorTooClose = Mathf.Abs(tmpColor.r - targetColor.r) < colorMinOffset && 
            Mathf.Abs(tmpColor.g - targetColor.g) < colorMinOffset && 
            Mathf.Abs(tmpColor.b - targetColor.b) < colorMinOffset;
        

        if (!colorTooClose)
        {
            return tmpColor;
        }
        else
        {
            // Retries by recursion, each call making a fresh random draw, until a candidate
            // passes.
            return GetCloseColor(targetColor);
            
        }
        
        
        
    }

    private void RightClick()
    {
        score += 1;
        // Destroy takes effect at the end of the frame, so childCount stays fixed while this loop
        // runs and every old block is removed.
        for (int i = 0; i < GridHolder.transform.childCount; i++)
        {
            Destroy(GridHolder.transform.GetChild(i).gameObject);
        }
        level += 1;
        DrawPanel(this.level);
    }

    private void GameOver()
    {
        
        gameOverPanel.SetActive(true);
        // GetInt returns 0 for a missing key, so the first game sets the record to its own score.
        int highestScore = PlayerPrefs.GetInt("HighestEndless");
        highestScore = Mathf.Max(highestScore, score);
        PlayerPrefs.SetInt("HighestEndless", highestScore);
        finalScoreText.text = "本局得分：" + score;
        highestScoreText.text = "最高得分：" + highestScore;
    }

    public void CheckName()
    {
        // A saved name goes straight to Upload; otherwise the name panel opens and SetName takes
        // over.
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
        if(nameText.text == string.Empty)
        {
            errorText.text = "昵称不能为空";
            return;
        }
        BmobQuery query = new BmobQuery();
        // The name is saved locally only when no row on the server already has it, which keeps
        // names unique.
        query.WhereEqualTo("playerName", nameText.text);
        bmobUnity.Find<GameScore>(TABLENAME, query, (respQuery, exceptionQuery) =>
        {
            if (exceptionQuery != null)
            {
                // On a failed query only the message is logged; the panel stays open so the player
                // can try again.
                print(exceptionQuery.Message);
            }
            else
            {
                if(respQuery.results.Count == 0) {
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
        // Sends the saved best endless score, not this round's score.
        data.playerName = PlayerPrefs.GetString("Name");
        data.scoreEndless = PlayerPrefs.GetInt("HighestEndless");

        //获取data对应的objectId
        BmobQuery query = new BmobQuery();
        query.WhereEqualTo("playerName", data.playerName);

        bmobUnity.Find<GameScore>(TABLENAME, query, (respQuery, exceptionQuery) =>
        {
            if (exceptionQuery != null)
            {
                print(exceptionQuery.Message);
                infoText.text = "提交失败";
            }
            else
            {
                // With no row for the name, a new row is created; otherwise the first match is
                // updated through its objectId.
                if(respQuery.results.Count == 0)
                {
                    //新建对象
                    bmobUnity.Create(TABLENAME, data, (resp, exception) =>
                    {
                        if (exception != null)
                        {
                            print("保存失败, 失败原因为： " + exception.Message);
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
                    //修改对象
                    string objId = respQuery.results[0].objectId;
                    bmobUnity.Update(TABLENAME, objId, data, (resp, exception) =>
                    {
                        if (exception != null)
                        {
                            print("修改失败, 失败原因为： " + exception.Message);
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
