/*
 * Hands out random spawn positions inside a band 2 * xDeviation wide and 2 * yDeviation tall
 * around the object. Start splits the band into divisionCount columns separated by interspace,
 * stores each column's center and half-width, then deactivates the object. GetPosition samples the
 * whole band around the current position, while GetMultiPosition spreads several points over the
 * columns and depends on Start having run.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class SpawnPoint : MonoBehaviour
{
    public float prob = 0.0f;
    public float xDeviation = 1.0f;
    public float yDeviation = 0.1f;
    public int divisionCount = 1;
    public float interspace = 0.1f;
    [SerializeField, ReadOnly]
    private List<SpawnDivision> divisions = new List<SpawnDivision>();

    void Start ()
    {
        divisions.Clear();

        // Half-width of one column. With xDeviation 1, two columns and interspace 0.1, this gives
        // (2 - 0.1) / 2 / 2 = 0.475, so the centers land at x - 0.525 and x + 0.525.
        float divisionWidth = (2.0f * xDeviation - (divisionCount - 1) * interspace) / divisionCount / 2.0f;
        float colX = transform.position.x - xDeviation;
        for (int i = 0; i < divisionCount; ++i)
        {
            SpawnDivision division = new SpawnDivision();
            division.xDeviation = divisionWidth;
            division.center = transform.position;
            division.center.x = colX + divisionWidth;
            colX += 2 * divisionWidth + interspace;

            divisions.Add(division);
        }

        gameObject.SetActive(false);
    }

    public Vector3 GetPosition()
    {
        return new Vector3(transform.position.x + UnityEngine.Random.Range(-xDeviation, xDeviation),
            transform.position.y + UnityEngine.Random.Range(-yDeviation, yDeviation));
    }

    /// <summary>
    /// Each column is used once before any column repeats; for example, 5 positions over 2 columns
    /// come in rounds of 2, 2 and 1. Columns keep the x and y captured in Start, and every result
    /// has z 0.
    /// </summary>
    public void GetMultiPosition(int posCount, List<Vector3> res)
    {
        res.Clear();
        List<int> divisionIndices = new List<int>();
        for (int i = 0; i < divisionCount; ++i)
        {
            divisionIndices.Add(i);
        }

        List<int> remaining = new List<int>();
        for (int i = 0; i < posCount; ++i)
        {
            if(remaining.Count <= 0)
            {
                remaining.AddRange(divisionIndices);
            }

            int pick = UnityEngine.Random.Range(0, remaining.Count);
            SpawnDivision division = divisions[remaining[pick]];
            remaining.RemoveAt(pick);

            res.Add(new Vector3(division.center.x + 
                UnityEngine.Random.Range(-division.xDeviation, division.xDeviation), 
                division.center.y + 
                UnityEngine.Random.Range(-yDeviation, yDeviation)));
        }
    }

    [Serializable]
    private class SpawnDivision
    {
        public Vector3 center = Vector3.zero;
        public float xDeviation = 0.1f;
    }
}
