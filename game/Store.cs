/*
 * Holds the store's game listings in five lists that share the same item objects: all, plus one
 * per platform. Each list also holds time separator items marking days. NewDaysList puts a new
 * separator at index 0 of every list, and AddToLists inserts games at index 1, just below it.
 * CullOld removes old games. The filter methods hide the old list's items and feed the chosen list
 * to the scroll. OnEnable reapplies the active filter and restores the scroll position saved in
 * OnDisable.
 */
using UnityEngine;
using System.Collections.Generic;

public class Store : MonoBehaviour 
{
    #region SINGLETON
    private static Store _inst;
    /// <summary>
    /// If Awake has not run yet, Inst falls back to the reference held by Phone.
    /// </summary>
    public static Store Inst { get { if (_inst == null) _inst = Phone.Inst.store; return _inst; } }
    #endregion

    #region VARIABLES
    #region UNITY INSPECTOR VARIABLES
    public UIScrollList scroll;
    public GameObject gamePrefab;
    public GameObject timePrefab;

    /// <summary>
    /// A game item can be in several lists at once; each platform list is a subset of all plus the
    /// same separators.
    /// </summary>
    public List<GameObject> all;
    public List<GameObject> console;
    public List<GameObject> mobile;
    public List<GameObject> handheld;
    public List<GameObject> pc;
    #endregion

    #region PUBLIC VARIABLES
    /// <summary>
    /// Compared by reference in OnEnable to decide which filter to reapply.
    /// </summary>
    [HideInInspector]
    public List<GameObject> currentList;
    #endregion

    #region PRIVATE VARIABLES
    float currentScrollPos;
    #endregion
    #endregion

    #region HELPER FUNCTIONS
    public void Awake()
    {
        _inst = this;
		currentList = all;
    }

    public void OnEnable()
    {
        if (currentList == all)
            All();
        else if (currentList == console)
            Console();
        else if (currentList == handheld)
            Handheld();
        else if (currentList == mobile)
            Mobile();
        else if (currentList == pc)
            PC();

        scroll.ScrollPosition = currentScrollPos;
    }

    /// <summary>
    /// Starts a day: resets the filter and scroll position and adds a separator to every list, then
    /// relabels the separators from oldest to newest.
    /// </summary>
    public void NewDaysList()
    {
        currentScrollPos = 0;
        currentList = all;

        GameObject timePostItem = Instantiate(timePrefab) as GameObject;
        all.Insert(0, timePostItem);
        console.Insert(0, timePostItem);
        mobile.Insert(0, timePostItem);
        handheld.Insert(0, timePostItem);
        pc.Insert(0, timePostItem);
        timePostItem.SetActive(false);

        // Example: on day 5 the counter starts at 4. The oldest separator is destroyed, and the
        // next three become "2 Days Ago", "Yesterday" and "Today". On day 1 only the new one
        // exists and reads "Today".
        int timeCounter = Mathf.Min(4, GameManager.Day);
        for (int i = all.Count - 1; i >= 0; i--)
        {
            GameObject item = all[i];
            if (item.GetComponent<TimeItem>())
            {
                if (timeCounter <= 3)
                    item.GetComponent<TimeItem>().text.Text = GetDayString(timeCounter);
                else
                {

                    if (console.Contains(item))
                        console.Remove(item);
                    if (handheld.Contains(item))
                        handheld.Remove(item);
                    if (mobile.Contains(item))
                        mobile.Remove(item);
                    if (pc.Contains(item))
                        pc.Remove(item);
                    all.Remove(item);

                    Destroy(item);
                }

                timeCounter--;
            }
        }

        // The scroll is emptied without touching the lists; the next filter call refills it.
        scroll.ClearList(false);
    }

