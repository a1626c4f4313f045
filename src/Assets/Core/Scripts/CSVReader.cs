/*
 * Turns a text resource into comma-split rows, then into per-row dictionaries keyed by a header;
 * LoadResource normalises line endings, drops trailing blank lines and trims every cell, and
 * TableToDict pairs cells with header names by position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivavan
{
    public static class CSVReader
    {
        // rows of trimmed comma-separated cells, header row included; false when the resource is missing or empty
        public static bool LoadResource(string path, out List<string[]> rows)
        {
            rows = new List<string[]>();
            var asset = Resources.Load(path) as TextAsset;
            if (asset == null)
                return false;

            // "\r\n" is replaced before lone "\r", so Windows and old Mac endings both become one
            // "\n" without adding empty lines.
            var lines = asset.text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            int count = lines.Length;
            // Only trailing blank lines go; a blank line in the middle stays as a row holding one
            // empty cell.
            while (count > 0 && lines[count - 1].Trim().Length == 0)
                count--;
            for (int i = 0; i < count; i++)
            {
                // No quoting is handled, so every comma separates cells.
                var cells = lines[i].Split(',');
                for (int c = 0; c < cells.Length; c++)
                    cells[c] = cells[c].Trim();
                rows.Add(cells);
            }
            return rows.Count > 0;
        }

        // one dictionary per row keyed by header, "" for missing cells
        public static List<Dictionary<string, string>> TableToDict(string[] header, List<string[]> rows, bool skipEmptyRows = true)
        {
            var res = new List<Dictionary<string, string>>();
            foreach (var row in rows)
            {
                // This drops the middle blank lines that LoadResource keeps, since their only cell
                // is empty.
                if (skipEmptyRows && Array.TrueForAll(row, c => c.Length == 0))
                    continue;
                var dic = new Dictionary<string, string>();
                for (int i = 0; i < header.Length; i++)
                {
                    // Cells past the header are ignored; for example, header a,b with row "1"
                    // gives a="1", b="".
                    dic[header[i]] = i < row.Length ? row[i] : string.Empty;
                }
                res.Add(dic);
            }
            return res;
        }
    }
}
