/*
 * Runs the day cycle and the desk/phone music. Awake zeroes Day, and Start picks endless or story
 * state and begins the first day. StartDay raises Day, clears the takedown counters, adds a random
 * trademark in endless mode, and then refills the store. It starts a new day list, adds GameInfo's
 * games stamped with the new Day, and culls old ones.
 */
using UnityEngine;
using System.Collections;

public class GameManager : MonoBehaviour 
{
    #region SINGLETON
    private static GameManager _inst;
    public static GameManager Inst { get { return _inst; } }
    #endregion

    #region VARIABLES
    #region UNITY INSPECTOR VARIABLES
    public Battery battery;
    public GameObject punchcardPrefab;

    public AudioSource deskMusic;
    public AudioSource phoneMusic;
    public float musicFadeTime = 1.0f;
    #endregion

    #region PUBLIC VARIABLES
    public static bool bEndless;
    public static int Day;
    public static int CorrectTakedownsToday;
    public static int ErroneousTakedownsToday;

    public eStoryState storyState;
    #endregion
    #endregion

    void Awake()
    {
        // Singleton
        _inst = this;
        // Reset here so the first StartDay makes it day 1.
        Day = 0;
    }

    void Start()
    {
        storyState = bEndless ? eStoryState.Endless : eStoryState.Start;
        StartDay();
    }

    public void StartDay()
    {
        Day++;
        CorrectTakedownsToday = 0;
        ErroneousTakedownsToday = 0;

        if (bEndless)
            TrademarkInfo.Inst.AddTrademark((eTrademarkType)Random.Range(0, 4));

        Store.Inst.NewDaysList();
        foreach (Game g in GameInfo.Inst.MakeDaysGames())
            Store.Inst.AddToLists(g);
        Store.Inst.CullOld();
    }

    public void SpawnPunchcard()
    {
        GameObject card = Instantiate(punchcardPrefab) as GameObject;
        card.name = "PunchCard";
    }

    public void CrossFadeMusic(bool bToPhone)
    {
        if (bToPhone)
            StartCoroutine(FadeMusic(deskMusic, phoneMusic));
        else
            StartCoroutine(FadeMusic(phoneMusic, deskMusic));
    }

    #region HELPER FUNCTIONS
    /// <summary>
    /// Linear crossfade over musicFadeTime. With 1 second at t = 0.25, the outgoing volume is 0.75
    /// and the incoming 0.25. The loop stops before t reaches the end, so the final lines set exact
    /// 0 and 1.
    /// </summary>
    IEnumerator FadeMusic(AudioSource fadeOut, AudioSource fadeIn)
    {
        for (float t = 0; t < musicFadeTime; t += Time.deltaTime)
        {
            fadeOut.volume = 1 - t / musicFadeTime;
            fadeIn.volume = t / musicFadeTime;
            yield return null;
        }

        fadeOut.volume = 0;
        fadeIn.volume = 1;
    }
    #endregion
}
