/*
 * Drives the coin result screen after a puzzle round. Init looks up the child objects and hides
 * the score and movie button; later calls play animation clips and reveal the buttons. Two
 * counters do the work: coin is the value on screen, and reserved_coin is its target. Update walks
 * coin toward reserved_coin in steps, and it fires a scene reload once the post-collect wait has
 * run out. Watching a video raises the target. Tapping the bag then either skips the count or
 * banks coin into save data and starts a flying-coin effect.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PuzzleResult : MonoBehaviour {

    public const float WAIT_LODINGTIME = 8.0f;

    private GameObject timeup_text;
    private GameObject score_obj;
    private CustomText score;
    private CustomText score_double;
    private ButtonObject coin_bag;
    private ButtonObject movie_button;
    private SpriteRenderer bg;
    private PuzzleManager pm;

    /// <summary>
    /// coin is the value being displayed and banked; reserved_coin is the value it counts toward.
    /// </summary>
    private int coin;
    private int reserved_coin;
    private float elapsed_time;
    /// <summary>
    /// Set to WATCHED_MOVIE after a successful video, and to COUNT_END once the count reaches its
    /// target or is skipped.
    /// </summary>
    private eCoin coin_flag;

    private float wait_lodingtime;
    private bool wait_loading;

    public enum eCoin
    {
        NONE,
        WATCHED_MOVIE,
        COUNT_END,
        MAX
    }

    public void Init(int value, PuzzleManager puzzle)
    {
        pm = puzzle;
        timeup_text = transform.Find("Text").gameObject;

        coin_bag = transform.Find("CoinBag").GetComponent<ButtonObject>();
        coin_bag.Init();
        coin = value;
        // Starting both counters equal keeps UpdateScoreText idle until a video raises the target.
        reserved_coin = coin;
        Field.ButtonDisabled(coin_bag, false);

        movie_button = transform.Find("MovieButton").GetComponent<ButtonObject>();
        movie_button.Init();
        movie_button.gameObject.SetActive(false);

        score_obj = transform.Find("Score").gameObject;
        score = score_obj.transform.Find("text").GetComponent<CustomText>();
        score.Init();

        score_double = movie_button.transform.Find("mark/score/text").GetComponent<CustomText>();
        score_double.Init();
        score_obj.gameObject.SetActive(false);
        bg = transform.Find("Bg").GetComponent<SpriteRenderer>();
        bg.color = new Color(1f, 1f, 1f, 0f);
        coin_flag = eCoin.NONE;
        wait_lodingtime = 0f;
        wait_loading = false;
    }

    void Update()
    {
        UpdateScoreText();
        UpdateWaitLodingTime();
    }

    public void PlayResultAnimation()
    {
        Animation anim = this.GetComponent<Animation>();
        Utils.Play(anim, "SetTimeUp");
    }

    public void SetBg()
    {
        Animation anim = this.GetComponent<Animation>();
        Utils.Play(anim, "SetBg");
    }

    public void SetButton()
    {
        Field.ButtonEnabled(coin_bag);
        // With zero coins there is nothing to double, so the movie button stays hidden.
        if (coin == 0)
        {
            movie_button.gameObject.SetActive(false);
        }
        else
        {
            movie_button.gameObject.SetActive(true);
        }
        score_obj.gameObject.SetActive(true);
        SetScore(coin);
    }

    private void SetScore(int value)
    {
        score.SetText("" + value);
        score_double.SetText("" + value);
    }

    public void GetCoinBag()
    {
        // Zero coins: nothing is banked, and the puzzle scene reloads right away after the start
        // time is saved.
        if (coin == 0)
        {
            Field.ButtonDisabled(coin_bag, false);
            PuzzleManager.ReLoadScene(Loading.Scene.Puzzle, -1);
            pm.data.WaitStartTime();
            pm.data.Save();
            return;
        }
        // A tap while the doubled count is still running only jumps the display to the target; a
        // second tap then banks the full amount.
        if (coin_flag == eCoin.WATCHED_MOVIE)
        {
            ShortCutDoubleAnim();
            return;
        }

        // After a video this banks the doubled value, because the count or the shortcut has
        // already set coin to reserved_coin.
        pm.data.SetCoinCount(pm.data.coin + coin);
        pm.data.WaitStartTime();
        pm.data.Save();
        Field.ButtonDisabled(coin_bag, false);
        movie_button.gameObject.SetActive(false);

        // The doubled payout (COUNT_END) passes 20 instead of 5 to the coin effect.
        int speed = 5;
        if (coin_flag == eCoin.COUNT_END)
        {
            speed = 20;
        }
        // The reload is timed by UpdateWaitLodingTime, not by the effect's finish callback.
        wait_loading = true;

        Color start_color = Color.white;

        Effect effect = Effect.Coin(coin, speed, coin_bag.transform.position, UI.GetUICoin(), start_color);
        effect.SetLayer(LayerMask.NameToLayer("UI"));
        effect.SetOrderInLayer(10000);
        effect.AddFinishCallback(() =>
        {
            UICoin.FinishedEffectCoin(coin);
        }
        );

    }

    public void GetDoubleCoin()
    {
        // Both buttons are locked while the ad plays; PlayVideoFailed turns them back on.
        Field.ButtonDisabled(coin_bag, false);
        movie_button.gameObject.SetActive(false);

        AdManager.PlayVideo(() =>
        {
            PlayedVideo();
        }, () =>
        {
            PlayVideoFailed();
        });
    }

    private void ShortCutDoubleAnim()
    {
        coin_flag = eCoin.COUNT_END;
        coin = reserved_coin;
        score.SetText("" + coin);
    }

    private void PlayedVideo()
    {
        pm.play_video = true;
        Sound.PlaySe(Sound.SeType.Coin_Arrival);
        coin_flag = eCoin.WATCHED_MOVIE;
        // Adds the current coin to the target, so 50 becomes a target of 100 and the display
        // counts up.
        UpdateCoin(coin);
        Field.ButtonEnabled(coin_bag);
        AdManager.LoadVideo();
    }

    private void PlayVideoFailed()
    {
        Utils.Log("MainChange PlayVideoFailed");
        AdManager.LoadVideo();
        Field.ButtonEnabled(coin_bag);
        movie_button.gameObject.SetActive(true);
    }

    private void UpdateCoin(int value)
    {
        reserved_coin += value;
    }

    private const float UpdateLimit = 0.05f;
    /// <summary>
    /// Every 0.05 s moves the shown value by one ChangeValue step and refreshes the score text.
    /// </summary>
    private void UpdateScoreText()
    {
        if (coin != reserved_coin)
        {
            elapsed_time += Time.deltaTime;
            if (elapsed_time >= UpdateLimit)
            {
                coin += ChangeValue();
                if (coin >= reserved_coin)
                {
                    coin_flag = eCoin.COUNT_END;
                }
                score.SetText("" + coin);
                elapsed_time = 0f;
            }
        }
    }

    /// <summary>
    /// The step is a tenth of the remaining gap, truncated, and at least 1 in size, so it never
    /// passes the target. With a gap of 50 the step is 5; with a gap of 9 it is 1. A negative gap
    /// counts down the same way.
    /// </summary>
    private int ChangeValue()
    {
        int value = reserved_coin - coin;
        if (value > 0)
        {
            return (value < 10) ? 1 : (int)(value / 10);
        }
        else if (value < 0)
        {
            return (value > -10) ? -1 : (int)(value / 10);
        }
        return 0;
    }

    /// <summary>
    /// Counts up to WAIT_LODINGTIME (8 s) after coins are banked, then reloads the puzzle scene
    /// once.
    /// </summary>
    private void UpdateWaitLodingTime()
    {
        if (wait_loading)
        {
            wait_lodingtime += Time.deltaTime;
            if (wait_lodingtime >= WAIT_LODINGTIME)
            {
                wait_loading = false;
                PuzzleManager.ReLoadScene(Loading.Scene.Puzzle, -1);
            }
        }
    }
}