    /// <summary>
    /// Inserting at index 1 keeps the newest game just under the top separator, so NewDaysList must
    /// already have given each list an index 0.
    /// </summary>
    public void AddToLists(Game g)
    {
        if (all == null) // first time
        {
            all = new List<GameObject>();
            console = new List<GameObject>();
            mobile = new List<GameObject>();
            handheld = new List<GameObject>();
            pc = new List<GameObject>();
        }

        GameObject item = Instantiate(gamePrefab) as GameObject;
        item.GetComponent<GameItem>().PopulateInfo(g);
        all.Insert(1, item);

        if (g.platforms.Contains(ePlatform.Console))
            console.Insert(1, item);
        if (g.platforms.Contains(ePlatform.Mobile))
            mobile.Insert(1, item);
        if (g.platforms.Contains(ePlatform.Handheld))
            handheld.Insert(1, item);
        if (g.platforms.Contains(ePlatform.PC))
            pc.Insert(1, item);
    }

    /// <summary>
    /// Removes games more than two days old from every list and destroys them. Example: on day 5,
    /// games from days 1 and 2 go, and days 3 to 5 stay. Separators have no GameItem and are kept.
    /// </summary>
    public void CullOld()
    {
        for (int i = all.Count - 1; i >= 0; i--)
        {
            GameObject item = all[i];
            if (item.GetComponent<GameItem>() &&
                item.GetComponent<GameItem>().game.day < GameManager.Day - 2)
            {
                if (console.Contains(item))
                    console.Remove(item);
                if (handheld.Contains(item))
                    handheld.Remove(item);
                if (mobile.Contains(item))
                    mobile.Remove(item);
                if (pc.Contains(item))
                    pc.Remove(item);
                all.Remove(item);

                Destroy(item);
            }
        }

        scroll.ClearList(false);
    }

    /// <summary>
    /// Each filter hides every item of the current list, then activates and adds each item of the
    /// new list. Items in both lists end up active.
    /// </summary>
    public void All()
    {
        scroll.ClearList(false);

        foreach (GameObject item in currentList)
            item.SetActive(false);

        currentList = all;

        foreach (GameObject allItem in all)
        {
            allItem.SetActive(true);
            scroll.AddItem(allItem);
        }
    }

    /// <summary>
    /// Same pattern as All, for the console list.
    /// </summary>
    public void Console()
    {
        scroll.ClearList(false);

        foreach (GameObject item in currentList)
            item.SetActive(false);

        currentList = console;

        foreach (GameObject consoleItem in console)
        {
            consoleItem.SetActive(true);
            scroll.AddItem(consoleItem);
        }
    }

    /// <summary>
    /// Same pattern, for the handheld list.
    /// </summary>
    public void Handheld()
    {
        scroll.ClearList(false);

        foreach (GameObject item in currentList)
            item.SetActive(false);

        currentList = handheld;

        foreach (GameObject handheldItem in handheld)
        {
            handheldItem.SetActive(true);
            scroll.AddItem(handheldItem);
        }
    }

    /// <summary>
    /// Same pattern, for the mobile list.
    /// </summary>
    public void Mobile()
    {
        scroll.ClearList(false);

        foreach (GameObject item in currentList)
            item.SetActive(false);

        currentList = mobile;

        foreach (GameObject mobileItem in mobile)
        {
            mobileItem.SetActive(true);
            scroll.AddItem(mobileItem);
        }
    }

    /// <summary>
    /// Same pattern, for the PC list.
    /// </summary>
    public void PC()
    {
        scroll.ClearList(false);

        foreach (GameObject item in currentList)
            item.SetActive(false);

        currentList = pc;

        foreach (GameObject pcItem in pc)
        {
            pcItem.SetActive(true);
            scroll.AddItem(pcItem);
        }
    }

    /// <summary>
    /// 1 is "Today", 2 "Yesterday", 3 "2 Days Ago"; any other number, zero or negative included,
    /// gives "Older".
    /// </summary>
    string GetDayString(int day)
    {
        if (day == 1)
            return "Today";
        else if (day == 2)
            return "Yesterday";
        else if (day == 3)
            return "2 Days Ago";
        else
            return "Older";
    }

    /// <summary>
    /// Saves the scroll position so OnEnable can restore it.
    /// </summary>
    void OnDisable()
    {
        currentScrollPos = scroll.ScrollPosition;
    }

    #endregion
}
