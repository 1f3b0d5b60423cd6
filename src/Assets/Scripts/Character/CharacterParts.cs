/*
 * Describes one character sprite part, which holds either a Clothes component or a plain
 * SpriteRenderer found on a given Transform, and keeps static tables shared by all parts. The
 * Parts enum numbers the 14 body parts from 0 and the 7 clothing parts after them, and the size
 * constants are derived from those numeric values. OrderSet holds 20 rows, the same count as the
 * Pose values before Max, and each row lists all 21 part values in a different sequence; the rows
 * differ mainly in where tail, feet, arms and head fall. AnimationFrame gives one count per Pose.
 * An instance is filled from a Transform by Enable and switched off by Disable, and only clothing
 * parts react to SetFlipX.
 */
using UnityEngine;

/* キャラクターの各部位を保持するクラス */
[System.Serializable]
public class CharacterParts
{
	/// <summary>
	/// Set only by Enable with a non-null Transform and cleared by Disable; SetFlipX does nothing
	/// while it is false.
	/// </summary>
	public bool enabled;

	/// <summary>
	/// Non-null when the part's Transform carries a Clothes component; in that case Enable leaves
	/// sr unassigned.
	/// </summary>
	public Clothes clothes;     // 衣装クラス
	/// <summary>
	/// Filled only for parts without a Clothes component, so GetBodyObject returns null for
	/// clothing parts.
	/// </summary>
	public SpriteRenderer sr;   // スプライトのデータ

	// 部位を指定するためのenum
	public enum Parts
	{
		/// <summary>
		/// With None at -1, Tongue starts at 0, so the counts below can be computed by plain
		/// subtraction of enum values.
		/// </summary>
		None = -1,

		//口周り2種
		Tongue,
		Mouth,

		// 両耳2種
		Ear_L,
		Ear_R,

		//両眉2種
		EyeBrow_L,
		EyeBrow_R,

		//前髪1種
		Bangs,

		//頭部1種
		Head,  // 頭

		//腕部2種
		Arm_L,
		Arm_R,

		//体1種
		Body,

		//足部2種
		Foot_L,
		Foot_R,

		//おしりの尻尾1種
		Tail,

		//衣装頭部1種
		BodyMax,
		/// <summary>
		/// ClothesHead shares value 14 with BodyMax, so clothing parts run from 14 to 20 and Max is
		/// 21; wherever OrderSet lists BodyMax it is this same value, taking the clothes head's
		/// place in the row.
		/// </summary>
		ClothesHead = BodyMax,

		/// <summary>
		/// Value 15, right after the clothes head.
		/// </summary>
		ClothesTops,    // 上着

		//腕部2種
		ClothesArm_L,
		ClothesArm_R,

		ClothesBottoms, // 下衣

		//足部(靴部位)2種
		ClothesFoot_L,
		ClothesFoot_R,

		//体以外計7種
		Max,    // 21
	}

	/// <summary>
	/// Gives 14, the number of body parts from Tongue (0) through Tail (13).
	/// </summary>
	public const int BODY_MAX = (int)Parts.BodyMax;                       // 体部位の用意してある数 "14種"
	/// <summary>
	/// 21 - 14 = 7 clothing parts, ClothesHead through ClothesFoot_R.
	/// </summary>
	public const int CLOTHES_MAX = (int)Parts.Max - (int)Parts.ClothesHead;     // "7種"
	/// <summary>
	/// ClothesArm_R (17) - ClothesHead (14) = 3, which spans values 14, 15 and 16.
	/// </summary>
	public const int CLOTHES_TOPS_MAX = (int)Parts.ClothesArm_R - (int)Parts.ClothesHead;      // "3種"
	/// <summary>
	/// ClothesFoot_L (19) - ClothesArm_L (16) = 3, which spans values 16, 17 and 18.
	/// </summary>
	public const int CLOTHES_BOTTOMS_MAX = (int)Parts.ClothesFoot_L - (int)Parts.ClothesArm_L; // "3種"


