/*
 * Drives one clothing layer of a character. Init stores the owner, the part and the id, and
 * registers per-pose, per-direction animation clips on the Animation component. It may also spawn
 * a child ClothesSpecific picked by id, and it collects the object's SpriteRenderer. Later calls
 * play or sample those clips by a pose_direction name and push mask, material, layer and sorting
 * settings to the collected renderers, forwarding most of them to the specific child. Init must
 * run before SetAnimation or SetSample, which use the Animation it caches. The nested Set holds
 * head, tops and bottoms ids, where -1 means the slot is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class Clothes : SortObject
{
    public enum Usage
    {
        Character,  //キャラクター
        Mannequin,  //マネキン
        Max
    }

    public enum Type
    {
        None = -1,

        Head,
        Tops,
        Bottoms,
        Onepiece,
        Max
    }

    //キャラクター
    public const int MAX = 0;

    /// <summary>
    /// Stored by Init; subclasses such as ClothesHead read its pose and direction when drawing.
    /// </summary>
    protected Character character;
    public Usage usage;

    [HideInInspector] public Clothes reference = null;
    public Type clothes_type = Type.None;

    /// <summary>
    /// Init adds the object's own SpriteRenderer here, and IsThisMaterial reads index 0, so that
    /// check needs at least one entry.
    /// </summary>
    public List<SpriteRenderer> renderers = new List<SpriteRenderer>();

    public CharacterParts.Parts type = CharacterParts.Parts.None;
    public int id = -1;
    protected Animation anim;

    [System.Serializable]
    public class Set
    {
        public int head = -1;
        public int tops = -1;
        public int bottoms = -1;

        public Set() { }

        public Set(Set original) : this(original.head, original.tops, original.bottoms) { }

        public Set(int head, int tops, int bottoms)
        {
            _set(head, tops, bottoms);
        }

        /// <summary>
        /// Onepiece or None matches no branch, so all three slots keep their default of -1.
        /// </summary>
        public Set(Type type, int id)
        {
            if (type == Type.Head)
            {
                _set(id, -1, -1);
            }
            else if (type == Type.Tops)
            {
                _set(-1, id, -1);
            }
            else if (type == Type.Bottoms)
            {
                _set(-1, -1, id);
            }
        }

        private void _set(int head, int tops, int bottoms)
        {
            this.head = head;
            this.tops = tops;
            this.bottoms = bottoms;
        }

        //着用中か判定
        public bool IsEnabled()
        {
            // True as soon as any one slot holds an id.
            return head != -1 || tops != -1 || bottoms != -1;
        }

        // 別の着せ替えセットから取り込む
        public void Merge(Set clothes)
        {
            // For each slot, an incoming value equal to that slot's ClothesMax entry clears it, -1
            // keeps the current value, and anything else overwrites it. Example: if head is 5, an
            // incoming 32 sets it to -1 and an incoming -1 leaves it at 5. Because ClothesMax[2]
            // is 0, an incoming bottoms of 0 clears bottoms instead of setting it.
            if (clothes.head == Clothes.ClothesMax[0])
            {
                head = -1;
            }
            else if (clothes.head != -1)
            {
                head = clothes.head;
            }

            if (clothes.tops == Clothes.ClothesMax[1])
            {
                tops = -1;
            }
            else if (clothes.tops != -1)
            {
                tops = clothes.tops;
            }

            if (clothes.bottoms == Clothes.ClothesMax[2])
            {
                bottoms = -1;
            }
            else if (clothes.bottoms != -1)
            {
                bottoms = clothes.bottoms;
            }
        }

        public int GetValue(Type type)
        {
            // Any type other than Head and Tops, including None and Onepiece, returns bottoms.
            return type == Type.Head ? this.head : type == Type.Tops ? this.tops : this.bottoms;
        }

        public Set Renew(int _head, int _tops, int _bottoms)
        {
            this.head = _head;
            this.tops = _tops;
            this.bottoms = _bottoms;
            // Unlike the constructors, this changes the instance in place and returns it so calls
            // can be chained.
            return this;
        }

        public Type GetClothesType()
        {
            // Returns the first filled slot in head, tops, bottoms order; with tops 3 and bottoms
            // 7 the result is Tops.
            if (head != -1) return Type.Head;
            if (tops != -1) return Type.Tops;
            if (bottoms != -1) return Type.Bottoms;

            return Type.None;
        }
    }
       

    /// <summary>
    /// Per-slot values, indexed head, tops, bottoms, that Merge treats as a request to clear the
    /// slot.
    /// </summary>
    public static int[] ClothesMax = new int[] { 32, 24, 0 };

    [System.Serializable]
    public class AnimationClipOption
    {
        public AnimationClip clip;
        public CharacterParts.Parts parts = CharacterParts.Parts.None;
        public CharacterParts.Pose pose = CharacterParts.Pose.None;
        public Entity.Dir dir = Entity.Dir.None;
    }

    [System.Serializable]
    public class AnimationClipSet
    {
        /// <summary>
        /// Indexed by direction cast to int; Init walks every slot of this array.
        /// </summary>
        public AnimationClip[] clip = new AnimationClip[3];
    }

    /// <summary>
    /// Indexed by pose cast to int. Init walks every entry and reads its clip array, so each entry
    /// must be non-null.
    /// </summary>
    [HideInInspector] public AnimationClipSet[] set = new AnimationClipSet[20];
    /// <summary>
    /// An entry matching the dressed part, a pose and a direction replaces the set clip for that
    /// pose and direction.
    /// </summary>
    [HideInInspector] public List<AnimationClipOption> options = new List<AnimationClipOption>();

    [System.Serializable]
    public class ClothesSpecificSet
    {
        public GameObject prefab;
        public int id = -1;
    }

    /// <summary>
    /// Searched by id in Init, where the predicate reads a.id, so every entry must be non-null.
    /// </summary>
    [HideInInspector] public ClothesSpecificSet[] specific_set = new ClothesSpecificSet[20];
    private ClothesSpecific specific;

    public virtual void Init(Character character, CharacterParts.Parts type, int id)
    {
        this.character = character;
        this.type = type;
        this.id = id;

        //専用アニメーションがあるなら、アドオン

        anim = GetComponent<Animation>();

        // Only options for the part being dressed can override the default clips.
        List<AnimationClipOption> filtered_options = options.FindAll(a => a.parts == type);

        for (int i = 0; i < set.Length; i++)
        {
            var poses = filtered_options.FindAll(a => (int)a.pose == i);

            for (int j = 0; j < set[i].clip.Length; j++)
            {
                // The option clip wins and the set clip is the fallback. Both are registered under
                // the same pose_direction name that SetAnimation and SetSample build.
                var dirs = poses.Find(a => (int)a.dir == j);
                if (dirs != null)
                {
                    anim.AddClip(dirs.clip, Converter.PoseStr((CharacterParts.Pose)i) + "_" + Converter.DirSideStr((Entity.Dir)j));
                }
                else
                {
                    if (set[i].clip[j] != null)
                    {
                        anim.AddClip(set[i].clip[j], Converter.PoseStr((CharacterParts.Pose)i) + "_" + Converter.DirSideStr((Entity.Dir)j));
                    }
                }
            }
        }

        // The first entry with this id is used. Its prefab is spawned as a child keeping its local
        // transform, and the prefab must carry a ClothesSpecific because Init is called on it at
        // once.
        var set1 = System.Array.Find(specific_set, a => a.id == id);
        if (set1 != null && set1.prefab != null)
        {
            var obj = Instantiate(set1.prefab, this.transform, false);
            specific = obj.GetComponent<ClothesSpecific>();
            specific.Init();
        }

        var r = GetComponent<SpriteRenderer>();
        if (r != null)
        {
            renderers.Add(r);
        }
    }

    public virtual CharacterParts.Parts HeadBeforeOrderParts(CharacterParts.Pose pose, Entity.Dir dir)
    {
        return CharacterParts.Parts.None;
    }

    public void SetAnimation(CharacterParts.Pose pose, Entity.Dir dir)
    {
        string state_str = Converter.PoseStr(pose) + "_" + Converter.DirSideStr(dir);
        // A pose with no registered clip leaves the current animation running, while the specific
        // child is still updated.
        if (anim.GetClip(state_str))
        {
            Utils.Play(anim, state_str, 1.0f, 0.0f);
        }

        if (specific != null)
        {
            specific.SetAnimation(pose, dir);
        }
    }

    public void SetSample(CharacterParts.Pose pose, Entity.Dir dir, float time)
    {
        Utils.Sample(anim, Converter.PoseStr(pose) + "_" + Converter.DirSideStr(dir), 1, time);
    }

    public virtual void SetSprite(int frame) { }

    public ClothesSpecific GetClothesSpecific() { return specific; }

    public void SetFlipX(bool flipX)
    {
        // A negative x scale mirrors the sprite; y is forced to 1, so any other scale on this
        // transform is overwritten.
        this.transform.localScale = new Vector2(flipX ? -1 : 1, 1);
    }

    public void CustomMask(SpriteMaskInteraction mask, MaterialData.Type material_type, int layer)
    {
        foreach (var r in renderers)
        {
            r.maskInteraction = mask;
            MaterialData.SetMaterial(material_type, r);
            r.gameObject.layer = layer;

            // The specific child receives this call once per renderer, and not at all when
            // renderers is empty.
            if (specific != null)
            {
                specific.CustomMask(mask, material_type, layer);
            }
        }
    }

    public void CustomSortingLayer(int layer)
    {
        foreach (var r in renderers)
        {
            r.sortingLayerID = layer;
            if (specific != null)
            {
                specific.CustomSortingLayer(layer);
            }
        }
    }

    public override int SetOrderInLayer(int order_in_layer)
    {
        foreach (var r in renderers)
        {
            // Pre-increment: with an input of 10 and two renderers, they get 11 and 12, and the
            // extra increment returns 13, leaving one order value unused before the next object.
            r.sortingOrder = ++order_in_layer;
        }
        order_in_layer++;

        return order_in_layer;
    }

    public static bool Equals(Set a, Set b)
    {
        // Both sets must be non-null; they are compared slot by slot.
        return (a.head == b.head && a.tops == b.tops && a.bottoms == b.bottoms);
    }

    public bool IsThisMaterial(MaterialData.Type material_type)
    {
        return MaterialData.IsThis(material_type, renderers[0]);
    }

    public static Data.AreaData.eArea GetSaleArea(Type type, int id)
    {
        // Every type except Head looks up its area through AreaTops.
        return (type == Type.Head ? SpriteClothes.AreaHead(id) : SpriteClothes.AreaTops(id));
    }
}
