/*
 * Runs the bottom bar of five harvest buttons. Init presses in the button that matches the main
 * worker's current harvest state. It then marks the foods of areas 0–2 whose store reg is 0 as
 * locked, and the foods of areas 3–4 as not yet published. Each of those buttons gets a lock or
 * development icon. Each push handler opens its harvest field only if IsOpenFood allows it and
 * returns whether the field opened; strawberry always opens. GetButton indexes buttons by the
 * food's enum value, so that order must match the button array.
 */
using System;using System.Collections.Generic;
using UnityEngine;using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIBottomHarvest : MonoBehaviour {

	private Manager m;
    public ButtonObject[] buttons = new ButtonObject[5];
    private List< Data.eFoodType > lock_foods = new List< Data.eFoodType >();
    private List<Data.eFoodType> non_publish_foods = new List<Data.eFoodType>();

    public void Init( Manager m )
	{
		this.m = m;

        foreach( ButtonObject b in buttons)
        {
            b.Init();
        }

        var state = m.data.worker[m.data.main_id].state;
        if( Common.IsHarvestStrawberry( state ) )
        {
            buttons[0].Depression();
        }
        else if( Common.IsHarvestBanana( state ) )
        {
            buttons[1].Depression();
        }
        else if( Common.IsHarvestGrape( state ) )
        {
            buttons[2].Depression();
        }
        else if( Common.IsHarvestFish( state ) )
        {
            buttons[3].Depression();
        }
        else if( Common.IsHarvestMushroom( state ) )
        {
            buttons[4].Depression();
        }
        // Area index i is cast straight to eArea; only the first three areas are checked against
        // store data.
        for( int i = 0; i < 5; i++ )
        {
            if( i <= 2 )
            {
                if( m.data.store_data[ i ].reg == 0 )
                {
                    lock_foods.Add( m.data.FoodByArea( (Data.AreaData.eArea)i ) );
                }
            }
            else
            {
                non_publish_foods.Add( m.data.FoodByArea( (Data.AreaData.eArea)i ) );
            }
        }
        for( int i = 0; i < lock_foods.Count; i++ )
        {
            var food = lock_foods[ i ];
            var button = GetButton(food);
            button.SetMarkSprite( SpriteCommon.GetLockIcon() );
        }
        for( int i = 0; i < non_publish_foods.Count; i++ )
        {
            var food = non_publish_foods[ i ];
            var button = GetButton(food);
            button.SetMarkSprite( SpriteCommon.GetDevelepmentIcon() );
            // Unpublished buttons are greyed, and their mark is moved 0.01 lower.
            button.SetButtonColor( new Color(0.7f, 0.7f, 0.7f) );
            Vector2 pos = button.mark.transform.localPosition;
            Utils.SetPosition( button.mark.transform, new Vector2(pos.x, pos.y - 0.01f) );
        }
    }

    /// <summary>
    /// Strawberry skips IsOpenFood and always opens.
    /// </summary>
    public bool PushedHarvestStrawberry()
    {
        UI.OpenFieldHarvest( Field.Type.HarvestStrawberry);
        return true;
    }

    public bool PushedHarvestBanana()
    {
        if( IsOpenFood( Data.eFoodType.BANANA ) )
        {
            UI.OpenFieldHarvest(Field.Type.HarvestBanana);
            return true;
        }
        return false;
    }

    public bool PushedHarvestGrape()
    {
        if( IsOpenFood( Data.eFoodType.GRAPE ) )
        {
            UI.OpenFieldHarvest(Field.Type.HarvestGrape);
            return true;
        }
        return false;
    }

    public bool PushedHarvestFish()
    {
        if( IsOpenFood( Data.eFoodType.FISH ) )
        {
            UI.OpenFieldHarvest(Field.Type.HarvestFish);
            return true;
        }
        return false;
    }

    public bool PushedHarvestMushroom()
    {
        if( IsOpenFood( Data.eFoodType.MUSHROOM ) )
        {
            UI.OpenFieldHarvest(Field.Type.HarvestMushroom);
            return true;
        }
        return false;
    }

    public ButtonObject GetButton( Data.eFoodType food )
    {
        return buttons[ (int)food ];
    }

    /// <summary>
    /// Checks the not-published list before the locked list and logs a message for the first one
    /// that matches.
    /// </summary>
    private bool IsOpenFood( Data.eFoodType food_type )
    {
        var non_publish_food = non_publish_foods.Find( a => a == food_type );
        if ( non_publish_food == food_type )
        {
            Utils.Log( "[この食材が手に入るエリアは現在開発中です]" );
            return false;
        }
        var locked_food = lock_foods.Find( a => a == food_type );
        if ( locked_food == food_type )
        {
            Utils.Log( "[条件: 食材が手に入るエリアへの進出]を表示" );
            return false;
        }
        return true;
    }
}
