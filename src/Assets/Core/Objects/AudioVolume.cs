/*
 * Serializable pair of a clip name and its volume, filled from the sound-balance config rows.
 */
using System;

[Serializable]
public class AudioVolume
{
    public string Name;
    public float Volume = 1.0f;

    public AudioVolume(string name, float vol)
    {
        Name = name;
        Volume = vol;
    }
}
