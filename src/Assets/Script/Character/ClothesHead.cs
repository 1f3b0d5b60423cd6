/*
 * Head-slot clothing that picks its sprite per pose, direction and frame, and reports which body
 * part the head layer must be ordered before. That ordering comes from static tables:
 * PatternTableIndex maps a head id to a row of pattern_poses, the pose picks the column, and the
 * direction picks one of the four parts in that PartsPettern. Id 25 also switches between its own
 * sprite and a mask sprite through ChgKnightMask.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClothesHead : Clothes
{
    /// <summary>
    /// Hides the base MAX. It equals ClothesMax[0], and PatternTableIndex has this many entries, so
    /// head ids 0 to 31 can index it.
    /// </summary>
    public const int MAX = 32;  //見えない、猫耳、尻尾は複数表示
    public const int PajamasMax = 3;  //パジャマのバリエーション

    /// <summary>
    /// Holds four parts, indexed by direction cast to int.
    /// </summary>
    public class PartsPettern
    {
        public CharacterParts.Parts[] parts = new CharacterParts.Parts[4];

        public PartsPettern(params CharacterParts.Parts[] parts)
        {
            // Takes the first four arguments; passing fewer than four makes Array.Copy throw.
            Array.Copy(parts, this.parts, this.parts.Length);
        }
    }

    private static readonly PartsPettern[] patterns = new PartsPettern[]
    {
        new PartsPettern(CharacterParts.Parts.Ear_R, CharacterParts.Parts.Ear_R, CharacterParts.Parts.Ear_R, CharacterParts.Parts.Ear_R), //ID04, 09, 15  0
        new PartsPettern(CharacterParts.Parts.Tail, CharacterParts.Parts.Head, CharacterParts.Parts.Head, CharacterParts.Parts.Head), //ID12  1
        new PartsPettern(CharacterParts.Parts.Bangs, CharacterParts.Parts.Bangs, CharacterParts.Parts.Bangs, CharacterParts.Parts.Bangs), //ID11, 27～31  2
        new PartsPettern(CharacterParts.Parts.Bangs, CharacterParts.Parts.Body, CharacterParts.Parts.Body, CharacterParts.Parts.Body),  //ID05A, 10A パジャマ3種  3
        new PartsPettern(CharacterParts.Parts.Bangs, CharacterParts.Parts.Foot_L, CharacterParts.Parts.Bangs, CharacterParts.Parts.Bangs), //ID09、10  4
        new PartsPettern(CharacterParts.Parts.Tongue, CharacterParts.Parts.Bangs, CharacterParts.Parts.Tongue, CharacterParts.Parts.Tongue), //ID16  5
    };

    /// <summary>
    /// The row is chosen by PatternTableIndex[id] and the column by pose index, with 20 columns per
    /// row.
    /// </summary>
    private static readonly PartsPettern[,] pattern_poses = new PartsPettern[,]
    {
        { patterns[0],patterns[0],patterns[0],patterns[0],patterns[0],patterns[0],patterns[0],patterns[0],patterns[1],patterns[0],patterns[0],patterns[0],patterns[0],patterns[0],patterns[0],patterns[0],patterns[0],patterns[0],patterns[0],patterns[0] },//powerd_down
        { patterns[2],patterns[2],patterns[2],patterns[2],patterns[2],patterns[2],patterns[2],patterns[2],patterns[2],patterns[3],patterns[2],patterns[2],patterns[2],patterns[2],patterns[2],patterns[2],patterns[2],patterns[2],patterns[2],patterns[2] },//eyes_closed
        { patterns[4],patterns[4],patterns[4],patterns[4],patterns[4],patterns[4],patterns[4],patterns[4],patterns[4],patterns[4],patterns[4],patterns[4],patterns[4],patterns[4],patterns[4],patterns[4],patterns[4],patterns[4],patterns[4],patterns[4] },//sleep00
        { patterns[5],patterns[5],patterns[5],patterns[5],patterns[5],patterns[5],patterns[5],patterns[5],patterns[5],patterns[5],patterns[5],patterns[5],patterns[5],patterns[5],patterns[5],patterns[5],patterns[5],patterns[5],patterns[5],patterns[5] },//sleep01
    };

    /// <summary>
    /// Example: id 22 maps to 3, a row made only of patterns[5], so direction 1 gives Bangs and the
    /// other directions give Tongue.
    /// </summary>
    private static readonly int[] PatternTableIndex = new int[]
    {
                       /*  0～10 */0,0,0,1,0,1,1,0,0,1,0,
                       /* 11～20 */1,1,0,2,0,0,0,0,0,1,
                       /* 21～31 */1,3,1,1,1,1,1,1,1,1,1,
    };

    private static readonly List<int> specific_id_list = new List<int>
    {
        0,//12 耳,尻尾
        1,//16 口元
        2,//11 前髪
        4,//10 バスタオル
        7,//28 バンド
        10,//08 目隠し
        13,//24 マッド敵
        14,//06 アスカ
        15,//07 アスカ
    };

    //cloth_state
    private int clothes_state_index = 0;

    public override void SetSprite(int frame)
    {
        var pose = character.GetPose();
        // Only renderers[0] is drawn. The mask sprite appears only when the state is 1, the
        // character is not facing up and the pose is not Sleep_1; this path never updates the
        // color.
        if (id == 25)//アスカの髪留め付け替え処理
        {
            if (SpriteClothes.IsNothingHead(pose))
            {
                renderers[0].sprite = null;
            }
            else if (clothes_state_index == 0 || character.dir == Entity.Dir.Up || pose == CharacterParts.Pose.Sleep_1)
            {
                renderers[0].sprite = SpriteClothes.Head(id, character.dir, pose, frame);
            }
            else
            {
                renderers[0].sprite = SpriteCommon.GetClothesMask(character.dir, 1);
            }
        }
        else
        {
            renderers[0].sprite = SpriteClothes.Head(id, character.dir, pose, frame);
            renderers[0].color = SpriteClothes.HeadColor(pose, id);
        }
    }

    public override CharacterParts.Parts HeadBeforeOrderParts(CharacterParts.Pose pose, Entity.Dir dir)
    {
        if (pose == CharacterParts.Pose.Sleep_1)//Sleep_1 は決められたオーダーでなく頭に制服がかぶった時に全表示
        {
            // Every direction in this pattern gives Bangs.
            return patterns[2].parts[(int)dir];
        }

        // Example: id 3 maps to row 1. Pose 9 there is patterns[3], so direction 1 gives Body,
        // while other poses give Bangs.
        return pattern_poses[PatternTableIndex[id], (int)pose].parts[(int)dir];
    }

    public static int Create(Character.Type character_type)
    {
        return -1;
    }

    public void ChgKnightMask(Entity.Dir dir) //0 Left	1 Right	2 Side	3 Up 	4 Down
    {
        // Flips between 0 and 1 and redraws at frame 0, so id 25 shows the new state at once.
        clothes_state_index = (clothes_state_index == 0) ? 1 : 0;
        SetSprite(0);
    }

}
