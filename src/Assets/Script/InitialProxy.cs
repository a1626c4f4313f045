/*
 * Keeps one object across scene loads: Awake caps the frame rate and seeds Unity's random
 * generator from the clock, and Initial runs the startup chain once, guarded by Init.
 */
using UnityEngine;
using System;

public class InitialProxy : MonoSingleton<InitialProxy>
{
    public bool Init { get; private set; }

    void Awake()
    {
        Application.targetFrameRate = 60;
        UnityEngine.Random.seed = (int)DateTime.Now.Ticks;

        DontDestroyOnLoad(gameObject);
    }

    public override bool Initial()
    {
        if (!Init)
        {
            if (!GlobalConfig.Instance.Initial())
            {
                Log.W("GlobalConfig Initial Fail!");
            }

            // manager
            AudioMgr.Instance.Initial();                              
            // A prefab instantiated earlier is named "AdMgr(Clone)", so both names are checked
            // before another copy is loaded.
            if (GameObject.Find("AdMgr") == null && GameObject.Find("AdMgr(Clone)") == null)
            {
                Instantiate(Resources.Load("Prefabs/AdMgr"));
            }

            GameData.Instance.Load();                                                    
            AdMgr.Instance.Initial();            

            Init = true;
        }// if (!Init)

        return true;
    }
}
