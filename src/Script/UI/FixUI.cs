using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

//--------------------------------------------------------------------------------
// Fits the UI to the screen: objects kept on a side of the screen, objects scaled down from the
// resolution they were laid out for, and callbacks told the screen size when it changes
//--------------------------------------------------------------------------------
public class FixUI : MonoBehaviour
{
	// the resolution the UI is laid out for (portrait)
	public static readonly Vector2 BaseResultion = new Vector2(750f, 1334f);

	public class FixPos
	{
		// 0 left .. 1 right, 0 bottom .. 1 top of the screen; below 0 that axis is left as it is
		public float x;
		public float y;
		public GameObject obj;
		public Camera camera;

		public FixPos(float x, float y, GameObject obj, Camera camera)
		{
			this.x = x;
			this.y = y;
			this.obj = obj;
			this.camera = camera;
		}

		public void Fix()
		{
			Vector3 pos = obj.transform.position;
			Vector3 screen = camera.ScreenToWorldPoint(new Vector2(x * Screen.width, y * Screen.height));
			obj.transform.position = new Vector3(x < 0f ? pos.x : screen.x, y < 0f ? pos.y : screen.y, pos.z);
		}
	}

	private class FixScale
	{
		public Vector2 base_resolution;
		public GameObject obj;
		public Vector3 default_scale;

		// narrower screens than the base show less width: the object shrinks to fit
		public void Fix()
		{
			float rate = Mathf.Min(1f, ((float)Screen.width / Screen.height) / (base_resolution.x / base_resolution.y));
			obj.transform.localScale = default_scale * rate;
		}
	}

	private static List<FixPos> fix_pos = new List<FixPos>();
	private static List<FixScale> fix_scale = new List<FixScale>();
	private static List<UnityAction<Vector2>> callbacks = new List<UnityAction<Vector2>>();

	private Vector2 screen_size;

	public void Init()
	{
		screen_size = ScreenSize();
		Refresh();
	}

	private void Update()
	{
		if(ScreenSize() != screen_size) {
			screen_size = ScreenSize();
			Refresh();
		}
	}

	private static Vector2 ScreenSize()
	{
		return new Vector2(Screen.width, Screen.height);
	}

	public static void AddFixPos(FixPos pos)
	{
		fix_pos.Add(pos);
		pos.Fix();
	}

	public static void RemoveFixPos(FixPos pos)
	{
		fix_pos.Remove(pos);
	}

	public static void AddFixScale(Vector2 base_resolution, GameObject obj)
	{
		FixScale scale = fix_scale.Find(s => s.obj == obj);
		if(scale == null) {
			scale = new FixScale();
			scale.obj = obj;
			scale.default_scale = obj.transform.localScale;
			fix_scale.Add(scale);
		}
		scale.base_resolution = base_resolution;
		scale.Fix();
	}

	public static void RemoveFixScale(Vector2 base_resolution, GameObject obj)
	{
		fix_scale.RemoveAll(s => s.obj == obj && s.base_resolution == base_resolution);
	}

	public static void AddCallbacks(UnityAction<Vector2> callback)
	{
		callbacks.Add(callback);
	}

	// Fits everything again to the current screen (the objects of unloaded scenes are dropped)
	public static void Refresh()
	{
		fix_scale.RemoveAll(s => s.obj == null);
		fix_pos.RemoveAll(p => p.obj == null);
		callbacks.RemoveAll(c => c.Target is Object target && target == null);
		foreach(FixScale scale in fix_scale) {
			scale.Fix();
		}
		foreach(FixPos pos in fix_pos) {
			pos.Fix();
		}
		foreach(UnityAction<Vector2> callback in callbacks.ToArray()) {
			callback(ScreenSize());
		}
	}
}
