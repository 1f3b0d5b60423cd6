/*
 * Drives a bottoms clothing layer: SetSprite sets the sprite and tint of its first renderer from
 * SpriteClothes. Create returns -1 on one roll in five, and otherwise Random.Range(0, MAX), which
 * is 0 while MAX is 0.
 */
using UnityEngine;

public class ClothesBottoms : Clothes {

	public const int MAX = 0;
	
	public override void SetSprite(int frame)
	{
		renderers [0].sprite = SpriteClothes.Bottoms (id, character.dir, character.GetPose(), type, frame);


		renderers [0].color = SpriteClothes.BottomsColor (id);
	}
	
	public static int Create()
	{
		if (Random.Range(0,5)==1) {
			return -1;
		}
		return Random.Range (0, MAX);
	}
}
