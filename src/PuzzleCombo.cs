/*
 * Shows a combo count with two digit sprites: values under 10 use only the right digit, and larger
 * values split into tens and ones with their own positions. EndCombAnim removes the whole object.
 */
using UnityEngine;

public class PuzzleCombo : MonoBehaviour {

	const float ONE_POS_RIGHT_X = 0.28f;
	const float TENS_POS_RIGHT_X = 0.24f;
	const float TENS_POS_LEFT_X = 0.21f;
	const float POS_Y = -0.05f;

	private SpriteRenderer right_number;
	private SpriteRenderer left_number;
	
	private int combo = 0;

	public void Init(int value) {

		right_number = transform.Find("right").GetComponent<SpriteRenderer> ();
		left_number = transform.Find("left").GetComponent<SpriteRenderer> ();

		combo = value;

		// For two digits the left sprite shows combo/10 and the right combo%10, e.g. 37 gives 3
		// and 7.
		if (combo < 10) {
			left_number.gameObject.SetActive(false);
			Utils.SetPosition(right_number.transform, new Vector2 (ONE_POS_RIGHT_X, POS_Y));
			right_number.sprite = SpriteCommon.GetPuzzleCombo(combo);
		} else {
			Utils.SetPosition(left_number.transform, new Vector2 (TENS_POS_LEFT_X, POS_Y));
			Utils.SetPosition(right_number.transform, new Vector2 (TENS_POS_RIGHT_X, POS_Y));
			right_number.sprite = SpriteCommon.GetPuzzleCombo(combo % 10);
			left_number.sprite = SpriteCommon.GetPuzzleCombo(combo / 10);
		}
	}

	public void EndCombAnim() {
		Destroy (gameObject);
	}
}
