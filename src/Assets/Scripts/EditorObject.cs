/*
 * Editor-set Y offset and facing direction for an object shown in the UI.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EditorObject : MonoBehaviour
{
	//UI上にある時のY補正
	public float ui_pos_y;

	//キャラの向き
	public Entity.Dir ui_dir = Entity.Dir.None;
}
