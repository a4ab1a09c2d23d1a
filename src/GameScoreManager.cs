/*
 * Maps leaderboard rows to and from the GameScore table and shows them as a ranked list. GameScore
 * reads and writes the player name and one score per mode under fixed keys, and these keys must
 * match the column names used in queries here and in GameManagerMainAD. RankManager fetches the
 * top 50 rows for whichever mode's toggle is on, sorted by that mode's score, and rebuilds the
 * list beneath a header row that ClearChildren keeps. Pressing R posts 30 random rows, one per
 * second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using cn.bmob.api;
using cn.bmob.exception;
using cn.bmob.http;
using cn.bmob.io;
using cn.bmob.response;


public class GameScore : BmobTable  //继承BmobTable
{
    /// <summary>
    /// 玩家名
    /// </summary>
    public string playerName { get; set; }

    /// <summary>
    /// Classic模式分数
    /// </summary>
    public BmobInt scoreClassic { get; set; }
    
    /// <summary>
    /// Timer模式分数 
    /// </summary>
    public BmobInt scoreTimer { get; set; }

    /// <summary>
    /// Endless模式分数 
    /// </summary>
    public BmobInt scoreEndless { get; set; }



    public override void readFields(BmobInput input)
    {
        base.readFields(input);
        // These keys must match the ones in write, or the values never round-trip.
        this.playerName = input.getString("playerName");
        this.scoreClassic = input.getInt("scoreClassic");
        this.scoreTimer = input.getInt("scoreTimer");
        this.scoreEndless = input.getInt("scoreEndless");
    }

    public override void write(BmobOutput output, bool all)
    {
        // The base class writes its own fields before the four columns below.
        base.write(output, all);
        output.Put("playerName", this.playerName);
        output.Put("scoreClassic", this.scoreClassic);
        output.Put("scoreTimer", this.scoreTimer);
        output.Put("scoreEndless", this.scoreEndless);
    }
}

public class RankManager : MonoBehaviour
{
    public BmobUnity bmobUnity;
    /// <summary>
    /// Replaced wholesale by each query's results.
    /// </summary>
    List<GameScore> list = new List<GameScore>();
    public const string TABLENAME = "GameScore";

    public GameObject Item,GridHolder;
    public Text infoText;
    public Text titleText;
    public Toggle toggleClassic, toggleTimer, toggleEndless;

    public float stdHeight = 2560f;

    void Start()
    {
        bmobUnity = GetComponent<BmobUnity>();
        // The Classic tab loads first; its toggle must start on, or the guard returns and nothing
        // is shown.
        GetRankClassic(true);
    }
    void Update()
    {
        //随机添加数据
        if (Input.GetKeyDown(KeyCode.R))
        {
            StartCoroutine(RandomAdd());
        }
    }

    public void GetRankClassic(bool isOn)
    {
        // isOn is ignored and the toggle itself is read. A Toggle's value event also fires when it
        // turns off, and this guard keeps that event from loading anything.
        if (!toggleClassic.isOn)
        {
            return;
        }
        // Cleared before the request, so old rows disappear while the query is in flight.
        ClearChildren();
        BmobQuery bq = new BmobQuery();
        //限制获取排名数量
        bq.Limit(50);
        bq.OrderByDescending("scoreClassic");//这里的条件是根据分数倒序排序

        this.bmobUnity.Find<GameScore>(TABLENAME, bq, (resp, exception) => {
            // Re-checked on return: if the player switched tabs while waiting, the late rows are
            // dropped instead of being mixed into the other list.
            if (!toggleClassic.isOn)
            {
                return;
            }
            if (exception != null)
            {
                infoText.text = "无法连接至服务器";
                print("查询失败, 失败原因为： " + exception.Message);
            }
            else
            {
                list = resp.results;
                for (int i = 0; i < list.Count; i++)
                {
                    GameObject item = Instantiate(Item.gameObject);
                    item.transform.SetParent(GridHolder.transform, false);

                    // Rank is list position plus one, so equal scores still get distinct ranks.
                    item.transform.Find("RankText").GetComponent<Text>().text = (i + 1).ToString();
                    item.transform.Find("NameText").GetComponent<Text>().text = list[i].playerName;
                    // A row that never stored a Classic score has a null field and shows as 0.
                    if (list[i].scoreClassic == null)
                    {
                        item.transform.Find("ScoreText").GetComponent<Text>().text = "0";
                    }
                    else
                    {
                        item.transform.Find("ScoreText").GetComponent<Text>().text = list[i].scoreClassic + "";
                    }
                }
            }
        });
    }

    public void GetRankTimer(bool isOn)
    {
        // Same flow as GetRankClassic, keyed on toggleTimer and scoreTimer.
        if (!toggleTimer.isOn)
        {
            return;
        }
        ClearChildren();
        BmobQuery bq = new BmobQuery();
        //限制获取排名数量
        bq.Limit(50);
        bq.OrderByDescending("scoreTimer");//这里的条件是根据分数倒序排序

        this.bmobUnity.Find<GameScore>(TABLENAME, bq, (resp, exception) => {
            if (!toggleTimer.isOn)
            {
                return;
            }
            if (exception != null)
            {
                infoText.text = "无法连接至服务器";
                print("查询失败, 失败原因为： " + exception.Message);
            }
            else
            {
                list = resp.results;
                for (int i = 0; i < list.Count; i++)
                {


                    GameObject item = Instantiate(Item.gameObject);


                    item.transform.SetParent(GridHolder.transform, false);

                    item.transform.Find("RankText").GetComponent<Text>().text = (i + 1).ToString();
                    item.transform.Find("NameText").GetComponent<Text>().text = list[i].playerName;
                    if (list[i].scoreTimer == null)
                    {
                        item.transform.Find("ScoreText").GetComponent<Text>().text = "0";
                    }
                    else
                    {
                        item.transform.Find("ScoreText").GetComponent<Text>().text = list[i].scoreTimer + "";
                    }
                }
            }
        });
    }

    public void GetRankEndless(bool isOn)
    {
        // Same flow as GetRankClassic, keyed on toggleEndless and scoreEndless.
        if (!toggleEndless.isOn)
        {
            return;
        }
        ClearChildren();
        BmobQuery bq = new BmobQuery();
        //限制获取排名数量
        bq.Limit(50);
        bq.OrderByDescending("scoreEndless");//这里的条件是根据分数倒序排序

        this.bmobUnity.Find<GameScore>(TABLENAME, bq, (resp, exception) => {
            if (!toggleEndless.isOn)
            {
                return;
            }
            if (exception != null)
            {
                infoText.text = "无法连接至服务器";
                print("查询失败, 失败原因为： " + exception.Message);
            }
            else
            {
                list = resp.results;
                for (int i = 0; i < list.Count; i++)
                {


                    GameObject item = Instantiate(Item.gameObject);


                    item.transform.SetParent(GridHolder.transform, false);

                    item.transform.Find("RankText").GetComponent<Text>().text = (i + 1).ToString();
                    item.transform.Find("NameText").GetComponent<Text>().text = list[i].playerName;
                    if (list[i].scoreEndless == null)
                    {
                        item.transform.Find("ScoreText").GetComponent<Text>().text = "0";
                    }
                    else
                    {
                        item.transform.Find("ScoreText").GetComponent<Text>().text = list[i].scoreEndless + "";
                    }
                }
            }
        });

    }

    //清除子物体
    void ClearChildren()
    {
        // Children are gathered first, and the loop below keeps index 0, so the header must stay
        // the first child of GridHolder.
        List<Transform> childrens = new List<Transform>();
        foreach (Transform child in GridHolder.transform)
        {
            childrens.Add(child);
        }
        //跳过头部title
        for (int i = 1; i < childrens.Count; i++)
        {
            Destroy(childrens[i].gameObject);
        }
    }

    //添加随机数据，debug用
    IEnumerator RandomAdd()
    {
        // 30 rows spaced one second apart; the wait does not depend on whether the previous Create
        // has finished.
        for (int i = 0; i < 30; i++)
        {
            GameScore gameScore = new GameScore();
            // "Bot" is added to the character pool, not used as a prefix: each name is 4
            // characters drawn from B, o, t plus digits, letters and symbols.
            gameScore.playerName = GetRandomString(4, true, true, true, true, "Bot");
            // The integer Range excludes its max, so these scores fall in 0–99, 0–59 and 0–99.
            gameScore.scoreEndless = UnityEngine.Random.Range(0, 100);
            gameScore.scoreTimer = UnityEngine.Random.Range(0, 60);
            gameScore.scoreClassic = UnityEngine.Random.Range(0, 100);

            bmobUnity.Create(TABLENAME, gameScore, (resp, exception) => {

                if (exception != null)
                {
                    print(exception.Message);
                }
                else
                {
                    print("添加数据成功");
                }
            });
            yield return new WaitForSeconds(1);
        }
    }

    //随机生成字符串
    public static string GetRandomString(int length, bool useNum, bool useLow, bool useUpp, bool useSpe, string custom)
    {

        byte[] b = new byte[4];
        new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(b);

        // System.Random is seeded from four cryptographic bytes, so back-to-back calls do not
        // share a clock-based seed.
        System.Random r = new System.Random(BitConverter.ToInt32(b, 0));

        // s starts as null, so a length of 0 returns null rather than an empty string.
        string s = null, str = custom;

        // The pool is custom followed by each enabled set; with all sets on and custom "Bot" that
        // makes 3 + 10 + 26 + 26 + 32 = 97 characters.
        if (useNum == true) { str += "0123456789"; }

        if (useLow == true) { str += "abcdefghijklmnopqrstuvwxyz"; }

        if (useUpp == true) { str += "ABCDEFGHIJKLMNOPQRSTUVWXYZ"; }

        if (useSpe == true) { str += "!\"#$%&'()*+,-./:;<=>?@[\\]^_`{|}~"; }

        for (int i = 0; i < length; i++)

        {

            // Each character is picked uniformly by index; with an empty pool, Next(0, 0) gives 0
            // and Substring throws.
            s += str.Substring(r.Next(0, str.Length), 1);

        }

        return s;
    }
}
