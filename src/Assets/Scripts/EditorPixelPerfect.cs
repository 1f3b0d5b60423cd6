/*
 * Declares an empty component that Unity also runs while editing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EditorPixelPerfect : MonoBehaviour
{
}
