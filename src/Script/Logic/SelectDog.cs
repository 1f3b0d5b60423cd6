//--------------------------------------------------------------------------------
// The choice of a dog by video (the SelectDog button): the dogs are being selected while the video runs
//--------------------------------------------------------------------------------
public static class SelectDog
{
	private static bool selecting = false;

	public static bool IsSelecting()
	{
		return selecting;
	}

	public static void Select()
	{
		if(!selecting) {
			selecting = true;
			AdManager.PlayVideo(Finished, Finished);
		}
	}

	private static void Finished()
	{
		selecting = false;
	}
}
