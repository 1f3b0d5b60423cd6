/*
 * Runs one tile of a match-three puzzle held by PuzzleManager in panel_list, whose index steps 1
 * sideways and 6 vertically. Touch and drag events move a panel from STAY to DRAG. A drag far
 * enough in one direction swaps it with its neighbour (MOVE/PARTNER) while Update animates both
 * tiles. When the swap ends, the manager checks for matches: a match removes panels, and no match
 * swaps them back (RETURN). Drops and match animations report back to the manager, which refills
 * emptied slots through CreatePanel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Panel : MonoBehaviour
{
    public enum eMode
    {
        IGNORE = -1,

        STAY,
        DRAG,
        MOVE,
        RETURN,
        DROP,
        MATCH,
        PARTNER,

        MAX
    }

    public enum eType
    {
        IGNORE = -1,

        STRAWBERRY,
        BANANA,
        GRAPE,
        FISH,
        MUSHROOM,
        ORANGE,

        MAX
    }

    public enum eDir
    {
        IGNORE = -1,

        UP,
        DOWN,
        RIGHT,
        LEFT,

        MAX
    }

    public enum eMatch
    {
        NONE = -1,

        CREPE,
        TIMER,

        MAX
    }

    /// <summary>
    /// Minimum drag distance, in parent-local units, before a drag picks a direction.
    /// </summary>
    private const float DEF = 0.05f;
    /// <summary>
    /// Offset from the start position to the swap target, in parent-local units.
    /// </summary>
    private const float MOVE = 0.17f;

    /// <summary>
    /// Sorting order used to lift a touched or moving panel above the others; SetOIL(number) puts
    /// the panel back to its index order.
    /// </summary>
    public const int FRONT_OIL = 100;
    private const float SPEED = 0.05f;

    public eType type;
    public eMode mode;
    private eDir dir;

    public int number;
    public bool last;

    private TouchEvent touch;
    private SpriteRenderer sp;
    private PuzzleManager pm;

    private UnityAction end_callback;
    public UnityAction drop_callback;
    private UnityAction return_callback;


    private Vector2 start_pos;
    private Vector2 end_pos;
    private Vector2 prev_pos;

    private Panel change_panel;
    public eMatch match_panel;
    public int point;

    public void Init(PuzzleManager puzzle, int id = -1)
    {
        pm = puzzle;
        // GetPanelType needs pm already set, because it reads neighbours from pm.panel_list.
        type = GetPanelType(id);

        SetMode(eMode.STAY);

        match_panel = eMatch.NONE;
        point = 0;

        sp = GetComponent<SpriteRenderer>();

        sp.sprite = SpriteCommon.GetPuzzlePanel(type);

        // Index 35 is flagged last; its EndCreateAnimation starts play through pm.SetPlay.
        if (id == 35)
        {
            last = true;
        }
        else
        {
            last = false;
        }

        touch = transform.Find("contents").GetComponent<TouchEvent>();
        touch.SetEnabled(true);
        // Every handler below re-checks game mode and panel mode itself, so these listeners stay
        // attached for the panel's lifetime.
        touch.ClickDown.AddListener(() => OnPanelTouch(touch));
        touch.ClickUp.AddListener(() => UpPanelTouch(touch));
        touch.DragStart.AddListener(() => OnPanelCarryStart(touch));
        touch.Drag.AddListener(() => OnPanelCarry(touch));
        touch.DragEnd.AddListener(() => OnPanelCarryEnd(touch));
    }

    private eType GetPanelType(int id)
    {
        // An id of -1 takes the roll as is. Otherwise, a roll that would complete three in a row
        // is drawn again from the types that differ from the neighbours.
        int _type = Random.Range(0, (int)eType.MAX);

        if (id == -1)
        {
            return (eType)_type;
        }

        if (IsThreeMatchType(id, (eType)_type))
        {
            _type = ResetPanelType(id);
        }

        return (eType)_type;
    }

    /// <summary>
    /// Checks the two cells before id in the list in each direction. For id 14 that is 13 and 12
    /// for the row, then 8 and 2 for the column. Null cells never match.
    /// </summary>
    private bool IsThreeMatchType(int id, eType _type)
    {
        int left_check1 = id - 1;

        // 横方向2つ同じ
        if (left_check1 >= 0)
        {
            if (pm.panel_list[left_check1] != null && _type == pm.panel_list[left_check1].type)
            {
                left_check1--;

                if (left_check1 >= 0)
                {
                    if (pm.panel_list[left_check1] != null && _type == pm.panel_list[left_check1].type)
                    {
                        return true;
                    }
                }
            }
        }

        int left_check2 = id - 6;

        // 縦方向2つ同じ
        if (left_check2 >= 0)
        {
            if (pm.panel_list[left_check2] != null && _type == pm.panel_list[left_check2].type)
            {
                left_check2 -= 6;

                if (left_check2 >= 0)
                {
                    if (pm.panel_list[left_check2] != null && _type == pm.panel_list[left_check2].type)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private int ResetPanelType(int id)
    {
        // パネルが同じにならないように、タイプを再抽選する
        List<int> type_list = new List<int>();

        // とってきたパネルタイプと違うタイプを取得する
        for (int i = 0; i < (int)eType.MAX; i++)
        {
            // Below index 6 only the id-1 neighbour is excluded; from 6 upward the id-6 neighbour
            // is excluded too, leaving four or five types to pick from.
            if (id < 6)
            {
                if (i != (int)pm.panel_list[id - 1].type)
                {
                    type_list.Add(i);
                }
            }
            else
            {
                if (i != (int)pm.panel_list[id - 1].type && i != (int)pm.panel_list[id - 6].type)
                {
                    type_list.Add(i);
                }
            }
        }

        // 代わりのタイプを取得する
        int index = Random.Range(0, type_list.Count);
        return type_list[index];
    }

    void Update()
    {
        if (mode == eMode.MOVE)
        {
            // The partner starts moving only once this panel's MoveTowards returns true, and
            // end_callback is cleared after one call so EndPanelMove runs once.
            if (Utils.MoveTowards(this.transform, end_pos, SPEED))
            {
                if (Utils.MoveTowards(change_panel.transform, start_pos, SPEED))
                {
                    if (end_callback != null)
                    {
                        end_callback.Invoke();
                        end_callback = null;
                    }
                }
            }
        }

        if (mode == eMode.RETURN)
        {
            // The reverse order: the partner moves to end_pos first, then this panel goes back to
            // start_pos.
            if (Utils.MoveTowards(change_panel.transform, end_pos, SPEED))
            {
                if (Utils.MoveTowards(this.transform, start_pos, SPEED))
                {
                    if (return_callback != null)
                    {
                        return_callback.Invoke();
                        end_callback = null;
                    }
                }
            }
        }
    }

    private void OnPanelTouch(TouchEvent touch)
    {
        if (pm.game_mode != PuzzleManager.eMode.PLAY)
        {
            return;
        }

        if (mode != eMode.STAY)
        {
            return;
        }

        // Only panels that pm.IsDropLine accepts for this number can be picked up; those are
        // lifted above others and scaled to 1.2.
        if (!pm.IsDropLine(number))
        {
            return;
        }

        Sound.PlaySe(Sound.SeType.Character_Touch);
        SetOIL(FRONT_OIL);
        sp.transform.localScale = new Vector3(1.2f, 1.2f, 1);
    }

    private void UpPanelTouch(TouchEvent touch)
    {
        if (pm.game_mode != PuzzleManager.eMode.PLAY)
        {
            return;
        }

        if (mode != eMode.STAY)
        {
            return;
        }

        // Releasing a tap puts the sorting order back to the panel's index.
        SetOIL(number);
        sp.transform.localScale = new Vector3(1, 1, 1);
    }

    private void OnPanelCarryStart(TouchEvent touch)
    {
        // The scale is reset before the guards, so a panel enlarged by OnPanelTouch shrinks back
        // even when dragging is refused.
        sp.transform.localScale = new Vector3(1, 1, 1);

        if (pm.game_mode != PuzzleManager.eMode.PLAY)
        {
            return;
        }

        if (mode != eMode.STAY)
        {
            return;
        }

        if (!pm.IsDropLine(number))
        {
            return;
        }

        start_pos = transform.localPosition;
        // The touch point is turned into the parent's local space so it matches localPosition and
        // the DEF and MOVE distances.
        prev_pos = transform.parent.InverseTransformPoint(touch.param.pos);

        SetMode(eMode.DRAG);

        // Called at once so the first drag event is measured too.
        OnPanelCarry(touch);
    }

    private void OnPanelCarry(TouchEvent touch)
    {
        if (pm.game_mode != PuzzleManager.eMode.PLAY)
        {
            return;
        }

        if (mode != eMode.DRAG)
        {
            return;
        }

        if (!pm.IsDropLine(number))
        {
            return;
        }

        Vector2 touch_pos = transform.parent.InverseTransformPoint(touch.param.pos);

        // Moves shorter than DEF are ignored; prev_pos is never updated, so the distance is always
        // measured from where the drag began.
        if (Vector2.Distance(prev_pos, touch_pos) < DEF)
        {
            return;
        }

        float angle = Utils.GetAngle(prev_pos, touch_pos);

        SetOIL(FRONT_OIL);

        // 上
        if (angle > 45 && angle < 135)
        {
            dir = eDir.UP;

            // SetMove switches mode to MOVE, so later drag events return early and one drag swaps
            // at most once.
            if (pm.IsChangePanel(number, dir) == true)
            {
                Vector2 pos = new Vector2(start_pos.x, start_pos.y + MOVE);
                SetMove(pos, dir);
            }
        }
        // 左
        else if (angle >= 135 && angle <= 225)
        {
            dir = eDir.LEFT;

            if (pm.IsChangePanel(number, dir) == true)
            {
                Vector2 pos = new Vector2(start_pos.x - MOVE, start_pos.y);
                SetMove(pos, dir);
            }
        }
        // 下
        else if (angle > 225 && angle < 315)
        {
            dir = eDir.DOWN;

            if (pm.IsChangePanel(number, dir) == true)
            {
                Vector2 pos = new Vector2(start_pos.x, start_pos.y - MOVE);
                SetMove(pos, dir);
            }
        }
        // 右
        else
        {
            dir = eDir.RIGHT;

            if (pm.IsChangePanel(number, dir) == true)
            {
                Vector2 pos = new Vector2(start_pos.x + MOVE, start_pos.y);
                SetMove(pos, dir);
            }
        }
    }

    private void OnPanelCarryEnd(TouchEvent touch)
    {
        // Only a drag still in progress drops back to STAY; a swap or return already under way
        // keeps running.
        if (mode == eMode.DRAG)
        {
            SetMode(eMode.STAY);
        }

        sp.transform.localScale = new Vector3(1f, 1f, 1);
    }

    private void SetMode(eMode emode)
    {
        mode = emode;
    }

    private void SetMove(Vector2 pos, eDir _dir)
    {
        SetOIL(FRONT_OIL);

        // ChangePanel must run first, because it sets change_panel, which the next lines use.
        ChangePanel(number, _dir);

        SetMode(eMode.MOVE);
        // The partner is marked PARTNER so it refuses touches while Update moves it.
        change_panel.SetMode(eMode.PARTNER);

        end_pos = pos;

        end_callback = () => EndPanelMove();
    }

    public void SetDrop(int id)
    {
        SetMode(eMode.DROP);

        // Only stores the callback; the caller invokes drop_callback when the fall finishes.
        drop_callback = () => EndPanelDrop(id);
    }

    private void EndPanelMove()
    {
        SetMode(eMode.STAY);
        change_panel.SetMode(eMode.STAY);

        // matching is cleared before the checks so that only matches found now count.
        pm.matching = false;
        pm.CheckThreeMacthHorizon();
        pm.CheckThreeMacthVertical();

        if (pm.matching)
        {
            pm.RemovePanel();        
        }
        else
        {
            // No match: the pair swaps back, and both return to STAY when the return animation
            // ends.
            ReturnPanel();
        }
    }

    public void EndPanelDrop(int id)
    {
        // The panel claims its new slot in the list before the drop check.
        pm.panel_list[id] = this;

        // Settling and the match check happen only once pm.CanDrop reports that the panel cannot
        // fall further; a match then removes panels.
        if (pm.CanDrop(id) == false)
        {
            SetMode(eMode.STAY);

            pm.CheckThreeMacthHorizon();
            pm.CheckThreeMacthVertical();

            if (pm.IsRemoveList() > 0)
            {
                pm.RemovePanel();
            }
        }
    }

    private bool CanDrop(int id)
    {
        for (int i = 0; i < id / 6; i++)
        {
            // Walks the column at id, id-6, id-12 and so on, for id/6 cells, looking for an empty
            // slot that is not a drop target.
            int _id = id - (6 * i);

            if (pm.panel_list[_id] == null && !pm.IsDropId(_id))
            {
                return true;
            }
        }

        return false;
    }

    private void ChangePanel(int _number, eDir _dir)
    {
        int _id = -1;

        // RIGHT and LEFT step by 1, UP and DOWN by 6. For example, panel 7 moving up swaps with
        // 13.
        if (_dir == eDir.RIGHT)
        {
            _id = _number + 1;
        }
        else if (_dir == eDir.LEFT)
        {
            _id = _number - 1;
        }
        else if (_dir == eDir.UP)
        {
            _id = _number + 6;
        }
        else if (_dir == eDir.DOWN)
        {
            _id = _number - 6;
        }

        change_panel = pm.GetPanel(_id);
        // The list swap happens at once, before the animation, so match checks run on the new
        // order.
        pm.ChangePanelList(number, _id);
    }

    private void ReturnPanel()
    {
        Sound.PlaySe(Sound.SeType.Beep);

        // A sorting order of -1 keeps the returning panel behind the others.
        SetOIL(-1);

        // Reuses the last drag direction, reversed, to find the neighbour to swap back with.
        eDir _dir = ChangeDir(dir);
        ChangePanel(number, _dir);
        
        return_callback = () => EndPanelReturn();

        SetMode(eMode.RETURN);
        change_panel.SetMode(eMode.PARTNER);
    }

    private void EndPanelReturn()
    {
        SetOIL(number);

        SetMode(eMode.STAY);
        change_panel.SetMode(eMode.STAY);
    }

    /// <summary>
    /// Returns IGNORE for any input that is not one of the four directions.
    /// </summary>
    private eDir ChangeDir(eDir _dir)
    {
        eDir _reverse = eDir.IGNORE;

        if (_dir == eDir.RIGHT)
        {
            _reverse = eDir.LEFT;
        }
        else if (_dir == eDir.LEFT)
        {
            _reverse = eDir.RIGHT;
        }
        else if (_dir == eDir.UP)
        {
            _reverse = eDir.DOWN;
        }
        else if (_dir == eDir.DOWN)
        {
            _reverse = eDir.UP;
        }

        return _reverse;
    }

    public void SetOIL(int id)
    {
        sp.sortingOrder = id;
    }

    public void EndMatchAnimation()
    {
        // A CREPE match spawns a crepe of this panel's type worth point; a TIMER match spawns one
        // with IGNORE type and zero points.
        if (match_panel == eMatch.CREPE)
        {
            pm.CreateCrepe(type, transform.position, point);
        }
        else if (match_panel == eMatch.TIMER)
        {
            pm.CreateCrepe(eType.IGNORE, transform.position, 0);
        }

        // The manager's removal list is updated before the slot is cleared and refilled.
        pm.CheckRemovePanelList(this);

        Destroy(this.gameObject);
        // Destroy takes effect at the end of the frame, so the slot is nulled here and refilled at
        // once by CreatePanel.
        pm.panel_list[number] = null;

        pm.CreatePanel(number);
    }

    public void EndCreateAnimation()
    {
        if (last == true)
        {
            pm.SetPlay();
        }
    }
}
