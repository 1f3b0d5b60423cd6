/*
 * Supplies a y-based sorting key, its y position plus an adjustable offset; the base order hooks
 * do nothing, passing the given order through and reporting -1.
 */
using UnityEngine;

public class SortObject : MonoBehaviour
{
    public float    sort_offset;

    public SortObject()
    {
        
    }

    public float SortTarget()
    {
        return transform.position.y + sort_offset;
    }

    public void SetSortOffset( float offset )
    {
        sort_offset = offset;
    }

    public virtual int LastOrderInLayer()
    {
        return -1;
    }

    public virtual int SetOrderInLayer( int order_in_layer )
    {
        return order_in_layer;
    }
}
