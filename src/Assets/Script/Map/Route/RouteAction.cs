/*
 * Describes how a character stands at a route node: a direction, a pose, a relation id and an
 * offset, plus the node and the root transform used to place it. CharacterPos needs both root and
 * node, which are set through the constructor, SetRoot and SetNode.
 */
using System;
using UnityEngine;

[Serializable]
public class RouteAction
{
    private RouteNode node;
    private Transform root;
    public Entity.Dir dir = Entity.Dir.None;
    public CharacterParts.Pose pose = CharacterParts.Pose.None;
    public int relation_id;
    public Vector2 pos_offset = Vector2.zero;

    public RouteAction() { }
    
    public RouteAction(Transform root, RouteNode node, Entity.Dir dir = Entity.Dir.None, CharacterParts.Pose pose = CharacterParts.Pose.None, int relation_id = 0, Vector2 pos_offset = default(Vector2))
    {
        this.root = root;
        this.node = node;
        this.dir = dir;
        this.pose = pose;
        this.relation_id = relation_id;
        this.pos_offset = pos_offset;
    }

    /// <summary>
    /// Copies the settings of action but takes the given root and node.
    /// </summary>
    public RouteAction(Transform root, RouteNode node, RouteAction action) : this(root, node, action.dir, action.pose, action.relation_id, action.pos_offset) {}

   
    public void SetNode(RouteNode node)
    {
        this.node = node;
    }

    public bool HasRoot()
    {
        return root != null;
    }
    
    public void SetRoot(Transform root)
    {
        this.root = root;
    }

    public Vector2 CharacterPos()
    {
        // Converts the node's world position into root's local space, then adds the offset. A node
        // at local (2, 1) with an offset of (0, 0.5) gives (2, 1.5).
        Vector2 lpos = root.InverseTransformPoint(node.transform.position);
        return lpos + pos_offset;
    }

    public void CopyTo(RouteAction dst)
    {
        // The node and root references are shared with dst, not duplicated.
        dst.node = node;
        dst.root = root;
        dst.dir = dir;
        dst.pose = pose;
        dst.relation_id = relation_id;
        dst.pos_offset = pos_offset;
    }
}
