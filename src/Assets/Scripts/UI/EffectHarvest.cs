/*
 * Animates a harvested food sprite into a target spot as a one-shot effect that destroys itself.
 * Init finds the child sprite and two particle systems, shows the food sprite and places the
 * object at the start. Update then steps a state machine once per frame: a small rise, a speeding
 * fall to the end point, a short bounce up and a settle back down. On settling, the end particles
 * and sound play and the optional callback runs, and the object is destroyed once those particles
 * stop. Update has no branch for INIT, so nothing moves until Init sets JUMP.
 */
using UnityEngine;
using UnityEngine.Events;

public class EffectHarvest : MonoBehaviour
{
    public enum State
    {
        INIT = 0,
        JUMP,
        BASKET,
        BOUND,
        END,
        EFFECT
    }

    public State state;

    public SpriteRenderer sr;
    public ParticleSystem ps_start;
    public ParticleSystem ps_end;

    public Vector2 jump_pos;
    public Vector2 bound_pos;
    public Vector2 end_pos;

    UnityAction end_callback;

    int count;

    /// <summary>
    /// The rise target is 0.1 above the start and the bounce target 0.03 above the end; e.g. an end
    /// of (1, 2) bounces up to (1, 2.03) before settling back.
    /// </summary>
    public void Init(Vector2 start_pos, Vector2 end_pos, Data.eFoodType type, UnityAction callback = null)
    {
        this.sr = transform.Find("sprite").GetComponent<SpriteRenderer>();
        this.ps_start = transform.Find("effect1").GetComponent<ParticleSystem>();
        this.ps_end = transform.Find("effect2").GetComponent<ParticleSystem>();

        this.sr.sprite = SpriteCommon.GetFood(type);

        this.jump_pos = new Vector2(start_pos.x, start_pos.y + 0.1f);
        this.bound_pos = new Vector2(end_pos.x, end_pos.y + 0.03f);

        Utils.SetPosition(transform, start_pos);
        this.end_pos = end_pos;
        this.end_callback = callback;

        this.state = State.JUMP;

        Sound.PlaySe(Sound.SeType.Swing);

        this.count = 0;
    }

    void Update()
    {
        if (this.state == State.JUMP)
        {
            if (Utils.MoveTowards(transform, jump_pos, 0.01f))
            {
                this.state = State.BASKET;
            }
        }
        else if (this.state == State.BASKET)
        {
            // The step grows by 0.05 for each frame spent in BASKET: 0 on the first frame, 0.05 on
            // the next, then 0.1, so the fall speeds up.
            if (Utils.MoveTowards(transform, end_pos, 0.05f * this.count))
            {
                this.ps_start.Stop();
                this.state = State.BOUND;
            }
            this.count++;
        }
        else if (this.state == State.BOUND)
        {
            if (Utils.MoveTowards(transform, bound_pos, 0.01f))
            {
                this.state = State.END;
            }
        }
        else if (this.state == State.END)
        {
            if (Utils.MoveTowards(transform, end_pos, 0.02f))
            {
                this.ps_end.Play();
                Sound.PlaySe(Sound.SeType.Storage);
                if (this.end_callback != null) this.end_callback();
                this.state = State.EFFECT;
                // The sprite is cleared so only the end particles stay visible while EFFECT waits
                // for them to finish.
                this.sr.sprite = null;
            }
        }
        else if (this.state == State.EFFECT)
        {
            if(this.ps_end.isPlaying == false) Destroy(this.gameObject);
        }
    }
}
