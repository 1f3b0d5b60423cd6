/*
 * Searches a rectangle row by row, in steps of 0.01, for a cell that is not yet covered and that
 * IsValidCorner accepts.
 */
using UnityEngine;

// Territory の有効範囲の探索
public partial class Territory
{
    // rect の中で、pos から左上→右下の順に、まだ有効範囲に含まれていない置ける位置を探す
    private bool ValidStartPos( ref Vector2 pos, TerritoryRect rect )
    {
        Utils.Corner c = new Utils.Corner();
        Vector2 p = pos;
        while (p.y > rect.corner.bottom)
        {
            while (p.x < rect.corner.right)
            {
                c.Set(p.x, p.x + 0.01f, p.y, p.y - 0.01f);
                // The overlap probe is the cell's centre, half a step right and down; pos changes
                // only when a cell is found.
                if (OverlapPoint(new Vector2(p.x + 0.005f, p.y - 0.005f)) == false && IsValidCorner( c, " --- start " ))
                {
                    pos = p;
                    return true;
                }
                p.x = Utils.Ceil3rd(p.x + 0.01f);
            }
            p.x = rect.corner.left;
            p.y = Utils.Ceil3rd(p.y - 0.01f);
        }
        return false;
    }
}
