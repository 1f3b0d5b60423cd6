/*
 * Drives a character in the villa scene: each frame it runs the base behavior, then swaps its look
 * when it enters or leaves the pool territory. current_territory_type remembers the last territory
 * handled, so the swap runs once per entry or exit rather than every frame. Inside the pool,
 * cleanliness recovers every frame, and the owner falls asleep on the spot when status entry 1 is
 * zero. SetPurpose is overridden so that a Sleep purpose in the pool sleeps in place instead of
 * routing elsewhere.
 */
using UnityEngine;

public class CharacterVilla : Character
{
    // 今どの庭を歩いているかの判定
    private Territory.Type current_territory_type;

    // シーンのキャラクター初期化処理
    private static CharacterVilla Create(Transform t)
    {
        // The prefab is instantiated under the given transform with its local transform kept; the
        // manager's transform is used when a manager is given.
        var prefab = PrefabData.GetCharacter();

        GameObject obj = Instantiate(prefab, t, false);
        return obj.AddComponent<CharacterVilla>();
    }

    // キャラクターの作成
    public static CharacterVilla Create(Manager m, Type type, int id)
    {
        CharacterVilla character = Create(m != null ? m.transform : null);

        character.data = m.data;
        // The name is built from the character type and id joined by an underscore.
        character.name = Converter.CharacterStr(type) + "_" + id;
        character.usage = Usage.Character;

        // The three -1 arguments stand for head, tops and bottoms clothing ids.
        character.Init(m, type, id, -1, -1, -1, false);

        return character;
    }

    private void Update()
    {
        // Behavior runs before the pool check, so a territory change made this frame is handled in
        // the same frame.
        DoBehavior();
        PoolEvent();
    }

    private void PoolEvent()
    {
        if (territory.type == Territory.Type.VillaPool)
        {
            RecoveryStatus(Data.CharacterData.eStatus.CLEANLINESS);

            // プールに入りたてだったらアイテムをプール用に変更する
            if (current_territory_type != Territory.Type.VillaPool)
            {
                // 汚れを消す
                ReleaseItem(Item.Type.Dust);

                // プール用に更新する
                AddItem(Item.Type.SwimmingWater);
                AddClothesHead(-1);
                AddClothesTops(-1);
                AddClothesBottoms(-1);
                SetGraphics();

                // 状態を変える
                current_territory_type = territory.type;
            }

            // もし自分がオーナーで、眠たかったら自動でお昼寝する
            if (id == data.main_id && data.worker[id].status[1] == 0)
            {
                SetPurpose(Target.Purpose.Sleep, Route.SpecificID.None);
            }
        }
        else
        {
            // プールから出たらアイテムをプール用から戻す
            if (current_territory_type == Territory.Type.VillaPool)
            {
                // 水を消す
                ReleaseItem(Item.Type.SwimmingWater);

                // いつもの服に戻す
                AddClothesHead(m.data.worker[id].clothes.head);
                AddClothesTops(m.data.worker[id].clothes.tops);
                AddClothesBottoms(m.data.worker[id].clothes.bottoms);
                SetGraphics();

                // 状態を変える
                current_territory_type = territory.type;
            }
        }
    }

    /// <summary>
    /// Villa override: while in the pool, an accepted Sleep purpose starts the sleep pose at once,
    /// facing the current direction, and the method still returns false. Any other accepted purpose
    /// is routed through _setPurpose without force.
    /// </summary>
    public override bool SetPurpose(Target.Purpose purpose, Route.SpecificID id, bool force = false)
    {
        // 別荘
        if (IsAvailablePurpose(purpose, force))
        {
            // プールにいるときは、その場で寝る
            if (purpose == Target.Purpose.Sleep && territory.type == Territory.Type.VillaPool)
            {
                NextBehavior(purpose, CharacterParts.Pose.Sleep_1, dir);
            }
            else
            {
                return _setPurpose(purpose, id, false);
            }
        }

        return false;
    }
}
