/*
 * Manages one area of the scene: after Init it holds the area's child rects, routes, background,
 * shadow and light renderers, and the sortable objects, furniture and characters placed in it.
 * Placement queries test a corner or point against the single outline rect, the inside rects and
 * the forbidden outside rects, plus furniture overlap. Route lookup prefers matching nodes here
 * and otherwise picks a gateway, searching through connected territories so gateways that lead
 * nowhere useful are dropped. SetOrderInLayer numbers renderers in draw order: background,
 * carpets, shadows, y-sorted objects up to a cutoff, then lights. SetPostOrderInLayer continues
 * from the stored post_sort_index, so it must follow SetOrderInLayer in the same pass. When
 * oil_control_territory is set, sortable parts and shadows are registered on that territory
 * instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public partial class Territory : MonoBehaviour
{
    public  bool                drawing;
    /// <summary>
    /// Assigned by Init; route, rect and furniture lookups all go through it, so Init must run
    /// before them.
    /// </summary>
    protected Manager           m;

    /// <summary>
    /// Other territories list this one as a bottom line and pass its id to the manager's
    /// AddPostOrderInLayer.
    /// </summary>
    public  int                 id = -1;
    public  Type                type;               // 遷移に必要なtypeの設定.
    public  bool                deny_vehicle;       // 移動範囲に移動物の進入を拒否するフラグ

    private List<TerritoryRect> territory_inside    = new List<TerritoryRect>(); // 入室可能エリア集合

    private List<TerritoryRect> territory_outside   = new List<TerritoryRect>();  // 入室禁止エリア集合
    /// <summary>
    /// The rect whose available value is Outline; if several exist only the first found is kept.
    /// </summary>
    private TerritoryRect       outline;
    public  List<Route>         gateways            = new List<Route>();    // ゲートウェイリスト
    public  List<Route>         nodes               = new List<Route>(); 	// ノードリスト

    public  List<Furniture>     furnitures          = new List<Furniture>(); // 家具のリスト
    [HideInInspector]
    public  List<Character>    characters           = new List<Character>(); // キャラクターのリスト

    /// <summary>
    /// Starting order last written to bg_object; -1 forces the next SetOrderInLayer to renumber the
    /// background and, through that, the carpets.
    /// </summary>
    protected int               prev_bg_oil         = -1;
    /// <summary>
    /// Position in sort_object where SetOrderInLayer stopped at the cutoff; SetPostOrderInLayer
    /// resumes from it, which makes the two calls order-dependent.
    /// </summary>
    private int                 post_sort_index;                    // 後で取得するソートのインデックス値
    protected Transform         bg;                                 // 背景
    public  GameObject          bg_prefab;                          // 背景用のプレハブ
    public  List<Renderer>      bg_object = new List<Renderer>();   // 見上げたり見下ろしたり操作しない背景用のスプライト
    public  List<SortObject>    carpet_list = new List<SortObject>();

    /// <summary>
    /// When set, characters, furniture parts and shadows added here are stored in that territory's
    /// sort and shadow lists, while the characters and furnitures lists stay on this one.
    /// </summary>
    public  Territory           oil_control_territory;              // 影関係の処理をするのは一部屋に一度しか行わない為の対応.
    protected int               prev_shadow_oil     = -1;
    public  List<Renderer>      shadows             = new List<Renderer>();  // 影のスプライトレンダラー

    public  List<SortObject>    sort_object         = new List<SortObject>();   // ソートの必要なオブジェクト
    public  List<Renderer>      light_object        = new List<Renderer>();  // 電気を消すと暗くなる物.
    protected int               prev_light_oil      = -1;
    public  List<LightObject>   lightings           = new List<LightObject>();  // 電気を消すと暗くなる物.

    public  List<Territory>     bottom_line_territories = new List<Territory>();//  足元ラインがこの領域を跨いでいる時のもののみ、calcSortOrderでGetSortOrderが呼び出される
    /// <summary>
    /// Set by SetValidAvailableArea to the number of areas taken from the outline, so entries below
    /// it come from the outline and the rest from inside rects.
    /// </summary>
    public  int                 valide_available_inside_index = -1;              // 後で範囲を変更した時の為のインデックス

    /// <summary>
    /// Null until SetValidAvailableArea runs, and GetValidArea reads it directly.
    /// </summary>
    public  List<Utils.Corner>  valid_available_area;

    /// <summary>
    /// Scratch list refilled by every IsAvailable(Character, Corner) call.
    /// </summary>
    private List<Vector2>       vertexs             = new List<Vector2>();

    public Territory()
    {
    
    }
    
    public virtual void Init(Manager m)
    {
        // The manager must be stored first, because InitTerritoryRect, InitRoute and
        // InitLightObject all pass it on.
        this.m = m;
        InitTerritoryRect();
        bg = transform.Find("Bg");
        if (bg != null)
        {
            // The prefab instance is parented under Bg before the renderer list is gathered from
            // Bg.
            if (bg_prefab != null)
            {
                GameObject g = GameObject.Instantiate(bg_prefab, bg, false) as GameObject;
                g.name = bg_prefab.name;
            }
            Utils.SetList<Renderer>(bg, bg_object);
            // Sorting by existing order keeps the authored stacking, since SetOrderInLayer later
            // renumbers bg_object in list order.
            Utils.SortByOrderInLayer(bg_object);
        }
        InitRoute();
        InitLightObject();

        // set between object sorting
        if (bottom_line_territories.Count > 0)
        {
            // Sorts by y descending, so index 0 is the highest territory and serves as the first
            // cutoff in SetOrderInLayer. Because the scaled difference is truncated to int, y
            // values closer than 0.01 compare equal, e.g. 1.234 against 1.231 gives (int)0.3 = 0.
            bottom_line_territories.Sort(delegate (Territory a, Territory b) {
                return (int)(b.transform.position.y * 100f - a.transform.position.y * 100f);
            });

            foreach (Territory t in bottom_line_territories)
            {
                // This territory is registered under each bottom-line territory's id.
                m.AddPostOrderInLayer(t.id, this);
            }
        }

        if (type == Territory.Type.Shadow)
        {
            // Only Shadow-type territories collect renderers from a Shadow child; the others gain
            // shadows only through AddShadow.
            SetShadow();
        }
    }

    protected void InitLightObject()
    {
        // Each light is initialised, and its renderer is appended to light_object, which
        // SetOrderInLayer numbers last.
        Utils.SetList(transform, lightings);
        foreach (LightObject l in lightings)
        {
            l.Init(m);
            light_object.Add(l.Renderer());
        }

        // Morning and daytime both dim the lights, gradually and immediately respectively, and
        // night raises them.
        DateManager.Add(DateManager.TimeZone.Morning, SetMorning);
        DateManager.Add(DateManager.TimeZone.Daytime, SetDaytime);
        DateManager.Add(DateManager.TimeZone.Night, SetNight);
    }

    private void SetShadow()
    {
        // 影
        Transform t = transform.Find("Shadow");
        if (t != null)
        {
            Utils.SetList<Renderer>(t, shadows);
        }
    }

    // 入室可能エリア、入室禁止エリアをリスト取得 
    public void InitTerritoryRect()
    {
        // Every child rect is initialised before the split; rects whose available value is none of
        // the three end up in no list.
        List<TerritoryRect> territory_rect_list = new List<TerritoryRect>();
        Utils.SetList<TerritoryRect>(transform, territory_rect_list);
        foreach (TerritoryRect t in territory_rect_list)
        {
            t.Init(m);
        }
        territory_inside = territory_rect_list.FindAll((TerritoryRect a) =>
        {
            return (a.available == TerritoryRect.Available.Inside);
        });
        territory_outside = territory_rect_list.FindAll((TerritoryRect a) =>
        {
            return (a.available == TerritoryRect.Available.Outside);
        });
        outline = territory_rect_list.Find((TerritoryRect a) =>
        {
            return (a.available == TerritoryRect.Available.Outline);
        });

        // Utils.Error is called but execution continues with outline null.
        if (outline == null)
        {
            Utils.Error("need outline territory");
        }
    }

    public void SetDisabledTerritory()
    {
        // Zeroes the size and clears the corner of the outline, inside and outside rects alike.
        outline.rect.sizeDelta = Vector2.zero;
        outline.corner.Clear();

        foreach (TerritoryRect rect in territory_inside)
        {
            rect.rect.sizeDelta = Vector2.zero;
            rect.corner.Clear();
        }

        foreach (TerritoryRect rect in territory_outside)
        {
            rect.rect.sizeDelta = Vector2.zero;
            rect.corner.Clear();
        }
    }

    protected void InitRoute()
    {
        // Routes are initialised and then split by type into fresh nodes and gateways lists,
        // replacing any earlier contents; other route types are dropped.
        List<Route> route_list = new List<Route>();
        Utils.SetList<Route>(transform, route_list);
        foreach (Route r in route_list)
        {
            r.Init(m);
        }

        // 配列にしまう
        nodes = route_list.FindAll((Route a) =>
        {
            return (a.type == Route.Type.Node);
        });
        gateways = route_list.FindAll((Route a) =>
        {
            return (a.type == Route.Type.Gateway);
        });
    }

    public void SpredRoute()
    {
        // Links every gateway to every node of this territory, g × n AddNode calls, so it needs
        // InitRoute to have filled both lists.
        foreach (RouteGateway g in gateways)
        {
            foreach (Route n in nodes)
            {
                g.AddNode(n as RouteNode, this);
            }
        }
    }

    /// <summary>
    /// For nodes, keeps those matching purpose and id and, unless ignore_occupied, unoccupied ones.
    /// For gateways, keeps those matching purpose with SpecificID.None, then drops a gateway when
    /// its far territory, checked once via checked_list, has no matching nodes and no surviving
    /// gateways of its own. For example, if A's gateway leads to B and B has neither a matching
    /// node nor a matching gateway, that gateway is removed from A's list.
    /// </summary>
    private List<Route> RouteList(List<Route> routes, Target.Purpose purpose, Route.SpecificID id, Route.Type type, bool ignore_occupied, List<Territory> checked_list)
    {
        // 辿っているルートの中でpurposeと合致しないものは破棄してしまう
        if (type == Route.Type.Node)
        {
            // 必要なpurposeノードを選択 : 作業場の場合はここからはずれる
            List<Route> ret = routes.FindAll((Route a) => {
                return (a.Contains(purpose, id) && (ignore_occupied || (a as RouteNode).IsOccupied(null) == false) && a != null);
            });

            return ret;
        }

        List<Route> gw = routes.FindAll((Route a) => {
            return (a.Contains(purpose, Route.SpecificID.None));
        });
        // ゲートウェイから先の部屋もチェック
        // チェックされたらカウンタを増やして、部屋内をチェックして 0 だったら、ルートから外す
        for (int i = gw.Count - 1; i >= 0; i--)
        {
            // The territory on the other side of this gateway's paired gateway.
            Territory t = (gw[i] as RouteGateway).connect_gateway.territory;

            // A gateway back into the same territory, or into one already checked in this search,
            // is kept without further checks; this also stops the recursion from cycling.
            if (t != this && checked_list.FindIndex((Territory a) => {
                    return (a == t);
                }) == -1)
            {
                // Marking before recursing keeps deeper calls from re-entering this territory.
                checked_list.Add(t);

                if (t.RouteList(
                    t.nodes,
                    purpose,
                    id,
                    Route.Type.Node,
                    ignore_occupied,
                    checked_list
                ).Count == 0)
                {
                    if (t.RouteList(
                        t.gateways,
                        purpose,
                        id,
                        Route.Type.Gateway,
                        ignore_occupied,
                        checked_list
                    ).Count == 0)
                    {
                        gw.RemoveAt(i);
                    }

                }
            }
        }

        return gw;
    }
    // 引数にあるルートから最短距離をみつけて、一つ返す
    private Route GetRoute(List<Route> routes, Target.Purpose purpose, Route.SpecificID id, Vector2 from, Route.Type type, bool ignore_occupied)
    {
        // The shared checked_list is reset and seeded with this territory, so the search never
        // recurses back into its starting point.
        checked_list.Clear();
        checked_list.Add(this);

        List<Route> ret = RouteList(routes, purpose, id, type, ignore_occupied, checked_list);

        if (ret.Count > 0)
        {
            int i;
            List<Vector2> dis = new List<Vector2>();
            for (i=0; i<ret.Count; i++)
            {
                // Each entry stores distance × 100 in x and its index in y, so after sorting the
                // closest index maps back to ret. The comparator truncates to int, so 0.123 and
                // 0.129 (12.3 and 12.9) tie at 12.
                dis.Add(new Vector2(Vector2.Distance(from, ret[i].GetPos(from, this)) * 100, i));
            }
            dis.Sort(delegate (Vector2 a, Vector2 b) {
                return (int)a.x - (int)b.x;
            });
            return ret[(int)dis[0].y];
        }

        return null;
    }

    private List<Territory> checked_list = new List<Territory>();
    // 目的値を受け取って、近いルートを返す
    public Route GetRoute(Target.Purpose purpose, Route.SpecificID id, Vector2 from, bool ignore_occupied = false)
    {
        // A None purpose only logs; the search still runs.
        if (purpose == Target.Purpose.None)
        {
            Utils.Error("GetRoute() purpose Error");
        }
        // A matching node in this territory wins even when a gateway is nearer; gateways are tried
        // only when no node qualifies, and null means neither did.
        Route route = GetRoute(nodes, purpose, id, from, Route.Type.Node, ignore_occupied);
        if (route == null)
        {
            route = GetRoute(gateways, purpose, id, from, Route.Type.Gateway, ignore_occupied);
        }
        return route;
    }

    // ターミナル追加時にここから追加
    public void SetRoute(RouteNode node)
    {
        // Every gateway is told about the node as well, keeping gateway node lists in step with
        // nodes; RemoveRoute mirrors this.
        nodes.Add(node);

        // ゲートウェイの使用状態で、ゲートウェイがもっているターミナルも追加イベントを発生させる
        foreach (RouteGateway gateway in gateways)
        {
            gateway.AddNode(node, this);
        }
    }

    // ターミナル削除時にここから追加
    public void RemoveRoute(RouteNode node)
    {
        nodes.Remove(node);
        foreach (RouteGateway gateway in gateways)
        {
            gateway.RemoveNode(node, this);
        }
    }

    public bool IsAvailableForCarry(Character character, Utils.Corner corner)
    {
        // The outline's carry denial is checked first; otherwise the character rules apply
        // unchanged.
        if (outline.IsDenyCarrying()) return false;

        return IsAvailable(character, corner);
    }

    /// <summary>
    /// Checks run in order: vehicle denial, outline denial by character type and id, and each
    /// outside rect must either allow the character or accept the corner. Finally every corner
    /// vertex must fall within the outline or an inside rect; with four vertices, three in the
    /// outline and one in an inside rect, the list empties and the result is true.
    /// </summary>
    public bool IsAvailable(Character character, Utils.Corner corner)
    {
        if (deny_vehicle)
        {
            Item.Type type = character.HasVehicleItem();
            if (type != Item.Type.None)
            {
                return false;
            }
        }

        if (outline.IsDeny(character.type, character.id)) return false;

        foreach (TerritoryRect t in territory_outside)
        {
            if (t.IsAllow(character) || t.IsAvailable(corner))
            {
                continue;
            }

            return false;
        }

        vertexs.Clear();
        vertexs.AddRange(corner.GetVertex(false));
        vertexs.RemoveAll((Vector2 a) =>
        {
            return outline.corner.OverlapPoint(a);
        });
        // The loop stops early once every vertex has been covered.
        for (int i=0; i<territory_inside.Count && vertexs.Count > 0; i++)
        {
            vertexs.RemoveAll((Vector2 a) => {
                return territory_inside[i].corner.OverlapPoint(a);
            });
        }

        return (vertexs.Count == 0);
    }


    /// <summary>
    /// Unlike the character check, inside rects are ignored: the whole corner must fit within the
    /// outline, and outside rects pass if they allow the furniture or accept the corner.
    /// </summary>
    public bool IsAvailable(Furniture furniture, Utils.Corner corner)
    {
        foreach (TerritoryRect t in territory_outside)
        {
            if (t.IsAllow(furniture))
            {
                continue;
            }

            if (t.IsAvailable(corner))
            {
                continue;
            }

            return false;
        }

        return (outline.corner.FitIn(corner));
    }

    /// <summary>
    /// Only outside rects are consulted, with no outline or furniture test; with no outside rects
    /// the result is true.
    /// </summary>
    public bool IsAvailable(Utils.Corner corner)
    {
        foreach (TerritoryRect t in territory_outside)
        {
            if (t.IsAvailable(corner)) {
                continue;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Any outside rect containing the point rejects it, with no allow rules applied.
    /// </summary>
    public bool IsAvailablePoint(Vector2 point)
    {
        foreach (TerritoryRect t in territory_outside)
        {
            if (t.OverlapPoint(point))
            {
                return false;
            }
        }

        return true;
    }



    // 座標指定で家具の交差チェック
    public Furniture OverlapFurniture(Utils.Corner corner)
    {
        // Returns the first overlapping furniture in list order, not necessarily the only one.
        for (int i = 0; i < furnitures.Count; i++)
        {
            if (furnitures[i].Overlap(corner))
            {
                return furnitures[i];
            }
        }
        return null;
    }

    public Furniture OverlapFurniture(Furniture furniture)
    {
        for (int i = 0; i < furnitures.Count; i++)
        {
            // The furniture itself is skipped and its region corner is used, so it cannot report
            // overlapping itself.
            if (furnitures[i] != furniture && furnitures[i].Overlap(furniture.region.Corner()))
            {
                return furnitures[i];
            }
        }
        return null;
    }

    // 座標指定で家具の存在チェック
    public Furniture OverlapPointFurniture( Utils.Corner corner, Furniture ignores = null )
    {
        for (int i = 0; i < furnitures.Count; i++)
        {
            if (furnitures[i] != ignores && furnitures[i].Overlap(corner))
            {
                return furnitures[i];
            }
        }
        return null;
    }

    // 座標指定で家具の存在チェック
    public Furniture OverlapPointFurniture(Vector2 point)
    {
        for (int i=0; i<furnitures.Count; i++)
        {
            if (furnitures[i].OverlapPoint(point))
            {
                return furnitures[i];
            }
        }
        return null;
    }

    public void ShutdownLightObject()
    {
        foreach (LightObject l in lightings)
        {
            l.Shutdown();
        }
    }

    public void AddBg(Renderer renderer)
    {
        bg_object.Add(renderer);
        // Appended renderers take the highest background orders; resetting the cache forces
        // renumbering on the next pass.
        prev_bg_oil = -1;
    }

    public void RemoveBg(Renderer renderer)
    {
        bg_object.Remove(renderer);
        prev_bg_oil = -1;
    }

    private void AddShadow(SpriteRenderer shadow)
    {
        shadows.Add(shadow);
        prev_shadow_oil = -1;
    }

    private void RemoveShadow(SpriteRenderer shadow)
    {
        shadows.Remove(shadow);
        prev_shadow_oil = -1;
    }

    public virtual void AddCharacter(Character c)
    {
        characters.Add(c);

        // The character always joins this territory's characters list, but its sort entry and
        // shadow go to the controlling territory when one is set.
        if (oil_control_territory != null)
        {
            oil_control_territory.sort_object.Add(c);
            oil_control_territory.AddShadow(c.shadow);
        }
        else
        {
            sort_object.Add(c);
            AddShadow(c.shadow);
        }
    }

    public virtual void RemoveCharacter(Character c)
    {
        characters.Remove(c);

        if (oil_control_territory != null)
        {
            oil_control_territory.sort_object.Remove(c);
            oil_control_territory.RemoveShadow(c.shadow);
        }
        else
        {
            sort_object.Remove(c);
            RemoveShadow(c.shadow);
        }
    }

    // 家具登録関連
    private void SetRequiredFurniture(Furniture furniture)
    {
         // Only Shower and Bed are tracked, and a piece becomes the manager's required one only
         // when none is registered yet; other types are ignored.
         Furniture f = m.RequiredFurniture(furniture.type);

        if( furniture.type == Furniture.Type.Shower )
        {
            if ( f == null )
            {
                m.SetRequiredFurniture(furniture);
            }
        }
        else if( furniture.type == Furniture.Type.Bed )
        {
            if (f == null)
            {
                m.SetRequiredFurniture(furniture);
            }
        }
    }

    public bool RemoveRequiredFurniture( Furniture furniture )
    {
        // Returns false only when the removed piece is the current required Shower or Bed and no
        // replacement exists in any territory. In every other case, including other types, it
        // returns true, and it never removes the furniture from lists itself.
        Furniture f = m.RequiredFurniture(furniture.type);

        if (furniture.type == Furniture.Type.Shower)
        {
            Furniture fa = null;
            if (f == furniture)
            {
                fa = SearchReplacementFurniture(Furniture.Type.Shower);
                if ( fa == null )
                {
                    return false; //代替で設置しようと思ったシャワーがなかった場合、削除失敗
                }
                m.SetRequiredFurniture(fa);
            }
        }
        else if (furniture.type == Furniture.Type.Bed)
        {
            Furniture fa = null;
            if (f == furniture)
            {
                fa = SearchReplacementFurniture(Furniture.Type.Bed);
                if (fa == null)
                {
                    return false;
                }
                m.SetRequiredFurniture(fa);
            }
        }

        return true;
    }
    
    public Furniture SearchReplacementFurniture( Furniture.Type furniture_type )
    {
        Furniture ret = null;
        // Territories are scanned in the manager's order, and both loops stop at the first
        // furniture of the type that is not the current required one.
        List<Territory> l = m.GetTerritoryList();
        for ( int t=0; t < l.Count && ret == null; t++ )
        {
            List<Furniture> f = l[t].furnitures.FindAll( ( Furniture a ) => 
            {
                return ( a.type == furniture_type );
            } );

            for (int i=0; i < f.Count && ret == null; i++)
            {
                if (f[i] != m.RequiredFurniture(furniture_type))
                {
                    ret = f[i];
                }
            }
        }
        return ret;
    }
    public void AddFurniture(Furniture f)
    {
        furnitures.Add(f);

        // Each sort target is registered as a part, so one piece of furniture can add several sort
        // or carpet entries.
        foreach (FurnitureParts parts in f.sort_targets)
        {
            AddFurnitureParts( f.type, parts);
        }

        foreach (FurnitureParts shadow in f.shadows)
        {
            AddFurnitureShadow(shadow);
        }

        // Carry and MakeoverCarry territories never register required furniture.
        if (   type != Territory.Type.Carry
            && type != Territory.Type.MakeoverCarry
        )
        {
            SetRequiredFurniture(f);
        }
    }

    public void RemoveFurniture(Furniture f)
    {
        // The manager's required furniture is left untouched here; RemoveRequiredFurniture handles
        // that separately.
        furnitures.Remove(f);

        foreach (FurnitureParts parts in f.sort_targets)
        {
            RemoveFurnitureParts( f.type, parts );
        }

        foreach( FurnitureParts shadow in f.shadows )
        {
            RemoveFurnitureShadow(shadow);
        }
    }
    public void AddFurnitureParts( Furniture.Type type, FurnitureParts parts )
    {
        // Forwarding is recursive, so a chain of controlling territories ends at the last one
        // without its own controller.
        if (oil_control_territory != null)
        {
            oil_control_territory.AddFurnitureParts( type, parts);
        }
        else
        {
            if (type == Furniture.Type.Carpet)
            {
                carpet_list.Add(parts);
                // The carpet gets an interim order one above the background's starting order (0
                // when the cache is -1). Resetting prev_bg_oil then forces carpets to be re-sorted
                // and renumbered on the next SetOrderInLayer.
                parts.SetOrderInLayer(prev_bg_oil + 1);
                prev_bg_oil = -1;
            }
            else
            {
                sort_object.Add(parts);
            }
        }
    }

    public void RemoveFurnitureParts(Furniture.Type type, FurnitureParts parts)
    {
        if (oil_control_territory != null)
        {
            oil_control_territory.RemoveFurnitureParts( type, parts );
        }
        else
        {
            if (type == Furniture.Type.Carpet)
            {
                carpet_list.Remove(parts);
            }
            else
            {
                sort_object.Remove(parts);
            }
        }
    }

    public virtual void AddFurnitureShadow(FurnitureParts parts)
    {
        if (oil_control_territory != null)
        {
            // The part's sprite renderer, not the part itself, is what enters the shadow list.
            oil_control_territory.AddShadow( parts.GetSpriteRenderer() );
        }
        else
        {
            AddShadow( parts.GetSpriteRenderer() );
        }
    }

    public virtual void RemoveFurnitureShadow(FurnitureParts parts)
    {
        if (oil_control_territory != null)
        {
            oil_control_territory.RemoveShadow( parts.GetSpriteRenderer() );
        }
        else
        {
            RemoveShadow( parts.GetSpriteRenderer() );
        }
    }

    // 部屋の外にオブジェクトを置く場合に使用.
    // 影用.
    public void AddShadowOutside(SpriteRenderer shadow)
    {
        if (oil_control_territory != null)
        {
            oil_control_territory.AddShadow(shadow);
        }
        else
        {
            AddShadow(shadow);
        }
    }

    public void RemoveShadowOutside(SpriteRenderer shadow)
    {
        if (oil_control_territory != null)
        {
            oil_control_territory.RemoveShadow(shadow);
        }
        else
        {
            RemoveShadow(shadow);
        }
    }

    // 入室許可エリアの外周.
    public Utils.Corner OutlineTerritory()
    {
        return outline.corner;
    }

    // 入室可能エリア
    public List<TerritoryRect> GetTerritoryInside()
    {
        return territory_inside;
    }

    // 昼間にライトを消す
    protected void SetMorning()
    {
        foreach (LightObject l in lightings)
        {
            l.LightDown();
        }
    }

    protected void SetDaytime()
    {
        foreach (LightObject l in lightings)
        {
            l.LightDownImmediate();
        }
    }

    protected void SetNight()
    {
        foreach( LightObject l in lightings)
        {
            l.LightUp();
        }
    }

    public void AddLightObject(List<LightObject> lights)
    {
        foreach( LightObject l in lights )
        {
            lightings.Add(l);
            light_object.Add(l.Renderer());
        }
    }

    public void RemoveLightObject( List<LightObject> lights )
    {
        foreach (LightObject l in lights)
        {
            lightings.Remove(l);
            light_object.Remove(l.Renderer());
        }
    }

    public void SetEnabledLightObject( bool enabled )
    {
        foreach ( LightObject light in lightings )
        {
            light.SetEnabled(enabled);
        }
    }

    public GameObject GetBg()
    {
        // Depends on Init having found a Bg child.
        return bg.gameObject;
    }
    public void ResetTerritoryCorner()
    {
        // Recomputes corners for every rect; only the outline is null-checked.
        foreach (TerritoryRect rect in territory_inside)
        {
            rect.SetCorner();
        }
        foreach (TerritoryRect rect in territory_outside)
        {
            rect.SetCorner();
        }
        if (outline != null)
        {
            outline.SetCorner();
        }
    }

    // ランダムで可能な範囲を取得.
    public bool GetValidArea( ref Utils.Corner corner, bool include_inside = false )
    {
        // Requires SetValidAvailableArea to have run. Random.Range with int bounds excludes the
        // maximum, so with 5 outline areas and 3 inside areas include_inside false picks indices 0
        // to 4 and true picks 0 to 7.
        if (valid_available_area.Count > 0)
        {
            int max = (include_inside) ? valid_available_area.Count : valide_available_inside_index;
            corner = valid_available_area[UnityEngine.Random.Range(0, max)];
            return true;
        }
        return false;
    }

    public void SetValidAvailableArea()
    {
        // The outline is scanned first so its area count can be recorded as the boundary before
        // the inside rects add theirs.
        valid_available_area = new List<Utils.Corner>();
        setValidAvailableArea(outline);
        valide_available_inside_index = valid_available_area.Count;
        foreach (TerritoryRect rect in territory_inside)
        {
            setValidAvailableArea(rect);
        }
    }

    /// <summary>
    /// Greedily fills the rect with rectangles on a 0.01 grid. From pos it widens rightward until a
    /// corner fails IsValidCorner, then deepens downward at that width, then records the rectangle.
    /// Scanning continues while ValidStartPos, which takes pos by ref, accepts the position.
    /// </summary>
    private void setValidAvailableArea( TerritoryRect rect )
    {
        float left = rect.corner.left;
        float start_x = left;

        float top = rect.corner.top;
        float start_y = top;

        Vector2 pos = new Vector2( left, top );

        Utils.Corner c = new Utils.Corner();
        while( ValidStartPos( ref pos, rect ) )
        {

            float chk_x = pos.x + 0.01f;
            float chk_y = pos.y - 0.01f;
            // With left 0, right 0.05 and every test passing, chk_x steps 0.01, 0.02 … and exits
            // at 0.05, giving a width of 0.05.
            while (chk_x < rect.corner.right)
            {
                c.Set(pos.x, chk_x, pos.y, chk_y);
                if (IsValidCorner( c, " --- chk[x] " ) == false)
                {
                    // Stepping back one cell leaves chk_x at the last width that passed; if the
                    // very first test fails, the width collapses to zero.
                    chk_x = Utils.Ceil3rd(chk_x - 0.01f);
                    break;
                }
                chk_x = Utils.Ceil3rd(chk_x + 0.01f);
            }

            while (chk_y > rect.corner.bottom)
            {
                c.Set(pos.x, chk_x, pos.y, chk_y);
                if (IsValidCorner( c, " --- chk[y] " ) == false)
                {
                    // The same step back applies vertically, leaving chk_y at the last passing
                    // depth.
                    chk_y = Utils.Ceil3rd(chk_y + 0.01f);
                    break;
                }
                chk_y = Utils.Ceil3rd(chk_y - 0.01f);
            }

            Vector2 scale = new Vector2(chk_x - pos.x, pos.y - chk_y);
            valid_available_area.Add(new Utils.Corner(pos, new Vector2(0, 1), scale));

            // If the row has room left, the next start begins just past this rectangle. Otherwise
            // pos wraps to the left edge at start_y, and start_y drops 0.01 for the following
            // wrap.
            if (chk_x < rect.corner.right)
            {
                pos.x = chk_x + 0.01f;
            }
            else
            {
                pos.x = rect.corner.left;
                pos.y = start_y;
                start_y = Utils.Ceil3rd(start_y - 0.01f);
            }
        }
    }
    private bool IsValidCorner( Utils.Corner corner, string prefix)
    {
        // A cell is valid when no outside rect rejects it and no furniture overlaps it.
        return (IsAvailable(corner) && OverlapFurniture(corner) == null);
    }

    private bool OverlapPoint(Vector2 point)
    {
        foreach (Utils.Corner c in valid_available_area)
        {
            if (c.OverlapPoint(point))
            {
                return true;
            }
        }
        return false;
    }

    protected int SetOrderInLayer( ref int prev_oil, int order_in_layer, List<Renderer> renderers, int plus_order )
    {
        // When the starting order is unchanged, nothing is rewritten and -1 signals the skip.
        // Otherwise orders are consecutive in list order: start 10 with three renderers and step 1
        // gives 10, 11, 12 and returns 13; with step 0 all get 10 and 10 is returned.
        if (prev_oil != order_in_layer)
        {
            prev_oil = order_in_layer;
            foreach (Renderer b in renderers)
            {
                b.sortingOrder = order_in_layer;
                order_in_layer += plus_order;
            }
            return order_in_layer;
        }
        return -1;
    }

    private int NextOrderInLayer( int prev_order_in_layer, int input_order_in_layer, List<Renderer> renderers )
    {
        // A renumbered list passes its returned next order straight through. A skipped list
        // continues after its last renderer's current order, e.g. 12 gives 13. An empty list keeps
        // the input order.
        if (prev_order_in_layer != -1)
        {
            return prev_order_in_layer;
        }

        if (renderers.Count > 0)
        {
            return renderers[renderers.Count-1].sortingOrder + 1;
        }
        return input_order_in_layer;
    }
    public virtual int SetOrderInLayer(int order_in_layer)
    {
        int next_oil = SetOrderInLayer( ref prev_bg_oil, order_in_layer, bg_object, 1 );
        order_in_layer = NextOrderInLayer( next_oil, order_in_layer, bg_object );

        // 足元オブジェクト
        if (next_oil != -1)
        {
            // Carpets are re-sorted and renumbered only when the background was renumbered;
            // otherwise numbering resumes after the last carpet's LastOrderInLayer.
            carpet_list.Sort(comper);

            for (int i=0; i<carpet_list.Count; i++)
            {
                order_in_layer = carpet_list[i].SetOrderInLayer( order_in_layer );
            }
        }
        else if( carpet_list.Count > 0 )
        {
            order_in_layer = carpet_list[carpet_list.Count-1].LastOrderInLayer() + 1;
        }

        // 影
        next_oil = SetOrderInLayer( ref prev_shadow_oil, order_in_layer, shadows, 0);
        order_in_layer = NextOrderInLayer( next_oil, order_in_layer, shadows );

        // ソートされる可能性がなくもないため、比較処理
        sort_object.Sort(comper);

        // Without bottom-line territories the cutoff is float.MinValue and every sort object is
        // placed here.
        float s_terminal = float.MinValue;

        if (bottom_line_territories.Count > 0)
        {
            s_terminal = bottom_line_territories[0].transform.position.y;
        }

        post_sort_index = 0;

        // make sort object
        for (; post_sort_index < sort_object.Count; post_sort_index++)
        {
            // 作業部屋の影のソート表記
            if (s_terminal > sort_object[post_sort_index].SortTarget())
            {
                break;
            }
            order_in_layer = sort_object[post_sort_index].SetOrderInLayer(order_in_layer);
        }

        // Lights are numbered after whatever sort objects were placed, and the next free order is
        // returned.
        next_oil = SetOrderInLayer( ref prev_light_oil, order_in_layer, light_object, 1 );
        order_in_layer = NextOrderInLayer( next_oil, order_in_layer, light_object );

        return order_in_layer;
    }

    public virtual int SetPostOrderInLayer(Territory territory, int order_in_layer)
    {
        float s_terminal = float.MinValue;

        // Because Init sorted bottom_line_territories by y descending, this finds the highest one
        // below the given territory; its y becomes the next cutoff. With bottom lines at y 2 and 0
        // and a territory at y 2, the cutoff is 0, and if none lies lower every remaining object
        // is placed.
        Territory t = bottom_line_territories.Find((Territory a) => {
            return territory.transform.position.y > a.transform.position.y;
        });
        if (t != null)
        {
            s_terminal = t.transform.position.y;
        }

        // たまると一気に処理
        for(;post_sort_index < sort_object.Count;  post_sort_index++)
        {
            // 同部屋の影のソート表記
            if (s_terminal > sort_object[post_sort_index].SortTarget())
            {
                break;
            }
            order_in_layer = sort_object[post_sort_index].SetOrderInLayer(order_in_layer);
        }
        return order_in_layer;
    }

    public class yComper : IComparer<SortObject>
    {
        /// <summary>
        /// Higher sort targets come first and so receive lower orders; equal targets fall back to
        /// ascending instance id.
        /// </summary>
        public int Compare(SortObject a, SortObject b)
        {
            float ay = a.SortTarget();
            float by = b.SortTarget();
            if (by.CompareTo(ay) != 0)
            {
                return by.CompareTo(ay);
            }
            // y座標が同じだったらスプライトの表示優先順に従ってソートする
            // スプライトの内部IDは大きいほど後から生成されたモノになるので背面になる
            return (a.GetInstanceID() - b.GetInstanceID());
        }
    }
    /// <summary>
    /// A single comparer shared by the carpet and sort-object sorts.
    /// </summary>
    yComper comper = new yComper();

    public void AddSortObject( SortObject obj )
    {
        // Unlike AddCharacter, this adds to this territory's list directly, without forwarding to
        // oil_control_territory.
        sort_object.Add(obj);
    }

    public void RemoveSortObject( SortObject obj )
    {
        sort_object.Remove(obj);
    }

    /// <summary>
    /// None is -1, Normal is 0 and the rest follow consecutively up to Max. Init tests for Shadow,
    /// and AddFurniture tests for Carry and MakeoverCarry.
    /// </summary>
    public enum Type
    {
        None                    = -1,
        // 食堂や、サロンなどの格付けが必要な部屋
        Normal                  = 0,
        // キッチンとデリバリー
        Wagon                   ,
        Delivery                ,
        // 暗くなる部屋 : kitchen
        LightLower              ,
        // 持ち上げ作業可能.
        Carry                   ,
        // 電球ふくめて地上オブジェクト
        WagonUpper              ,
        // 電球を除いた地上オブジェクト
        LightUpper              ,
        // キッチンのWindow
        WagonWindow             ,
        // 一番下のゲートウェイ上オブジェクト
        Outside                 ,
        // 飛行オブジェクト
        Flyer                   ,
        FieldOutside            ,
        WagonCooking            ,
        Shadow                  ,
        Customer                ,
        Background              ,
        AnonymousEnter          ,
        AnonymousExit           ,
        Anonymous               ,
        UI                      ,
        Frame                   ,
        MakeoverBottom          ,
        MakeoverCarry           ,
        MakeoverTop             ,
        MakeoverSpot            ,
        VillaOutside            ,
        VillaHouse              ,
        VillaHouseFront         ,
        VillaPool               ,
        Plate_1                 ,   // ラーメンのトッピング
        Plate_2                 ,   // トッピングの上
        Plate_3                 ,   // 仕上げトッピング
        MakeoverWait            ,
        Beach                   ,   // 海の家のレイヤー.
        Max                     ,
    };

    /// <summary>
    /// The base implementation does nothing.
    /// </summary>
    public virtual void OpenDoor( bool open = true ) { }


    // どの部屋とも紐づいている場合は OpenDoor で部屋の開放を制御するが、
    // ここに記述した SubRoom については、特殊で処理.
    public void CompleteSubRoomOpen( )
    {
        // Delegates entirely to FieldJobs.SetdogSubRoom and leaves this territory's state
        // unchanged.
        FieldJobs.SetdogSubRoom();
    }
}
