/*
 * Moves a crepe or timer sprite toward a target position each frame, and on arrival runs a single
 * callback and removes itself. For a timer piece that callback plays the puzzle timer animation.
 * For a crepe it hands the stored customer and point value to the field. Init must run first: it
 * sets the sprite, the target and the callback that Update fires.
 */
using UnityEngine;
using UnityEngine.Events;

public class PuzzleCrepe : MonoBehaviour
{
    private const float MOVE_TIME = 0.1f;
    public const int CREPE_OIL = 300;

    public Panel.eType type;
    public SpriteRenderer sp;
    public Vector2 end_pos;
    public UnityAction move_callback;
    public CharacterPuzzle reserve_customer;
    public int point;

    public void Init(Panel.eType _type, Vector2 pos, CharacterPuzzle character = null, int _point = 0)
    {
        type = _type;
        point = _point;
        sp = transform.Find("sprite").GetComponent<SpriteRenderer>();
        // An IGNORE piece shows timer sprite 1 and leaves reserve_customer unset, because EndCrepe
        // never passes it on for that type.
        if (type == Panel.eType.IGNORE)
        {
            sp.sprite = SpriteCommon.GetPuzzleTimer(1);
        }
        else
        {
            sp.sprite = SpriteCommon.GetPuzzleCrepe(type);
            reserve_customer = character;
        }
        sp.sortingOrder = CREPE_OIL;
        end_pos = pos;
        move_callback = () => { EndCrepe(); };
        Sound.PlaySe(Sound.SeType.Swing);
    }

    void Update()
    {
        if (Utils.MoveTowards(transform, end_pos, MOVE_TIME))
        {
            if (move_callback != null)
            {
                move_callback();
                // Clearing the callback makes EndCrepe run only once.
                move_callback = null;
            }
        }
    }

    private void EndCrepe()
    {
        if (type == Panel.eType.IGNORE)
        {
            PuzzleManager.PlayTimerAnim();
        }
        else
        {
            FieldPuzzle.CatchCrepeCustomer(reserve_customer, point);
        }
        Destroy(gameObject);
    }
}
