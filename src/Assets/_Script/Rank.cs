/*
 * Shows a rank as five star sprites: the first `rank` stars are red and the rest black. A value
 * above 5 is logged and leaves the stars unchanged.
 */
using UnityEngine;

public class Rank : MonoBehaviour {

    public const int RankMax = 5;
    public SpriteRenderer[] starts = new SpriteRenderer[RankMax];

    public void Set(int rank)
    {
        if (rank > RankMax)
        {
            Utils.Error("Rank over 5: " + rank);
            return;
        }
        for (int i = 0; i < RankMax; i++)
        {
            SpriteCommon.RankStars rs = (i < rank)
                ? SpriteCommon.RankStars.RED
                : SpriteCommon.RankStars.BLACK;
            starts[i].sprite = SpriteCommon.GetRankStars(rs);
        }
    }
}