	// キャラの状態

	public enum Pose
	{
		/// <summary>
		/// Pose values run from 0 to 19, so Max is 20, equal to the row count of OrderSet and the
		/// length of AnimationFrame.
		/// </summary>
		None = -1,
		Stay_1,
		Walk_1,
		Run_1,
		Sitting_1,
		Stay_2,
		Walk_2,
		Run_2,
		Lunch_1,
		Sleep_1,
		Carry_1,
		Shower_1,
		ShakeOff_1,
		Stay_3,
		Walk_3,
		Run_3,
		TelephoneStay_1,
		SwimmingWalk_1,
		SwimmingStay_1,
		Looking_1,
		Looking_2,
		Max,
	}


	// 部位の並び順
	public static readonly Parts[,] OrderSet = {
		{(Parts.Tail), (Parts.Foot_L), (Parts.Foot_R), (Parts.ClothesFoot_L),
			(Parts.ClothesFoot_R), (Parts.Body), (Parts.ClothesBottoms), (Parts.ClothesTops),
			(Parts.Arm_L), (Parts.Arm_R), (Parts.ClothesArm_L), (Parts.ClothesArm_R),
			(Parts.Head), (Parts.EyeBrow_L), (Parts.EyeBrow_R), (Parts.Mouth),
			(Parts.Ear_L), (Parts.Ear_R), (Parts.Bangs), (Parts.Tongue), (Parts.BodyMax) },
		{(Parts.Tail), (Parts.Foot_L), (Parts.ClothesFoot_L), (Parts.Body),
			(Parts.ClothesBottoms), (Parts.ClothesTops), (Parts.Foot_R), (Parts.ClothesFoot_R),
			(Parts.Arm_L), (Parts.Arm_R), (Parts.ClothesArm_L), (Parts.ClothesArm_R),
			(Parts.Head), (Parts.EyeBrow_L), (Parts.EyeBrow_R), (Parts.Mouth),
			(Parts.Ear_L), (Parts.Ear_R), (Parts.Bangs), (Parts.Tongue), (Parts.BodyMax) },
		{(Parts.Tail), (Parts.Foot_R), (Parts.ClothesFoot_R), (Parts.Body),
			(Parts.ClothesBottoms), (Parts.ClothesTops), (Parts.Foot_L), (Parts.ClothesFoot_L),
			(Parts.Arm_L), (Parts.Arm_R), (Parts.ClothesArm_L), (Parts.ClothesArm_R),
			(Parts.Head), (Parts.EyeBrow_L), (Parts.EyeBrow_R), (Parts.Mouth),
			(Parts.Ear_L), (Parts.Ear_R), (Parts.Bangs), (Parts.Tongue), (Parts.BodyMax) },
		{ (Parts.Foot_L), (Parts.Foot_R), (Parts.ClothesFoot_L), (Parts.ClothesFoot_R),
			(Parts.Body), (Parts.ClothesBottoms), (Parts.ClothesTops), (Parts.Arm_L),
			(Parts.Arm_R), (Parts.ClothesArm_L), (Parts.ClothesArm_R), (Parts.Head),
			(Parts.EyeBrow_L), (Parts.EyeBrow_R), (Parts.Mouth), (Parts.Tail),
			(Parts.Ear_L), (Parts.Ear_R), (Parts.Bangs), (Parts.Tongue), (Parts.BodyMax) },
		{ (Parts.Foot_L), (Parts.ClothesFoot_L), (Parts.Body), (Parts.ClothesBottoms),
			(Parts.ClothesTops), (Parts.Foot_R), (Parts.ClothesFoot_R), (Parts.Arm_L),
			(Parts.Arm_R), (Parts.ClothesArm_L), (Parts.ClothesArm_R), (Parts.Head),
			(Parts.EyeBrow_L), (Parts.EyeBrow_R), (Parts.Mouth), (Parts.Tail),
			(Parts.Ear_L), (Parts.Ear_R), (Parts.Bangs), (Parts.Tongue), (Parts.BodyMax) },
		{(Parts.Foot_R), (Parts.ClothesFoot_R), (Parts.Body), (Parts.ClothesBottoms),
			(Parts.ClothesTops), (Parts.Foot_L), (Parts.ClothesFoot_L), (Parts.Arm_L),
			(Parts.Arm_R), (Parts.ClothesArm_L), (Parts.ClothesArm_R), (Parts.Head),
			(Parts.EyeBrow_L), (Parts.EyeBrow_R), (Parts.Mouth), (Parts.Tail),
			(Parts.Ear_L), (Parts.Ear_R), (Parts.Bangs), (Parts.Tongue), (Parts.BodyMax) },
		{(Parts.Tail), (Parts.Foot_R), (Parts.ClothesFoot_R), (Parts.Foot_L),
			(Parts.ClothesFoot_L), (Parts.Arm_R), (Parts.ClothesArm_R), (Parts.Body),
			(Parts.ClothesBottoms), (Parts.ClothesTops), (Parts.Arm_L), (Parts.ClothesArm_L),
			(Parts.Head), (Parts.EyeBrow_L), (Parts.EyeBrow_R), (Parts.Mouth),
			(Parts.Ear_R), (Parts.Ear_L), (Parts.Bangs), (Parts.Tongue), (Parts.BodyMax) },
		{(Parts.Tail), (Parts.Body), (Parts.ClothesBottoms), (Parts.ClothesTops),
			(Parts.Foot_L), (Parts.Foot_R), (Parts.ClothesFoot_L), (Parts.ClothesFoot_R),
			(Parts.Arm_L), (Parts.Arm_R), (Parts.ClothesArm_L), (Parts.ClothesArm_R),
			(Parts.Head), (Parts.EyeBrow_L), (Parts.EyeBrow_R), (Parts.Mouth),
			(Parts.Ear_L), (Parts.Ear_R), (Parts.Bangs), (Parts.Tongue), (Parts.BodyMax) },
		{(Parts.Tail), (Parts.Ear_L), (Parts.Ear_R), (Parts.BodyMax),
			(Parts.Head), (Parts.Bangs), (Parts.EyeBrow_L), (Parts.EyeBrow_R),
			(Parts.Mouth), (Parts.Tongue), (Parts.Body), (Parts.ClothesBottoms),
			(Parts.ClothesTops), (Parts.Foot_L), (Parts.Foot_R), (Parts.ClothesFoot_L),
			(Parts.ClothesFoot_R), (Parts.Arm_L), (Parts.Arm_R), (Parts.ClothesArm_L),
			(Parts.ClothesArm_R) },
		{(Parts.Tail), (Parts.Ear_L), (Parts.Ear_R), (Parts.Bangs),
			(Parts.Head), (Parts.EyeBrow_L), (Parts.EyeBrow_R), (Parts.Mouth),
			(Parts.Tongue), (Parts.BodyMax), (Parts.Foot_R), (Parts.ClothesFoot_R),
			(Parts.Arm_R), (Parts.ClothesArm_R), (Parts.Body), (Parts.ClothesBottoms),
			(Parts.ClothesTops), (Parts.Foot_L), (Parts.ClothesFoot_L), (Parts.Arm_L),
			(Parts.ClothesArm_L) },
		{(Parts.Tail), (Parts.BodyMax), (Parts.Head), (Parts.EyeBrow_L),
			(Parts.EyeBrow_R), (Parts.Mouth), (Parts.Ear_R), (Parts.Ear_L),
			(Parts.Bangs), (Parts.Tongue), (Parts.Body), (Parts.ClothesBottoms),
			(Parts.ClothesTops), (Parts.Foot_L), (Parts.Foot_R), (Parts.ClothesFoot_L),
			(Parts.ClothesFoot_R), (Parts.Arm_L), (Parts.Arm_R), (Parts.ClothesArm_L),
			(Parts.ClothesArm_R) },
		{ (Parts.Arm_L), (Parts.Arm_R), (Parts.ClothesArm_L), (Parts.ClothesArm_R),
			(Parts.Ear_R), (Parts.Ear_L), (Parts.EyeBrow_L), (Parts.EyeBrow_R),
			(Parts.Mouth), (Parts.Tongue), (Parts.Bangs), (Parts.Head),
			(Parts.BodyMax), (Parts.Body), (Parts.ClothesBottoms), (Parts.ClothesTops),
			(Parts.Foot_L), (Parts.Foot_R), (Parts.ClothesFoot_L), (Parts.ClothesFoot_R),
			(Parts.Tail) },
		{(Parts.Tail), (Parts.Foot_L), (Parts.Foot_R), (Parts.ClothesFoot_L),
			(Parts.ClothesFoot_R), (Parts.Body), (Parts.ClothesBottoms), (Parts.ClothesTops),
			(Parts.Head), (Parts.EyeBrow_L), (Parts.EyeBrow_R), (Parts.Mouth),
			(Parts.Ear_L), (Parts.Ear_R), (Parts.Bangs), (Parts.Tongue),
			(Parts.BodyMax), (Parts.Arm_L), (Parts.Arm_R), (Parts.ClothesArm_L),
			(Parts.ClothesArm_R) },
		{(Parts.Ear_R), (Parts.Ear_L), (Parts.EyeBrow_L), (Parts.EyeBrow_R),
			(Parts.Mouth), (Parts.Tongue), (Parts.Bangs), (Parts.Head),
			(Parts.BodyMax), (Parts.Foot_L), (Parts.Foot_R), (Parts.ClothesFoot_L),
			(Parts.ClothesFoot_R), (Parts.Body), (Parts.ClothesBottoms), (Parts.ClothesTops),
			(Parts.Tail), (Parts.Arm_L), (Parts.Arm_R), (Parts.ClothesArm_L),
			(Parts.ClothesArm_R) },
		{(Parts.Foot_R), (Parts.ClothesFoot_R), (Parts.Body), (Parts.ClothesBottoms),
			(Parts.ClothesTops), (Parts.Foot_L), (Parts.ClothesFoot_L), (Parts.Arm_L),
			(Parts.Arm_R), (Parts.ClothesArm_L), (Parts.ClothesArm_R), (Parts.Tail),
			(Parts.Head), (Parts.EyeBrow_L), (Parts.EyeBrow_R), (Parts.Mouth),
			(Parts.Ear_L), (Parts.Ear_R), (Parts.Bangs), (Parts.Tongue), (Parts.BodyMax) },
		{(Parts.Foot_L), (Parts.ClothesFoot_L), (Parts.Body), (Parts.ClothesBottoms),
			(Parts.ClothesTops), (Parts.Foot_R), (Parts.ClothesFoot_R), (Parts.Arm_L),
			(Parts.Arm_R), (Parts.ClothesArm_L), (Parts.ClothesArm_R), (Parts.Tail),
			(Parts.Head), (Parts.EyeBrow_L), (Parts.EyeBrow_R), (Parts.Mouth),
			(Parts.Ear_L), (Parts.Ear_R), (Parts.Bangs), (Parts.Tongue), (Parts.BodyMax) },
		{(Parts.Arm_L), (Parts.Arm_R), (Parts.ClothesArm_L), (Parts.ClothesArm_R),
			(Parts.Head), (Parts.EyeBrow_L), (Parts.EyeBrow_R), (Parts.Mouth),
			(Parts.Ear_L), (Parts.Ear_R), (Parts.Bangs), (Parts.Tongue),
			(Parts.BodyMax), (Parts.Foot_L), (Parts.ClothesFoot_L), (Parts.Body),
			(Parts.ClothesBottoms), (Parts.ClothesTops), (Parts.Foot_R), (Parts.ClothesFoot_R), (Parts.Tail) },
		{(Parts.Arm_L), (Parts.Arm_R), (Parts.ClothesArm_L), (Parts.ClothesArm_R),
			(Parts.Head), (Parts.EyeBrow_L), (Parts.EyeBrow_R), (Parts.Mouth),
			(Parts.Ear_L), (Parts.Ear_R), (Parts.Bangs), (Parts.Tongue), (Parts.BodyMax),
			(Parts.Foot_R), (Parts.ClothesFoot_R), (Parts.Body), (Parts.ClothesBottoms),
			(Parts.ClothesTops), (Parts.Foot_L), (Parts.ClothesFoot_L), (Parts.Tail) },
		{(Parts.Tail), (Parts.Ear_L), (Parts.Ear_R), (Parts.Head),
			(Parts.Bangs), (Parts.EyeBrow_L), (Parts.EyeBrow_R), (Parts.Mouth),
			(Parts.Tongue), (Parts.BodyMax), (Parts.Foot_L), (Parts.ClothesFoot_L),
			(Parts.Arm_R), (Parts.ClothesArm_R), (Parts.Body), (Parts.ClothesBottoms),
			(Parts.ClothesTops), (Parts.Foot_R), (Parts.ClothesFoot_R), (Parts.Arm_L),
			(Parts.ClothesArm_L) },
		{(Parts.Tail), (Parts.Foot_R), (Parts.ClothesFoot_R), (Parts.Body),
			(Parts.ClothesBottoms), (Parts.ClothesTops), (Parts.Foot_L), (Parts.ClothesFoot_L),
			(Parts.Arm_L), (Parts.Arm_R), (Parts.ClothesArm_L), (Parts.ClothesArm_R),
			(Parts.Head), (Parts.EyeBrow_L), (Parts.EyeBrow_R), (Parts.Mouth),
			(Parts.Ear_R), (Parts.Ear_L), (Parts.Bangs), (Parts.Tongue), (Parts.BodyMax) },
	};

