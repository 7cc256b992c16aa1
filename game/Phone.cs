/*
 * Runs the in-game phone: a singleton that shows one screen GameObject at a time, keeps a back
 * stack of earlier screens, fills the inbox and outbox scroll lists from MailInfo, and composes
 * and sends takedown emails checked by TrademarkInfo. PhoneButton calls TurnOn once its grab
 * animation ends, and TurnOff hands control back to PhoneButton.ClosePhone and GameManager. Every
 * navigation goes through ChangeScreen, which also refreshes the unread badges one frame later.
 * Opening certain messages or sending a correct takedown advances GameManager.Inst.storyState,
 * which starts story coroutines and reveals more home and banner icons.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Phone : MonoBehaviour 
{
    #region SINGLETON
    /// <summary>
    /// Set in Awake, so Inst is null until a Phone has awoken; if several exist, the last Awake
    /// wins.
    /// </summary>
    private static Phone _inst;
    public static Phone Inst { get { return _inst; } }
    #endregion

    #region VARIABLES
    #region UNITY INSPECTOR VARIABLES
    public PhoneButton phoneButton;

    public GameObject topBannerObject;
    public GameObject bottomBannerObject;

    public GameObject mailIconNew;
    public GameObject mailIconNewSmall;

    public GameObject homeScreen;
    public GameObject inboxScreen;
    public GameObject outboxScreen;
    public GameObject readingScreen;
    public GameObject sendingScreen;
    public GameObject gamesScreen;
    public GameObject gamePageScreen;
    public GameObject notesScreen;

    /// <summary>
    /// The one visible screen. It is null until the first ChangeScreen unless assigned in the
    /// inspector, and TurnOff calls SetActive on it, so the phone must have been turned on first.
    /// </summary>
    public GameObject	currentScreen;
	/// <summary>
	/// Back stack with the most recent screen at the end. ChangeScreen removes an earlier copy
	/// before appending, so each screen appears at most once. The sending and game page screens are
	/// never pushed, and going home empties the stack.
	/// </summary>
	public List<GameObject> previousScreens;

    public TopBanner topBanner;
    public BottomBanner bottomBanner;

    public Home home;
    public Inbox inbox;
    public Outbox outbox;
    public Reading reading;
    public Sending sending;

    public Store store;

	public AudioClips audioClips;
    #endregion
    #endregion

    /// <summary>
    /// Every screen and both banners start hidden, so nothing of the phone shows until TurnOn.
    /// </summary>
    void Awake()
    {
        // Singleton
        _inst = this;

        homeScreen.SetActive(false);
        inboxScreen.SetActive(false);
        outboxScreen.SetActive(false);
        readingScreen.SetActive(false);
        sendingScreen.SetActive(false);
		gamesScreen.SetActive (false);
        gamePageScreen.SetActive(false);
        notesScreen.SetActive(false);
        topBannerObject.SetActive(false);
        bottomBannerObject.SetActive(false);
    }

    void FixedUpdate()
    {
        // Twelve-hour clock without a leading zero, for example 9:05, refreshed on every physics
        // step.
        topBanner.time.Text = DateTime.Now.ToString("h:mm");
    }

    /// <summary>
    /// Outside endless mode only the home screen and banners appear here. The games, notes and
    /// power icons are revealed later by STORYRevealStore and Send as the story advances.
    /// </summary>
    public void TurnOn()
    {
        ChangeScreen(homeScreen);
        topBannerObject.SetActive(true);
        bottomBannerObject.SetActive(true);

        if (GameManager.bEndless)
        {
            Debug.Log("ON");
            home.emailIcon.SetActive(true);
            home.gamesIcon.SetActive(true);
            home.notesIcon.SetActive(true);
            home.powerIcon.SetActive(true);

            bottomBanner.emailIcon.SetActive(true);
            bottomBanner.gamesIcon.SetActive(true);
            bottomBanner.notesIcon.SetActive(true);
            
        }
    }

    public void TurnOff()
    {
        // Clears bTriggered on every TweenPulse under the home screen before everything is hidden.
        TweenPulse[] children = homeScreen.GetComponentsInChildren<TweenPulse>();
        foreach (TweenPulse child in children)
            child.bTriggered = false;
        currentScreen.SetActive(false);
        topBannerObject.SetActive(false);
        bottomBannerObject.SetActive(false);
        phoneButton.ClosePhone();
        // The punchcard spawned here is what PunchClock reacts to when it enters the clock's
        // trigger.
        GameManager.Inst.SpawnPunchcard();
    }

    /// <summary>
    /// Trace: from home, opening the inbox pushes home, giving [home]. Opening a message then
    /// pushes the inbox, giving [home, inbox], and the reading screen becomes current.
    /// </summary>
    public void ChangeScreen(GameObject newScreen)
    {
        // Remove current screen
        if (currentScreen != null)
        {
            currentScreen.SetActive(false);
            // Don't add homescreen to previous screens
            if (newScreen == homeScreen)
                previousScreens.Clear();
            // Remove dups
            else if (currentScreen != sendingScreen && currentScreen != gamePageScreen)
            {
                // An earlier copy is removed so the screen moves to the top instead of appearing
                // twice.
                for (int i=0; i < previousScreens.Count; ++i)
                {
                    if (previousScreens[i] == currentScreen)
                    {
                        previousScreens.RemoveAt(i);
                        break;
                    }
                }
                previousScreens.Add(currentScreen);
            }
        }

        currentScreen = newScreen;
        currentScreen.SetActive(true);

        // The back icon is shown on every change; only BackAScreen hides it, once the stack is
        // empty.
        bottomBanner.backIcon.SetActive(true);

        // The inbox list is rebuilt from MailInfo each time that screen is entered.
        if (currentScreen == inboxScreen)
            UpdateInbox();

        if (currentScreen == homeScreen)
            bottomBanner.homeIcon.SetActive(false);
        else
            bottomBanner.homeIcon.SetActive(true);

        // Started as a coroutine, so the badge refresh happens one frame after the switch.
        StartCoroutine(UpdateMailNotification());
    }

    /// <summary>
    /// ChangeScreen pushes the screen being left, so afterwards the target sits somewhere in the
    /// stack with newer entries above it. The target and everything above it are then cut off.
    /// </summary>
    public void BackAScreen()
    {
        if (previousScreens.Count > 0)
        {
            ChangeScreen(previousScreens[previousScreens.Count - 1]);
            // Trace: stack [home, inbox] while reading a message. ChangeScreen(inbox) pushes
            // reading, giving [home, inbox, reading]. IndexOf(inbox) is 1, so removeNum = min(3,
            // 2) = 2, and [home] remains. When the target is home, the stack was already cleared
            // and IndexOf returns -1; the min then caps the count at 0.
            int removeNum = Mathf.Min(previousScreens.Count, previousScreens.Count - previousScreens.IndexOf(currentScreen));
            previousScreens.RemoveRange(previousScreens.Count - removeNum, removeNum);

            if (previousScreens.Count == 0)
            {
                bottomBanner.backIcon.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Reads the unread count one frame after being started. Example: 3 unread shows "3" on both
    /// badges and "3 New Messages" as the inbox heading. At 0, the badges hide and the heading is
    /// "Inbox".
    /// </summary>
    public IEnumerator UpdateMailNotification()
    {
        yield return null;

        int numNew = MailInfo.Inst.GetUnread();

        if (numNew == 0)
        {
            mailIconNew.SetActive(false);
            mailIconNewSmall.SetActive(false);
            inbox.newMessages.Text = "Inbox";
        }
        else
        {
            mailIconNew.SetActive(true);
            mailIconNewSmall.SetActive(true);

            // Badge text is written only when the badge has a SpriteText child.
            if (mailIconNew.GetComponentInChildren<SpriteText>())
                mailIconNew.GetComponentInChildren<SpriteText>().Text = numNew.ToString();
            if (mailIconNewSmall.GetComponentInChildren<SpriteText>())
                mailIconNewSmall.GetComponentInChildren<SpriteText>().Text = numNew.ToString();

            inbox.newMessages.Text = numNew + " New Messages";
        }
    }

    public void OpenHome()
    {
        ChangeScreen(homeScreen);
    }

    public void OpenInbox()
    {
        ChangeScreen(inboxScreen);
    }

    /// <summary>
    /// Rebuilds the inbox scroll list from scratch with new item objects.
    /// </summary>
    public void UpdateInbox()
    {
        inbox.scroll.ClearList(true);

        // Walks backwards so the last message in InboxMessages is listed first. button.num keeps
        // the original index, which OpenInboxMessage receives.
        for (int i = MailInfo.Inst.InboxMessages.Count - 1; i >= 0; i--)
        {
            GameObject itemObj = Instantiate(inbox.inboxItemPrefab) as GameObject;
            InboxItem item = itemObj.GetComponent<InboxItem>();

            item.button.num = i;
            item.title.text = MailInfo.Inst.InboxMessages[i].title;
            // The icon letter is the sender's first character in upper case, so each sender needs
            // at least one character.
            item.iconText.text = MailInfo.Inst.InboxMessages[i].from.Substring(0, 1).ToUpper();
            item.from.text = MailInfo.Inst.InboxMessages[i].from;

            if (MailInfo.Inst.InboxMessages[i].bNew)
            {
                // Unread messages are tinted light grey (0xdd per channel); read ones are plain
                // white.
                item.GetComponentInChildren<UIButton>().Color = new Color32(0xdd, 0xdd, 0xdd, 0xff);
                item.fade.Color = new Color32(0xdd, 0xdd, 0xdd, 0xff);
            }
            else
            {
                item.GetComponentInChildren<UIButton>().Color = Color.white;
                item.fade.Color = Color.white;
            }

            inbox.scroll.AddItem(itemObj);
        }
    }

    /// <summary>
    /// Same newest-first build as UpdateInbox, after the screen switch. The outbox prefab carries
    /// an InboxItem, and its from label shows the recipient.
    /// </summary>
    public void OpenOutbox()
    {
        ChangeScreen(outboxScreen);

        outbox.scroll.ClearList(true);

        for (int i = MailInfo.Inst.OutboxMessages.Count - 1; i >= 0; i--)
        {
            GameObject itemObj = Instantiate(outbox.outboxItemPrefab) as GameObject;
            InboxItem item = itemObj.GetComponent<InboxItem>();

            item.button.num = i;
            item.title.text = MailInfo.Inst.OutboxMessages[i].title;
            item.iconText.text = MailInfo.Inst.OutboxMessages[i].to.Substring(0, 1).ToUpper();
            item.from.text = MailInfo.Inst.OutboxMessages[i].to;

            outbox.scroll.AddItem(itemObj);
        }
    }

    public void OpenSending()
    {
        ChangeScreen(sendingScreen);
    }

    /// <summary>
    /// Fills the reading screen and marks the message read before switching. Story steps: in state
    /// Start, opening any message moves to ReadFirstEmail. Opening index 1 during ReadFirstEmail
    /// reveals the store. Opening index 2 during FirstTakedown ends the first day. The index is the
    /// message's position in InboxMessages.
    /// </summary>
    public void OpenInboxMessage(int index)
    {
        reading.title.Text = MailInfo.Inst.InboxMessages[index].title;
        reading.from.Text = "From: " + MailInfo.Inst.InboxMessages[index].from;
        reading.body.Text = MailInfo.Inst.InboxMessages[index].body;
        MailInfo.Inst.InboxMessages[index].bNew = false;

        ChangeScreen(readingScreen);

        if (GameManager.Inst.storyState == eStoryState.Start)
        {
            GameManager.Inst.storyState = eStoryState.ReadFirstEmail;
            StartCoroutine(MailInfo.Inst.STORYFirstTrademark());
        }
        else if (index == 1 && GameManager.Inst.storyState == eStoryState.ReadFirstEmail)
        {
            GameManager.Inst.storyState = eStoryState.StoreRevealed;
            StartCoroutine(STORYRevealStore());
        }
        else if (index == 2 && GameManager.Inst.storyState == eStoryState.FirstTakedown)
        {
            GameManager.Inst.storyState = eStoryState.FirstDaysEnd;
        }
    }

    /// <summary>
    /// Same as OpenInboxMessage but for sent mail, with a "To: " prefix and no story effects.
    /// </summary>
    public void OpenOutboxMessage(int index)
    {
        reading.title.Text = MailInfo.Inst.OutboxMessages[index].title;
        reading.from.Text = "To: " + MailInfo.Inst.OutboxMessages[index].to;
        reading.body.Text = MailInfo.Inst.OutboxMessages[index].body;

        ChangeScreen(readingScreen);
    }

    public void OpenGames()
    {
        ChangeScreen(gamesScreen);
    }

    public void OpenNotes()
    {
        ChangeScreen(notesScreen);
    }

    public void GoToGamePage(Game game, IconGenerator icon)
    {
        // The screen is switched first, so the page is already active when PopulateInfo fills it.
        ChangeScreen(gamePageScreen);
        gamePageScreen.GetComponent<GamePage>().PopulateInfo(game, icon);
    }

    /// <summary>
    /// FindViolation records the game in lastCheckedGame and returns the matching trademark. When
    /// none matches, it returns a random one, so the letter always names some mark. Send rechecks
    /// the game later to score the takedown.
    /// </summary>
    public void SendEmail(Game game)
    {
        Trademark t = TrademarkInfo.Inst.FindViolation(game);

        sending.title.Text = "Cease & Desist - " + t.word;
        // The "To: " and "Cc: " prefixes are four characters long; Send strips them with
        // Substring(4) to get the recipients.
        sending.to.Text = "To: iFruit Store";
        sending.cc.Text = "Cc: " + game.company;
        sending.body.Text = "Our client " + t.company + " is the owner of " + t.word.ToUpper() + ", in the EU, US and elsewhere. " +
            "The prominent use of our mark by this developer in their title " +
            game.title + " infringes our rights and is likely to lead to consumer confusion and damage to our brand. " +
            "Please remove this app as soon as possible.\n\n" +
            "We look forward to receiving confirmation that the matter has been resolved. Thank you for your immediate attention.\n\nSincerely,\nDick inc.";

        ChangeScreen(sendingScreen);
    }

    /// <summary>
    /// A takedown counts as correct only if lastCheckedGame still violates a trademark. The game is
    /// marked taken down either way.
    /// </summary>
    public void Send()
    {
        if (TrademarkInfo.Inst.CheckViolation() != null)
            GameManager.CorrectTakedownsToday++;
        else
            GameManager.ErroneousTakedownsToday++;

        TrademarkInfo.Inst.lastCheckedGame.bTakenDown = true;

        Message message = new Message();
        message.to = sending.to.Text.Substring(4);
        message.from = "Me";
        message.title = sending.title.Text;
        message.body = sending.body.Text;
        MailInfo.Inst.OutboxMessages.Add(message);

        // The copy constructor duplicates the message, and only the recipient is replaced, so the
        // outbox gets one entry per addressee.
        Message message2 = new Message(message);
        message2.to = sending.cc.Text.Substring(4);
        MailInfo.Inst.OutboxMessages.Add(message2);

        audio.PlayOneShot(audioClips.emailSent);

        // Returns to the games list; the sending screen was never pushed, so Back from there skips
        // it.
        OpenGames();

        // The check runs after the increment, so the first correct send while in StoreRevealed
        // starts the next story step and shows the power icon.
        if (GameManager.CorrectTakedownsToday > 0 && GameManager.Inst.storyState == eStoryState.StoreRevealed)
        {
            GameManager.Inst.storyState = eStoryState.FirstTakedown;
            StartCoroutine(MailInfo.Inst.STORYFirstTakedown());
            home.powerIcon.SetActive(true);
        }
    }

    /// <summary>
    /// Plays the new-mail sound, refreshes the badges, and pops the small mail icon from scale 0 to
    /// 1 over 0.5 s with a spring ease.
    /// </summary>
    public void NewEmail()
    {
        audio.PlayOneShot(audioClips.newEmail);

		StartCoroutine(UpdateMailNotification ());

        mailIconNewSmall.transform.localScale = Vector3.zero;
        iTween.ScaleTo(mailIconNewSmall, iTween.Hash("scale", Vector3.one, "time", .5f, "easetype", iTween.EaseType.spring));
    }

    /// <summary>
    /// After one second, shows the games and notes icons on both the home screen and the bottom
    /// banner. The email icons are left as they are.
    /// </summary>
    public IEnumerator STORYRevealStore()
    {
        yield return new WaitForSeconds(1.0f);

        home.gamesIcon.SetActive(true);
        home.notesIcon.SetActive(true);

        bottomBanner.gamesIcon.SetActive(true);
        bottomBanner.notesIcon.SetActive(true);
    }



	#region HELPER FUNCTIONS
	#endregion
	
    #region CLASS DEFINES
    /// <summary>
    /// The nested serializable classes group inspector references for each part of the phone UI.
    /// </summary>
    [Serializable]
    public class TopBanner
    {
        public SpriteText money;
        public SpriteText time;
        public Battery battery;
    }

    [Serializable]
    public class BottomBanner
    {
        public GameObject emailIcon;
        public GameObject gamesIcon;
        public GameObject homeIcon;
        public GameObject notesIcon;
        public GameObject backIcon;
    }

    [Serializable]
    public class Home
    {
        public GameObject emailIcon;
        public GameObject gamesIcon;
        public GameObject bankIcon;
        public GameObject powerIcon;
        public GameObject notesIcon;
    }

    /// <summary>
    /// newMessages is the inbox heading that UpdateMailNotification rewrites.
    /// </summary>
    [Serializable]
    public class Inbox
    {
        public UIScrollList scroll;
        public GameObject inboxItemPrefab;

        public SpriteText newMessages;
    }

    [Serializable]
    public class Outbox
    {
        public UIScrollList scroll;
        public GameObject outboxItemPrefab;
    }
    
    [Serializable]
    public class Reading
    {
        public UIScrollList scroll;

        public SpriteText title;
        public SpriteText from;
        public SpriteText body;
    }

    /// <summary>
    /// The to and cc texts are read back by Send, which expects their four-character prefixes.
    /// </summary>
    [Serializable]
    public class Sending
    {
        public UIScrollList scroll;

        public SpriteText title;
        public SpriteText to;
        public SpriteText cc;
        public SpriteText body;
    }

    /// <summary>
    /// Both clips play through this object's AudioSource with PlayOneShot.
    /// </summary>
    [Serializable]
    public class AudioClips
    {
        public AudioClip newEmail;
        public AudioClip emailSent;
    }
    #endregion
}
