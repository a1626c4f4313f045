/*
 * Holds a group's timing values (frequency range, acceleration, pop minimum) and a list of string
 * sections, all set once through the constructor. Outside code can only read them through the
 * getters, because every setter is private. The fields are serialized and marked ReadOnly, so they
 * show in the Inspector without being edited there.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Brivavan;

[Serializable]
public class PopGroupConfig
{
    [ReadOnly, SerializeField]
    private float frequencyMin   = 1f;
    [ReadOnly, SerializeField]
    private float frequencyMax   = 3f;
    [ReadOnly, SerializeField]
    private float accelerateVal  = 0.4f;
    [ReadOnly, SerializeField]
    private float popMin         = 0.3f;

    [SerializeField]
    private List<List<string>> sections = new List<List<string>>();

    public PopGroupConfig(float fmin, 
        float fmax, 
        float acc, 
        float pmin, 
        List<List<string>> sect)
    {
        frequencyMin  = fmin;
        frequencyMax  = fmax;
        accelerateVal = acc;
        popMin        = pmin;
        // The caller's list is stored by reference, not copied, so later changes to that list, or
        // changes made through Sections, show up in this config.
        sections      = sect;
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

    public List<List<string>> Sections
    {
        get
        {
            return sections;
        }
        private set
        {
            sections = value;
        }
    }
}
