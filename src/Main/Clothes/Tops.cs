/// <summary>
/// Tops clothing piece: SetSprite takes sprite and tint from the wearer's direction, pose and
/// frame. Create returns -1 (no top) with 2-in-5 odds (Range(0,5) below 2), otherwise one of the
/// three customer ids with equal chance.
/// </summary>
public class ClothesTops : Clothes
{
    public const int MAX = 24;
    public const int PajamasMax = 3;

    private static readonly int[] CustomerTopsId
        = new int[]
        {
            0, 2, 9,
        };

    public override void SetSprite(int frame)
    {
        renderers[0].sprite = SpriteClothes.Tops(id, character.dir, character.GetPose(), type, frame);
        renderers[0].color = SpriteClothes.TopsColor(character.GetPose(), id);
    }

    public static int Create()
    {
        if (UnityEngine.Random.Range(0, 5) < 2)
        {
            return -1;
        }

        return CustomerTopsId[UnityEngine.Random.Range(0, CustomerTopsId.Length)];
    }

}
