/*
 * Arranges this object's children into a grid of dimension.x columns by dimension.y rows per page,
 * placing pages side by side, each one viewport (scrollSnap) wide. It then widens this content to
 * fit and tells the ScrollSnap how many page steps there are. It runs once, after at least one
 * child exists, and every child must carry a RectTransform.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ScrollSnapLayout : MonoBehaviour
{
    public Vector2 dimension;
    public Vector2 spacing;
    public Vector2 padding;
    public RectTransform scrollSnap;
    IEnumerator Start()
    {
        while (transform.childCount == 0)
        {
            yield return null;
        }
        RectTransform rt = GetComponent<RectTransform>();
        rt = GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0, 1);
        rt.anchorMax = new Vector2(0, 1);
        rt.pivot = new Vector2(0, 1);
        rt.anchoredPosition = new Vector2(0, 0);
        Vector2 size;
        // Cell size is the viewport minus padding on both sides and the gaps, shared among the
        // cells: width 800, padding 20, spacing 10 and 3 columns give (800 - 40 - 20) / 3 ≈ 246.7.
        size.x = (scrollSnap.rect.width - 2 * padding.x - (dimension.x - 1) * spacing.x) / dimension.x;
        size.y = (scrollSnap.rect.height - 2 * padding.y - (dimension.y - 1) * spacing.y) / dimension.y;
        int count = 0;
        int childPerPage = (int)dimension.x * (int)dimension.y;
        foreach (RectTransform child in transform)
        {
            child.anchorMin = new Vector2(0, 1);
            child.anchorMax = new Vector2(0, 1);
            child.pivot = new Vector2(0, 1);
            var x = count % (int)dimension.x;
            // Children fill row by row within a page: with 3x2 cells, child 7 lands on page 1,
            // column 1, row 0.
            var page = count / childPerPage;

            var cell_y = count % childPerPage / (int)dimension.x;
            count++;
            child.anchoredPosition = new Vector2(padding.x + x * (size.x + spacing.x) + (float)page * scrollSnap.rect.width, -padding.y - cell_y * (size.y + spacing.y));
            SetSize(child, size);
        }
        size = scrollSnap.rect.size;
        // The page count is the ceiling of children over cells per page: 7 children at 6 per page
        // give 2 pages, and ScrollSnap gets 1.
        size.x *= (transform.childCount - 1) / childPerPage + 1;
        SetSize(rt, size);
        scrollSnap.GetComponent<ScrollSnap>().count = (transform.childCount - 1) / childPerPage;
    }
    void SetSize(RectTransform rt, Vector2 size)
    {
        Vector2 deltaSize = size - rt.rect.size;
        // Resizes around the pivot by splitting the size change between the two offsets, so with
        // pivot (0, 1) width grows rightward and height grows downward.
        rt.offsetMin = rt.offsetMin - new Vector2(deltaSize.x * rt.pivot.x, deltaSize.y * rt.pivot.y);
        rt.offsetMax = rt.offsetMax + new Vector2(deltaSize.x * (1f - rt.pivot.x), deltaSize.y * (1f - rt.pivot.y));
    }
}
