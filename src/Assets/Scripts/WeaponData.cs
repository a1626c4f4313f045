/*
 * Tracks one weapon's ammunition and fire timing during play, on top of its shared WeaponConfig.
 * Reload moves bullets from remainBullet to loadedBullet, AddBullet adds them and ConsumeBullet
 * spends them. A CarryMax below zero means unlimited ammunition, and a LoadedMax of zero or below
 * means no magazine.
 */
using System;
using UnityEngine;

public class WeaponData
{
    public WeaponConfig cfg;
    

    public WeaponData(WeaponConfig c)
    {
        cfg = c;
        Lock = false;
    }

    public bool Lock
    {
        get; set;
    }
    public int loadedBullet;
    public int remainBullet;
    
    public float nextShotTs;
    

    public bool IsEmptyBullet()
    {
        // Never true for unlimited weapons or when CarryMax is 0.
        return (loadedBullet == 0) && (remainBullet == 0) && (cfg.CarryMax>0);
    }

    public void Reload()
    {
        Lock = false;
        if (cfg.CarryMax < 0) // no limit
        {
            loadedBullet = cfg.LoadedMax;
        }
        else if (cfg.LoadedMax <= 0) // direct loaded
        {
            loadedBullet = loadedBullet + remainBullet;
            remainBullet = 0;
        }
        else
        {
            // Moves only what fits: LoadedMax 6, loaded 2 and remain 3 give loaded 5 and remain 0.
            int reload = (remainBullet < (cfg.LoadedMax - loadedBullet)) ? remainBullet : (cfg.LoadedMax - loadedBullet);
            loadedBullet = loadedBullet + reload;
            remainBullet = remainBullet - reload;
        }
    }

    public void AddBullet(int bullet, bool ignoreCarryMax=false)
    {
        if (cfg.CarryMax < 0)
        {
            return;
        }

        if (cfg.LoadedMax <= 0)
        {
            int old = loadedBullet;
            loadedBullet = loadedBullet + bullet;
            if (loadedBullet > cfg.CarryMax && !ignoreCarryMax)
            {
                // Caps at CarryMax but never lowers the count: with CarryMax 30, 25 plus 10
                // becomes 30, while 40 held from an earlier ignoreCarryMax add stays 40.
                loadedBullet = Mathf.Max(cfg.CarryMax, old);
            }
        }
        else
        {
            int old = remainBullet;
            remainBullet = remainBullet + bullet;
            if (remainBullet > cfg.CarryMax && !ignoreCarryMax)
            {
                remainBullet = Mathf.Max(cfg.CarryMax, old);
            }
        }
    }

    public bool ConsumeBullet()
    {
        if (Lock)
        {
            return false;
        }

        if (loadedBullet > 0)
        {
            if (cfg.Type == "shot")
            {
                // A "shot" weapon spends a bullet only once nextShotTs has passed, and each shot
                // pushes the next allowed shot PeriodTime later. Other types have no cooldown.
                if (Time.time >= nextShotTs)
                {
                    nextShotTs = Time.time + cfg.PeriodTime;
                    loadedBullet--;
                    return true;
                }
            }
            else
            {
                loadedBullet--;
                return true;
            }
        }
        return false;
    }

}