	/// <summary>
	/// One entry per Pose in enum order, 20 in all; for example Walk_1 (1) has 3 and SwimmingWalk_1
	/// (16) has 2.
	/// </summary>
	public static readonly int[] AnimationFrame = {
		1, 3, 3, 1, 1, 3, 3, 1, 1, 3,
		1, 1, 1, 3, 3, 1, 2, 1, 1, 1
	};

	/// <summary>
	/// Delegates to Enable, so passing null leaves the part disabled with both references null.
	/// </summary>
	public CharacterParts(Transform parts)
	{
		Enable(parts);
	}

	public void Enable(Transform parts)
	{
		// A null Transform leaves every field unchanged.
		if (parts != null)
		{
			enabled = true;
			clothes = parts.GetComponent<Clothes>();
			// The SpriteRenderer is looked up only when there is no Clothes component, so Enable
			// fills one of the two references and never both.
			if (clothes == null) sr = parts.GetComponent<SpriteRenderer>();
		}
	}

	public void Disable()
	{
		// clothes is kept, but SetFlipX ignores it while enabled is false.
		enabled = false;
		// Clearing sr makes GetBodyObject return null after Disable.
		sr = null;
	}

	public void SetFlipX(bool flipX)
	{
		// Body parts have no Clothes component, so this call never flips them.
		if (enabled && (clothes != null))clothes.SetFlipX(flipX);
	}

	public GameObject GetBodyObject()
	{
		// Returns the GameObject of a body part's SpriteRenderer; it is null for clothing parts,
		// after Disable, and for parts built from a null Transform.
		return (sr == null) ? null : sr.gameObject;
	}
}
