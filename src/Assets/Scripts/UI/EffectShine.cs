/*
 * Spawns a sprite that hops up, pauses, flies to a target and then removes itself. Create loads
 * the effect_shine prefab from Resources, instantiates it with no parent and calls Init. Init
 * finds the child renderer and particle system, sets the sprite and start position, and arms the
 * JUMP state. Update walks JUMP, STOP, FLY and END, and the END step runs on the frame after
 * arrival, invoking the optional callback before destroying the object.
 */
using UnityEngine;
using UnityEngine.Events;

public class EffectShine : MonoBehaviour
{
    public enum State
    {
        INIT = 0,
        JUMP,
        STOP,
        FLY,
        END
    }

    public State state;

    public SpriteRenderer sr;
    public ParticleSystem ps;

    private Vector2 target;
    private float timer;
    private Vector2 jump_pos;

    UnityAction callback;

    public static EffectShine Create(Sprite sprite, Vector2 pos, Vector2 target_pos, UnityAction callback = null)
    {
        GameObject prefab = Resources.Load("Prefab/Common/effect_shine") as GameObject;
        GameObject go = Instantiate(prefab, null, false);
        go.name = prefab.name;

        EffectShine effect = go.GetComponent<EffectShine>();
        effect.Init(sprite, pos, target_pos, callback);
        return effect;
    }

    public void Init(Sprite sprite, Vector2 pos, Vector2 target, UnityAction callback = null)
    {
        this.sr = transform.Find("sprite").GetComponent<SpriteRenderer>();
        this.ps = transform.Find("effect1").GetComponent<ParticleSystem>();

        this.sr.sprite = sprite;

        // The hop rises 0.3 above the start; at 0.05 per frame that is about six frames.
        this.jump_pos = new Vector2(pos.x, pos.y + 0.3f);

        transform.position = pos;
        this.target = target;
        this.callback = callback;

        this.state = State.JUMP;
    }

    void Update()
    {
        if (this.state == State.JUMP)
        {
            if (MoveTowards(jump_pos, 0.05f))
            {
                this.state = State.STOP;
                this.timer = 0;
            }
        }
        else if (this.state == State.STOP)
        {
            this.timer += Time.deltaTime;

            // The pause adds up deltaTime, so it lasts 0.3 seconds at any frame rate, while the
            // moves are fixed steps per frame.
            if (this.timer >= 0.3f)
            {
                this.state = State.FLY;
            }
        }
        else if (this.state == State.FLY)
        {
            if (MoveTowards(this.target, 0.1f))
            {
                this.state = State.END;
            }
        }
        else if (this.state == State.END)
        {
            if (this.callback != null) this.callback();

            GameObject.Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Moves by at most speed toward pos and reports arrival within 0.01. It works on localPosition
    /// while Init sets world position; the two match when the object has no parent, as when spawned
    /// by Create.
    /// </summary>
    private bool MoveTowards(Vector2 pos, float speed)
    {
        Utils.SetPosition(transform, Vector2.MoveTowards(transform.localPosition, pos, speed));
        return Vector2.Distance(transform.localPosition, pos) <= 0.01f;
    }
}
