/*
 * Keeps a three-slot popular food panel tied to the current area's store data. Init finds the
 * contents_N children and their mark renderers, refreshes them, updates the crepe customer UI and
 * starts polling. While running, Update compares today's day of the month with the saved
 * date_popular_food. When that number changes, Update stores it, refreshes the slots, saves and
 * updates the customer UI. UpdatePopularFood only hides the three slots.
 */
using UnityEngine;

public class UIPopular : MonoBehaviour {

    private Manager m;
	private Data.StoreData store;

	public bool running;

    private GameObject[] contents = new GameObject[3];
    private SpriteRenderer[] renderers = new SpriteRenderer[3];

    public void Init ( Manager _m )
    {
        m = _m;
		store = m.data.store_data[(int)m.area];
        for( int i = 0; i < contents.Length; i++ )
		{
            contents[i] = transform.Find("contents_" + i).gameObject;
            renderers[i] = contents[i].transform.Find("mark").GetComponent<SpriteRenderer>();
        }

        UpdatePopularFood();
        UI.UpdateUICreapeCustomer();
        running = true;
    }

    void Update()
    {
        if (running)
        {
            // Only the day of the month is compared, so the same number in another month does not
            // trigger a refresh.
            if (m.data.date_popular_food != System.DateTime.Now.Day)
            {
                m.data.date_popular_food = System.DateTime.Now.Day;
                UpdatePopularFood();
                m.data.Save();
                UI.UpdateUICreapeCustomer();
            }
        }
    }

    private void UpdatePopularFood()
    {
        for (int i = 0; i < 3; i++)
        {
            contents[i].SetActive(false);
            if (i == 1)
            {
                contents[0].SetActive(false);
            }
        }
	}

    /// <summary>
    /// Turns off both the polling flag and the object itself.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        running = enabled;
        gameObject.SetActive(enabled);
    }
}
