/*
 * Runs the enemy waves. onGameStart reads the stage's wave list and StartWave turns each wave's
 * pop groups into timed PopGroupData entries. A coroutine ticking every 0.1 seconds spawns one
 * section of a group each time that group's timer is due, with at most spawnMaxOneFrame spawns per
 * tick and the rest queued. Deaths reported through onMonsterDead count against the wave total.
 * When every monster is dead and no supporter is alive, either the clear UI plays and the next
 * wave waits for OnWaveClearEnd, or the next wave starts after the wave's end delay. Start must
 * have fetched the singletons before onGameStart runs.
 */
using Brivavan;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MonsterMgr : MonoBehaviour
{
    [SerializeField]
    private string rushWarningSound;

    [SerializeField]
    private SpawnPoint specialSpawnPoint;

    [SerializeField]
    private UnityEngine.Object supporterPrefab;

    [Header("Params")]
    [SerializeField]
    private int spawnMaxOneFrame = 2;

    [SerializeField]
    private List<SpawnPoint> spawnPointList = new List<SpawnPoint>();

    [SerializeField]
    private int supporterSpawnPoint = 1;

    [SerializeField]
    [HeaderAttribute("UI")]
    private GameObject rushWarningPage;

    [SerializeField]
    private Animator waveClearUI;

    [SerializeField]
    private UnityEngine.UI.Text debugWaveText;

    [Header("Read Only Values")]
    [ReadOnly]
    [SerializeField]
    private bool spawnActive;

    [ReadOnly]
    [SerializeField]
    private int nowWave;

    [ReadOnly]
    [SerializeField]
    private bool isPlayerWave;

    [SerializeField]
    [ReadOnly]
    private int waveMonsterTotalCount;

    [ReadOnly]
    [SerializeField]
    private int waveMonsterDeadCount;

    [ReadOnly]
    [SerializeField]
    private List<WaveConfig> waveCfgList;

    [SerializeField]
    [ReadOnly]
    private BonusConfig bonusCfg;

    [SerializeField]
    [ReadOnly]
    private List<PopGroupData> nowSection = new List<PopGroupData>();

    [SerializeField]
    [ReadOnly]
    private SupporterCtrl supporterCtrl;

    /// <summary>
    /// Holds spawns that went over the tick budget, plus every special-spawn-point monster, in
    /// first-in first-out order.
    /// </summary>
    private Queue<Tuple<string, Vector3>> waitToSpawn = new Queue<Tuple<string, Vector3>>();

    private GlobalConfig gcfg;
    private InGameMgr inGameMgr;
    private GameData gdata;

    public int NowWave
    {
        get
        {
            return nowWave;
        }
    }

    private void Start()
    {
        gcfg = MonoSingleton<GlobalConfig>.Instance;

        inGameMgr = MonoSingleton<InGameMgr>.Instance;
        gdata = MonoSingleton<GameData>.Instance;

        StartCoroutine(UpdateBeh());
    }

    private IEnumerator UpdateBeh()
    {
        while (true)
        {
            #region SpawnQueue

            int spawnCount = 0;
            // The queue is drained first, so spawns deferred on earlier ticks go out before new
            // sections and use up the same budget.
            while (waitToSpawn.Count > 0 && spawnCount < spawnMaxOneFrame)
            {
                Tuple<string, Vector3> mon = waitToSpawn.Dequeue();
                spawnCount++;
                SpawnMonster(mon.Item1, mon.Item2);
            }

            #endregion SpawnQueue

            if (spawnActive)
            {
                if (nowWave < waveCfgList.Count && nowSection.Count > 0)
                {
                    for (int gindex = 0; gindex < nowSection.Count; gindex++)
                    {
                        PopGroupData pd = nowSection[gindex];
                        // Each group keeps its own timer, so several groups can fire their next
                        // section on the same tick.
                        if (Time.time >= pd.nextpopts)
                        {
                            HashSet<int> spawned = new HashSet<int>();
                            List<string> specialSpawnMonsters = new List<string>();
                            foreach (string mon in pd.cfg.Sections[pd.sectionIndex])
                            {
                                MonsterConfig mcfg = gcfg.GetMonster(mon);
                                if (mcfg == null)
                                {
                                    // An unknown monster name is dropped from the wave total, so
                                    // the dead count can still reach it and end the wave.
                                    waveMonsterTotalCount -= 1;
                                    continue;
                                }
                                // The shared set spreads the monsters of one section over distinct
                                // spawn points until every point has been used.
                                Vector3 spawnpos = GenSpawnPos(GetDifferentSpawnPoint(spawned));
                                if (mcfg.SpecialSpawnPoint)
                                {
                                    specialSpawnMonsters.Add(mon);
                                }
                                else
                                {
                                    if (spawnCount < spawnMaxOneFrame)
                                    {
                                        SpawnMonster(mon, spawnpos);
                                        spawnCount++;
                                    }
                                    else
                                    {
                                        waitToSpawn.Enqueue(new Tuple<string, Vector3>(mon, spawnpos));
                                    }
                                }
                                pd.spawnCount++;
                            }

                            List<Vector3> multipos = new List<Vector3>();
                            // Special monsters get positions from specialSpawnPoint instead, one
                            // per monster, and always wait in the queue.
                            specialSpawnPoint.GetMultiPosition(specialSpawnMonsters.Count, multipos);
                            for (int i = 0; i < specialSpawnMonsters.Count; i++)
                            {
                                waitToSpawn.Enqueue(new Tuple<string, Vector3>(specialSpawnMonsters[i], multipos[i]));
                            }

                            pd.sectionIndex += 1;
                            if (pd.sectionIndex >= pd.cfg.Sections.Count)
                            {
                                // The post-decrement keeps the loop from skipping the element that
                                // shifts into the removed slot.
                                nowSection.RemoveAt(gindex--);
                                // Dropped unknown monsters may already have lowered the total to
                                // the dead count, so the end condition is checked here as well as
                                // on each death.
                                CheckWaveEndToNext();
                            }
                            else
                            {
                                // Passing spawnCount and totalCount shortens the interval as more
                                // of the group has appeared.
                                pd.nextpopts = GetNextTs(pd.cfg.FrequencyMin, pd.cfg.FrequencyMax,
                                    pd.cfg.AccelerateVal, pd.cfg.PopMin, pd.totalCount, pd.spawnCount);
                            }
                        }
                    }
                }
                else
                {
                    // Reached when every group has finished or the waves have run out; NextWave
                    // turns spawning back on.
                    spawnActive = false;
                }
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Kills the active child monsters, ends the supporter or cancels its pending appearance, then
    /// forces the next wave without any end delay.
    /// </summary>
    public void DebugToNext()
    {
        var monList = new List<MonsterCtrl>();
        GetComponentsInChildren<MonsterCtrl>(false, monList);
        foreach (MonsterCtrl mon in monList)
        {
            mon.Dead();
        }
        rushWarningPage.SetActive(false);

        if (supporterCtrl != null)
        {
            supporterCtrl.SupportOver();
        }
        else
        {
            CancelInvoke("GenSupporter");
        }

        NextWave();
    }

    public void onGameStart()
    {
        spawnActive = true;

        waveCfgList = gdata.stageCfg.WaveCfgList;
        StartWave();
    }

    public void onGameEnd()
    {
        spawnActive = false;
    }

    public void onMonsterDead()
    {
        waveMonsterDeadCount += 1;
        CheckWaveEndToNext();
    }

    private void CheckWaveEndToNext()
    {
        // The wave ends only when deaths reach the total and no supporter is alive; the pending
        // supporter call is cancelled so it can't appear late.
        if (waveMonsterDeadCount >= waveMonsterTotalCount && supporterCtrl == null)
        {
            CancelInvoke("GenSupporter");

            // Player waves and Normal mode show the clear UI, and the next wave then waits for
            // OnWaveClearEnd; any other case advances by itself after WaveEndDelay.
            if (isPlayerWave || gdata.nowPlayMode == PlayMode.Normal)
            {
                Invoke("PlayWaveClearUI", waveCfgList[nowWave].WaveEndDelay);
            }
            else
            {
                Invoke("NextWave", waveCfgList[nowWave].WaveEndDelay);
            }
        }
    }

    private void PlayWaveClearUI()
    {
        waveClearUI.gameObject.SetActive(true);
        waveClearUI.SetTrigger("slide");
    }

    public void OnWaveClearEnd()
    {
        NextWave();
    }

    /// <summary>
    /// A player wave is reported as cleared before the index moves on to the next wave.
    /// </summary>
    private void NextWave()
    {
        if (isPlayerWave)
        {
            inGameMgr.PlayerWaveClear();
        }

        spawnActive = true;
        nowWave += 1;
        StartWave();
    }

    private void StartWave()
    {
        Resources.UnloadUnusedAssets();
        debugWaveText.text = (nowWave + 1).ToString();
        // Per-wave state is reset before the index is checked, so going past the last wave leaves
        // nothing pending before SetWin.
        isPlayerWave = false;
        waveMonsterTotalCount = 0;
        waveMonsterDeadCount = 0;
        nowSection.Clear();
        waveClearUI.gameObject.SetActive(false);

        if (nowWave < waveCfgList.Count)
        {
            WaveConfig nowCfg = waveCfgList[nowWave];
            if (nowCfg.WaveWarning)
            {
                isPlayerWave = true;
                rushWarningPage.SetActive(true);
                inGameMgr.PlaySound(rushWarningSound);
            }

            int i = 0;
            // For example, with WaveDelay 2 the first group fires 2 seconds from now, and each
            // later group adds one GetNextTs interval (with Time.time subtracted back out) to the
            // previous group's time.
            float nextTs = Time.time + nowCfg.WaveDelay;
            foreach (string pg in nowCfg.PopGroups)
            {
                var pcfg = gcfg.GetPopGroup(pg);
                int totalcount = 0;
                for (int jj = 0; jj < pcfg.Sections.Count; jj++)
                {
                    totalcount += pcfg.Sections[jj].Count;
                }
                if (i > 0)
                {
                    nextTs += GetNextTs(nowCfg.FrequencyMin, nowCfg.FrequencyMax,
                        nowCfg.AccelerateVal, nowCfg.PopMin, nowCfg.PopGroups.Count, i) - Time.time;
                }
                nowSection.Add(new PopGroupData(pcfg, totalcount, nextTs));
                waveMonsterTotalCount += totalcount;
                i++;
            }

            // The bonus config is chosen per wave index through the stage config.
            bonusCfg = gcfg.GetBonus(gdata.stageCfg.GetBonusCfg(nowWave));

            if (UnityEngine.Random.Range(0f, 1f) <= bonusCfg.prob)
            {
                // If the roll passes, the supporter appears after a random delay between showUpT1
                // and showUpT2.
                Invoke("GenSupporter", Random.Range(bonusCfg.showUpT1, bonusCfg.showUpT2));
            }
        }
        else
        {
            inGameMgr.SetWin();
        }
    }

    private void GenSupporter()
    {
        if (supporterCtrl == null)
        {
            supporterCtrl = Common.GenFromPrefab<SupporterCtrl>(supporterPrefab, false, gameObject);
            supporterCtrl.transform.position = GenSpawnPos(supporterSpawnPoint);
            supporterCtrl.bonusName = bonusCfg.cfgName;
            // When the supporter finishes, the reference is cleared and the wave end is rechecked,
            // because the end condition waits on it.
            supporterCtrl.onSupporterOver.AddListener(
                () =>
                {
                    supporterCtrl = null;
                    CheckWaveEndToNext();
                }
                );
        }
        else
        {
            Log.W("supporter is alive!");
        }
    }

    #region spawn

    /// <summary>
    /// A valid assign index picks that point directly; otherwise the weighted roll decides, and
    /// with no match the position is Vector3.zero.
    /// </summary>
    public Vector3 GenSpawnPos(int assign = -1)
    {
        if (assign >= 0 && assign < spawnPointList.Count)
        {
            return spawnPointList[assign].GetPosition();
        }

        int index = GenSpawnPoint();
        if (index >= 0)
        {
            return spawnPointList[index].GetPosition();
        }
        Log.W("no match spawn point");
        return Vector3.zero;
    }

    /// <summary>
    /// Cumulative-probability pick: with probs 0.5, 0.3, 0.2 and a roll of 0.65, the running sum
    /// goes 0.5 (miss), then 0.8 (hit), so it returns 1. If the probs sum to less than the roll, it
    /// returns -1.
    /// </summary>
    private int GenSpawnPoint()
    {
        float prob = Random.Range(0f, 1f);
        float nowodds = 0;
        int i = 0;
        foreach (SpawnPoint sp in spawnPointList)
        {
            nowodds += sp.prob;
            if (prob <= nowodds)
            {
                return i;
            }
            i++;
        }
        Log.L("GenSpawnPoint but no suitable prob interval. " + prob);
        return -1;
    }

    /// <summary>
    /// Rolls a point, then walks forward cyclically to the first index not in spawned and records
    /// it there. If every index is already used, the walk wraps back to the rolled index and
    /// returns it without recording it.
    /// </summary>
    private int GetDifferentSpawnPoint(HashSet<int> spawned)
    {
        int nowindex = GenSpawnPoint();
        if (nowindex < 0)
        {
            return nowindex;
        }
        for (int i = 0; i < spawnPointList.Count; i++)
        {
            if (!spawned.Contains(nowindex))
            {
                spawned.Add(nowindex);
                break;
            }
            nowindex = (nowindex + 1) % spawnPointList.Count;
        }
        return nowindex;
    }

    /// <summary>
    /// Takes a pooled monster, parents it under this object, names it, places it and initializes it
    /// in that order. An empty pool returns false and that monster is not spawned.
    /// </summary>
    private bool SpawnMonster(string monstername, Vector3 spawnPos)
    {
        MonsterCtrl mctrl = inGameMgr.GetMonsterFromPool();
        if (mctrl == null)
        {
            Log.W("SpawnMonster GetMonsterFromPool fail!! ");
            return false;
        }
        Common.ChangGOParent(mctrl.gameObject, this.gameObject);
        mctrl.name = mctrl.monsterName = monstername;
        mctrl.transform.position = spawnPos;
        mctrl.Initial();
        return true;
    }

    /// <summary>
    /// The random interval shrinks by acc times the fraction already spawned, with popmin as the
    /// lower limit. For example, ts 3, acc 0.5 and 5 of 10 spawned give 3 − 3·0.25 = 2.25; with
    /// popmin 1 the result is Time.time + 2.25.
    /// </summary>
    private float GetNextTs(float fmin, float fmax, float acc, float popmin, int totalNum, int nowNum)
    {
        float ts = Random.Range(fmin, fmax);
        float total = ts - (ts * ((float)nowNum / totalNum * acc));
        return Time.time + Mathf.Clamp(total, popmin, total);
    }

    #endregion spawn

    /// <summary>
    /// Runtime progress of one pop group: the next section index, its spawn counts and when that
    /// section is due.
    /// </summary>
    [System.Serializable]
    private class PopGroupData
    {
        public PopGroupConfig cfg;
        public int sectionIndex;
        public int totalCount;
        public int spawnCount;
        public float nextpopts;

        public PopGroupData(PopGroupConfig _cfg, int _totalCount, float _nextpopts)
        {
            cfg = _cfg;
            totalCount = _totalCount;
            nextpopts = _nextpopts;
        }
    }
}
