/*
 * Plays named clips loaded from Resources/Sound through AudioSources added to one persistent
 * object. There is one fixed source for each AudioChannel value declared before Any, plus a pool
 * of dynamic sources used when Any is requested. The pool is tracked by three index lists (idle,
 * playing and paused), and Play, Pause, Resume, Stop, RequireChannel and ReleaseChannel move
 * indexes between them. Initial must run before any other call and after GlobalConfig has filled
 * AudioBalance, because it creates the sources, loads clips and per-clip volumes, and applies the
 * saved sound and music switches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioMgr : MonoSingleton<AudioMgr>
{
    AudioSource[] m_dynSrc;
    /// <summary>
    /// One pending release coroutine per dynamic source index, so replaying on that index can
    /// cancel the earlier timer before starting its own.
    /// </summary>
    Coroutine[] m_releaseCo;

    Dictionary<string, AudioClip> m_clip = new Dictionary<string, AudioClip>();
    Dictionary<string, float> m_volume = new Dictionary<string, float>();

    Dictionary<AudioChannel, AudioSource> m_fixedSrc = new Dictionary<AudioChannel, AudioSource>();

    [SerializeField, ReadOnly]
    List<int> m_idleSrcIndex = new List<int>();

    [SerializeField, ReadOnly]
    List<int> m_playSrcIndex = new List<int>();

    [SerializeField, ReadOnly]
    List<int> m_pauseSrcIndex = new List<int>();

    /// <summary>
    /// Playback times saved by Pause, stored in the same order as m_pauseSrcIndex so that Resume
    /// can pair them by position.
    /// </summary>
    [SerializeField, ReadOnly]
    List<float> m_pauseSrcTime = new List<float>();

    /// <summary>
    /// Shared by every running FadeOutUpdate; StopFadeOut clears it, which halts all fades at
    /// whatever volume they had reached.
    /// </summary>
    [SerializeField, ReadOnly]
    bool allowFadeout = true;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public override bool Initial()
    {
        foreach (AudioChannel ac in System.Enum.GetValues(typeof(AudioChannel)))
        {
            // The loop stops at Any, so only enum values declared before Any get a fixed source.
            if (ac == AudioChannel.Any)
                break;
            m_fixedSrc.Add(ac, gameObject.AddComponent<AudioSource>());
        }

        int dynSize = ScriptableSingleton<GlobalSetting>.Instance.DynAudioSourceSize;
        m_dynSrc = new AudioSource[dynSize];
        m_releaseCo = new Coroutine[dynSize];
        for (int i = 0; i < dynSize; i++)
        {
            m_dynSrc[i] = gameObject.AddComponent<AudioSource>();
            m_idleSrcIndex.Add(i);
        }

        var clips = Resources.LoadAll<AudioClip>("Sound");
        foreach (var clip in clips)
        {
            m_clip[clip.name] = clip;
        }

        foreach (var av in MonoSingleton<GlobalConfig>.Instance.AudioBalance)
        {
            m_volume[av.Name] = av.Volume;
        }

        // Applied only after every source exists, since both switches iterate over or index them.
        SoundSwitch(GamePrefs.SoundSwitch);
        MusicSwitch(GamePrefs.MusicSwitch);

        return true;
    }

    public void SoundSwitch(bool soundSwitch)
    {
        foreach (var src in m_dynSrc)
        {
            src.mute = !soundSwitch;
        }

        foreach (var kv in m_fixedSrc)
        {
            // BGM and BGM2 are left to MusicSwitch, so the sound switch mutes the pool and the
            // other fixed channels.
            if (kv.Key != AudioChannel.BGM && kv.Key != AudioChannel.BGM2)
            {
                kv.Value.mute = !soundSwitch;
            }
        }
        GamePrefs.SoundSwitch = soundSwitch;
    }

    public void MusicSwitch(bool musicSwitch)
    {
        m_fixedSrc[AudioChannel.BGM].mute = !musicSwitch;
        m_fixedSrc[AudioChannel.BGM2].mute = !musicSwitch;
        GamePrefs.MusicSwitch = musicSwitch;
    }

    public void Play(string name)
    {
        Play(name, AudioChannel.Any, true);
    }

    public void Play(string name, AudioChannel ac, bool once = false)
    {
        if (m_clip.ContainsKey(name))
        {
            int dynIndex;
            AudioSource src = RequireChannel(ac, out dynIndex);
            src.clip = m_clip[name];
            // Fixed channels loop unless once is true; the one-argument overload passes true, so
            // pooled effects play a single time.
            src.loop = !once;
            float v = 1f;
            if (!m_volume.TryGetValue(name, out v))
                v = 1f;
            src.volume = v;
            src.time = 0;
            src.Play();
            // Only pooled sources get a release timer, which returns the index to idle after the
            // clip length. A replay on the same index stops the older timer first, so that timer
            // cannot free the source in the middle of the new clip.
            if (dynIndex >= 0)
            {
                if (m_releaseCo[dynIndex] != null)
                {
                    StopCoroutine(m_releaseCo[dynIndex]);
                }
                m_releaseCo[dynIndex] = StartCoroutine(ReleaseChannel(dynIndex, src.clip.length));
            }
        }
        else
        {
            Log.W("No Audio name: " + name);
        }
    }

    /// <summary>
    /// 恢复音乐AudioChannel.Any类型会恢复之前暂停的
    /// </summary>
    /// <param name="ac">恢复的频道类型</param>
    public void Resume(AudioChannel ac = AudioChannel.Any)
    {
        if (ac == AudioChannel.Any)
        {
            for (int i = 0; i < m_pauseSrcIndex.Count; i++)
            {
                int index = m_pauseSrcIndex[i];
                // Play is called first and then the saved position from the matching slot of
                // m_pauseSrcTime is applied.
                m_dynSrc[index].Play();
                m_dynSrc[index].time = m_pauseSrcTime[i];
            }
            m_playSrcIndex.AddRange(m_pauseSrcIndex);
            m_pauseSrcIndex.Clear();
            m_pauseSrcTime.Clear();
        }
        else
        {
            m_fixedSrc[ac].Play();
        }
    }

    public void Pause(AudioChannel ac = AudioChannel.Any)
    {
        if (ac == AudioChannel.Any)
        {
            // Only pooled sources in the play list are paused; fixed channels keep playing.
            for (int i = 0; i < m_playSrcIndex.Count; i++)
            {
                int index = m_playSrcIndex[i];
                m_dynSrc[index].Pause();
                // Times are appended in play-list order, matching the indexes appended below, so
                // each time lines up with its index.
                m_pauseSrcTime.Add(m_dynSrc[index].time);
            }
            m_pauseSrcIndex.AddRange(m_playSrcIndex);
            m_playSrcIndex.Clear();
        }
        else
        {
            m_fixedSrc[ac].Pause();
        }
    }

    public void Stop(AudioChannel ac = AudioChannel.Any)
    {
        if (ac == AudioChannel.Any)
        {
            // Stopping Any stops every pooled source and returns all playing and paused indexes to
            // idle; fixed channels are untouched here and are covered by StopAll.
            foreach (var src in m_dynSrc)
            {
                src.Stop();
            }
            m_idleSrcIndex.AddRange(m_playSrcIndex);
            m_idleSrcIndex.AddRange(m_pauseSrcIndex);
            m_playSrcIndex.Clear();
            m_pauseSrcIndex.Clear();
            m_pauseSrcTime.Clear();
        }
        else
        {
            m_fixedSrc[ac].Stop();
        }
    }

    public void StopAll()
    {
        Stop(AudioChannel.Any);
        foreach (var kv in m_fixedSrc)
        {
            if (kv.Key != AudioChannel.Any)
            {
                m_fixedSrc[kv.Key].Stop();
            }
        }
    }

    public bool IsPlaying(AudioChannel ac)
    {
        if (ac == AudioChannel.Any)
        {
            Log.W("IsPlaying param is error!");
            return false;
        }
        return m_fixedSrc[ac].isPlaying;
    }

    public void FadeOut(AudioChannel ac, float sec)
    {
        if (ac == AudioChannel.Any)
        {
            Log.W("FadeOut param is error!");
            return;
        }
        allowFadeout = true;
        StartCoroutine(FadeOutUpdate(ac, sec));
    }

    public void StopFadeOut()
    {
        allowFadeout = false;
    }

    IEnumerator FadeOutUpdate(AudioChannel ac, float sec)
    {
        AudioSource src = m_fixedSrc[ac];
        // Volume falls linearly to reach zero in about sec seconds. For example, a volume of 0.8
        // faded over 2 seconds drops by 0.4 per second; when it reaches zero the channel is
        // stopped.
        float speed = src.volume / sec;
        while (allowFadeout)
        {
            src.volume -= speed * Time.deltaTime;
            if (src.volume <= 0)
            {
                Stop(ac);
                break;
            }

            yield return null;
        }
    }

    AudioSource RequireChannel(AudioChannel ac, out int index)
    {
        if (ac == AudioChannel.Any)  //Dynamic Source
        {
            // Picks a pooled source in priority order: idle first, then the oldest playing one,
            // then the oldest paused one, whose saved time is dropped as well. The chosen index
            // always ends up at the end of the play list.
            if (m_idleSrcIndex.Count > 0)
            {
                index = m_idleSrcIndex[0];
                m_idleSrcIndex.RemoveAt(0);
            }
            else if (m_playSrcIndex.Count > 0)
            {
                index = m_playSrcIndex[0];
                m_playSrcIndex.RemoveAt(0);
            }
            else
            {
                index = m_pauseSrcIndex[0];
                m_pauseSrcIndex.RemoveAt(0);
                m_pauseSrcTime.RemoveAt(0);
            }
            m_playSrcIndex.Add(index);
            return m_dynSrc[index];
        }
        else//Fixed Source
        {
            // An index of -1 tells Play not to start a release timer for a fixed source.
            index = -1;
            return m_fixedSrc[ac];
        }
    }

    IEnumerator ReleaseChannel(int dynIndex, float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        // The index is freed only if it is still in the play list; if it was paused or stopped in
        // the meantime, Remove fails and nothing changes.
        if (m_playSrcIndex.Remove(dynIndex))
        {
            m_idleSrcIndex.Add(dynIndex);
        }
    }
}
