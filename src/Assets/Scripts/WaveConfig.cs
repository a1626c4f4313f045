/*
 * Holds one wave's settings: a frequency range, acceleration, a pop minimum, start and end delays,
 * a warning flag and a list of pop-group names. The constructor sets every field, and outside code
 * can only read them because each setter is private. StageConfig takes these objects from
 * GlobalConfig and logs the PopGroups count.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Brivavan;

[Serializable]
public class WaveConfig
{
    /// <summary>
    /// These initializers are replaced whenever the constructor runs, since it assigns every field.
    /// </summary>
    [ReadOnly, SerializeField]
    private bool waveWarning = false;
    [ReadOnly, SerializeField]
    private float frequencyMin   = 1f;
    [ReadOnly, SerializeField]
    private float frequencyMax   = 3f;
    [ReadOnly, SerializeField]
    private float accelerateVal  = 0.4f;
    [ReadOnly, SerializeField]
    private float popMin         = 0.3f;
    [ReadOnly, SerializeField]
    private float waveDelay      = 1f;
    [ReadOnly, SerializeField]
    private float waveEndDelay   = 1f;

    [SerializeField]
    private List<string> popGroups = new List<string>();

    public WaveConfig(float fmin, 
        float fmax, 
        float acc, 
        float pmin, 
        float wdelay,
        float wenddelay,
        bool warning,
        List<string> pgroup)
    {
        frequencyMin  = fmin;
        frequencyMax  = fmax;
        accelerateVal = acc;
        popMin        = pmin;
        waveDelay     = wdelay;
        waveEndDelay  = wenddelay;
        waveWarning   = warning;
        // The caller's list is kept by reference, not copied, so changes made to it later, or
        // through PopGroups, show up in this wave.
        popGroups     = pgroup;
    }

    public float FrequencyMin
    {
        get 
        {
            return frequencyMin;
        }
        private set
        {
            frequencyMin = value;
        }
    }

    public float FrequencyMax
    {
        get
        {
            return frequencyMax;
        }
        private set
        {
            frequencyMax = value;
        }
    }

    public float AccelerateVal
    {
        get
        {
            return accelerateVal;
        }
        private set
        {
            accelerateVal = value;
        }
    }

    public float PopMin
    {
        get
        {
            return popMin;
        }
        private set
        {
            popMin = value;
        }
    }

    public float WaveDelay
    {
        get
        {
            return waveDelay;
        }
        private set
        {
            waveDelay = value;
        }
    }

    public float WaveEndDelay
    {
        get
        {
            return waveEndDelay;
        }
        private set
        {
            waveEndDelay = value;
        }
    }

    public bool WaveWarning
    {
        get
        {
            return waveWarning;
        }
        private set
        {
            waveWarning = value;
        }
    }

    /// <summary>
    /// Returns the stored list itself, so adding or removing names through it changes the wave for
    /// every holder of this object.
    /// </summary>
    public List<string> PopGroups
    {
        get
        {
            return popGroups;
        }
        private set
        {
            popGroups = value;
        }
    }
}
