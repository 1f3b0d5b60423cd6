using UnityEngine;
using UnityEngine.Events;

//--------------------------------------------------------------------------------
// A touchable object: the TouchManager sends it the touches that land on its collider
//--------------------------------------------------------------------------------
public class TouchEvent : MonoBehaviour
{
	[System.Serializable]
	public class Param
	{
		// world position of the touch when an event is sent
		public Vector2 pos;
		// values that the owner of the event keeps on it
		public int value1;
		public GameObject value_obj1;
		public object value_obj2;
	}

	public UnityEvent ClickDown = new UnityEvent();
	public UnityEvent ClickMove = new UnityEvent();
	public UnityEvent ClickUp = new UnityEvent();
	// the press will not end as a click (the finger left it, or a drag began)
	public UnityEvent ClickCancel = new UnityEvent();
	public UnityEvent DragStart = new UnityEvent();
	public UnityEvent Drag = new UnityEvent();
	public UnityEvent DragEnd = new UnityEvent();

	public Param param = new Param();

	// takes the drags of the presses on it (and on the TouchEvents above it that do not)
	public bool use_drag = false;

	public void SetEnabled(bool enabled)
	{
		this.enabled = enabled;
		Collider2D collider = GetComponent<Collider2D>();
		if(collider != null) {
			collider.enabled = enabled;
		}
	}

	public bool GetEnabled()
	{
		return enabled;
	}

	public void SetUseDrag(bool use)
	{
		use_drag = use;
	}

	public Vector2 GetColliderSize()
	{
		return GetComponent<BoxCollider2D>().size;
	}

	public Vector2 GetColliderOffset()
	{
		return GetComponent<BoxCollider2D>().offset;
	}
}
