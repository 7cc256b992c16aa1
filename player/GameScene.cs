// The host's part for the phone game (game/): builds the objects the game scene holds, wires
// each button to the method it calls, runs frames and shows what is on screen. Blank placeholders
// stand in for art and sound.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class GameScene
{
    /// <summary>
    /// Top of the built scene; Show lists only this tree plus any root object that carries a
    /// Draggable, such as cloned punch cards.
    /// </summary>
    public GameObject Root;
    public Phone Phone;
    public GameObject PunchClock;
    /// <summary>
    /// Filled by Show in step with Labels; Click(n) takes Buttons[n - 1], so a number means the
    /// button shown by the latest Show call.
    /// </summary>
    public List<UIButton> Buttons = new List<UIButton>();
    public List<string> Labels = new List<string>();

    /// <summary>
    /// The world is reset, everything is built under an inactive Root and wired up, and only then
    /// is Root switched on, so each component's Awake and OnEnable see finished references.
    /// </summary>
    public GameScene(bool bEndless)
    {
        // Marks every existing root destroyed, clears timers and coroutines and zeroes the clock,
        // so objects from an earlier scene stop getting frames.
        Host.Reset();
        // Set before BuildPhone runs, which reads it to choose whether the bottom banner's Games
        // and Notes buttons start active.
        GameManager.bEndless = bEndless;
        Root = new GameObject("Scene");
        // While Root is inactive, AddComponent does not wake what it adds; SetActive(true) at the
        // end wakes the whole tree at once, each object's components in the order added, then its
        // children.
        Root.SetActive(false);
        GameObject prefabs = new GameObject("Prefabs");
        // Templates live under this separate inactive root: they never wake or get frames, Show
        // skips them and Find cannot reach them; only active clones made from them take part.
        prefabs.SetActive(false);

        Obj("GameInfo", Root).AddComponent<GameInfo>();
        Obj("TrademarkInfo", Root).AddComponent<TrademarkInfo>();
        Obj("MailInfo", Root).AddComponent<MailInfo>();
        BuildPhone(prefabs);

        PunchClock = Obj("PunchClock", Root);
        PunchClock.transform.position = new Vector3(300, -200, 0);
        PunchClock.AddComponent<Collider>();
        PunchClock.AddComponent<AudioSource>();
        PunchClock.AddComponent<SnapToEdge>().bRelative = true;
        PunchClock clock = PunchClock.AddComponent<PunchClock>();
        clock.punchClip = new AudioClip();
        // Built inactive, so the score screen and its Next day button show only after something
        // switches it on.
        clock.scoreScreen = Obj("ScoreScreen", Root, false);
        ScoreScreen score = clock.scoreScreen.AddComponent<ScoreScreen>();
        score.correct = Text("Correct", clock.scoreScreen);
        score.erroneous = Text("Erroneous", clock.scoreScreen);
        score.missed = Text("Missed", clock.scoreScreen);
        // The method is looked up by name when clicked; a name that matches no method makes the
        // click do nothing, as Host.Call then returns null.
        Button("Next day", clock.scoreScreen, score, "NextDay");

        // The Collider and Draggable on the template mean each clone, being a root with a
        // Draggable, is listed by Show and can be the dragged object in Drag.
        GameObject card = Obj("PunchCard", prefabs);
        card.AddComponent<Collider>();
        card.AddComponent<Draggable>();
        Text("Label", card, "Punch card");

        GameObject manager = Obj("GameManager", Root);
        GameManager gm = manager.AddComponent<GameManager>();
        // Needs BuildPhone to have run first, since the battery is created there.
        gm.battery = Phone.topBanner.battery;
        gm.punchcardPrefab = card;
        gm.deskMusic = Obj("DeskMusic", manager).AddComponent<AudioSource>();
        gm.phoneMusic = Obj("PhoneMusic", manager).AddComponent<AudioSource>();
        gm.phoneMusic.volume = 0;

        Root.SetActive(true);
    }

    void BuildPhone(GameObject prefabs)
    {
        GameObject phoneObj = Obj("Phone", Root);
        phoneObj.AddComponent<Collider>();
        phoneObj.AddComponent<AudioSource>();
        Phone = phoneObj.AddComponent<Phone>();
        PhoneButton phoneButton = phoneObj.AddComponent<PhoneButton>();
        phoneButton.grabTime = 0.5f;
        phoneButton.screen = Obj("Glass", phoneObj);
        phoneButton.phoneStart = new AudioClip();
        phoneButton.phoneClose = new AudioClip();
        // The phone object is itself a button calling GrabPhone. While its Collider is enabled,
        // Show prints it as one numbered button whose label joins every text under it, and none of
        // its inner buttons get numbers; they appear once that Collider is disabled.
        UIButton grab = phoneObj.AddComponent<UIButton>();
        grab.target = phoneButton;
        grab.method = "GrabPhone";
        Phone.phoneButton = phoneButton;
        Phone.audioClips.newEmail = new AudioClip();
        Phone.audioClips.emailSent = new AudioClip();

        Phone.topBannerObject = Obj("TopBanner", phoneObj);
        Phone.topBanner.money = Text("Money", Phone.topBannerObject);
        Phone.topBanner.time = Text("Clock", Phone.topBannerObject);
        Phone.topBanner.battery = Obj("Battery", Phone.topBannerObject).AddComponent<Battery>();

        Phone.homeScreen = Obj("HomeScreen", phoneObj);
        Phone.home.emailIcon = Button("Mail", Phone.homeScreen, Phone, "OpenInbox");
        Phone.home.emailIcon.AddComponent<TweenPulse>();
        Phone.mailIconNew = Obj("New", Phone.home.emailIcon);
        Text("Count", Phone.mailIconNew);
        // Games, Notes, Bank and Power on the home screen start inactive in both modes; Bank is a
        // plain object, not a button.
        Phone.home.gamesIcon = Button("Games", Phone.homeScreen, Phone, "OpenGames", false);
        Phone.home.notesIcon = Button("Notes", Phone.homeScreen, Phone, "OpenNotes", false);
        Phone.home.bankIcon = Obj("Bank", Phone.homeScreen, false);
        Phone.home.powerIcon = Button("Power", Phone.homeScreen, Phone, "TurnOff", false);

        Phone.inboxScreen = Obj("InboxScreen", phoneObj);
        Phone.inbox.newMessages = Text("Title", Phone.inboxScreen);
        Button("Sent", Phone.inboxScreen, Phone, "OpenOutbox");
        Phone.inbox.scroll = Obj("List", Phone.inboxScreen).AddComponent<UIScrollList>();
        Phone.inbox.inboxItemPrefab = MessagePrefab("Message", prefabs, false);

        Phone.outboxScreen = Obj("OutboxScreen", phoneObj);
        Text("Title", Phone.outboxScreen, "Sent");
        Phone.outbox.scroll = Obj("List", Phone.outboxScreen).AddComponent<UIScrollList>();
        Phone.outbox.outboxItemPrefab = MessagePrefab("Sent message", prefabs, true);

        Phone.readingScreen = Obj("ReadingScreen", phoneObj);
        Phone.reading.title = Text("Title", Phone.readingScreen);
        Phone.reading.scroll = Obj("List", Phone.readingScreen).AddComponent<UIScrollList>();
        // Placed under the reading list by parenting alone, not through AddItem, so it is not in
        // that list's items and ClearList leaves it in place.
        GameObject readingObj = Obj("Message", Phone.reading.scroll.gameObject);
        ReadingMessage reading = readingObj.AddComponent<ReadingMessage>();
        reading.background = Obj("Background", readingObj).AddComponent<PackedSprite>();
        // The same SpriteText is held both by the reading message and by Phone.reading, so the
        // character size set below through Phone.reading applies to the reading message too.
        reading.fromText = Phone.reading.from = Text("From", readingObj);
        reading.line = Obj("Line", readingObj);
        reading.bodyText = Phone.reading.body = Text("Body", readingObj);
        reading.scroll = Phone.reading.scroll;
        reading.topBuffer = reading.midBuffer = reading.bottomBuffer = 10;
        Phone.reading.from.characterSize = Phone.reading.body.characterSize = 16;

        Phone.sendingScreen = Obj("SendingScreen", phoneObj);
        Phone.sending.title = Text("Title", Phone.sendingScreen);
        Phone.sending.to = Text("To", Phone.sendingScreen);
        Phone.sending.cc = Text("Cc", Phone.sendingScreen);
        Phone.sending.body = Text("Body", Phone.sendingScreen);
        Phone.sending.scroll = Obj("List", Phone.sendingScreen).AddComponent<UIScrollList>();
        Button("Send", Phone.sendingScreen, Phone, "Send");

        Phone.gamesScreen = Obj("GamesScreen", phoneObj);
        Phone.store = Phone.gamesScreen.AddComponent<Store>();
        // Each filter's button calls a Store method whose name is the filter word itself; clicking
        // PC calls Store.PC.
        foreach (string filter in new string[] { "All", "Console", "Handheld", "Mobile", "PC" })
            Button(filter, Phone.gamesScreen, Phone.store, filter);
        Phone.store.scroll = Obj("List", Phone.gamesScreen).AddComponent<UIScrollList>();
        Phone.store.timePrefab = Obj("Day", prefabs);
        // TimeItem keeps a reference to a SpriteText on its own object, so the day text it writes
        // shows with that item.
        Phone.store.timePrefab.AddComponent<TimeItem>().text = Phone.store.timePrefab.AddComponent<SpriteText>();
        Phone.store.gamePrefab = Obj("Game", prefabs);
        GameItem gameItem = Phone.store.gamePrefab.AddComponent<GameItem>();
        gameItem.icon = Icon(Phone.store.gamePrefab);
        gameItem.title = Text("Title", Phone.store.gamePrefab);
        gameItem.company = Text("Company", Phone.store.gamePrefab);
        // The whole game row is a button, so Show gives its icon letter, title and company inside
        // the row's label, in the order those children were added, rather than as separate lines.
        UIButton open = Phone.store.gamePrefab.AddComponent<UIButton>();
        open.target = gameItem;
        open.method = "OpenPage";

        Phone.gamePageScreen = Obj("GamePageScreen", phoneObj);
        GamePage page = Phone.gamePageScreen.AddComponent<GamePage>();
        page.icon = Icon(Phone.gamePageScreen);
        page.title = Text("Title", Phone.gamePageScreen);
        page.company = Text("Company", Phone.gamePageScreen);
        page.platforms = Text("Platforms", Phone.gamePageScreen);
        page.genres = Text("Genres", Phone.gamePageScreen);
        Button("Takedown", Phone.gamePageScreen, page, "SendTakedown");

        Phone.notesScreen = Obj("NotesScreen", phoneObj);
        Text("Title", Phone.notesScreen, "Trademarks");
        Phone.notesScreen.AddComponent<Notes>().list = Text("List", Phone.notesScreen);

        Phone.bottomBannerObject = Obj("BottomBanner", phoneObj);
        Phone.bottomBanner.emailIcon = Button("Mail", Phone.bottomBannerObject, Phone, "OpenInbox");
        Phone.mailIconNewSmall = Obj("New", Phone.bottomBanner.emailIcon);
        Text("Count", Phone.mailIconNewSmall);
        // Unlike their home-screen counterparts, these two start active when bEndless is true.
        Phone.bottomBanner.gamesIcon = Button("Games", Phone.bottomBannerObject, Phone, "OpenGames", GameManager.bEndless);
        Phone.bottomBanner.homeIcon = Button("Home", Phone.bottomBannerObject, Phone, "OpenHome");
        Phone.bottomBanner.notesIcon = Button("Notes", Phone.bottomBannerObject, Phone, "OpenNotes", GameManager.bEndless);
        Phone.bottomBanner.backIcon = Button("Back", Phone.bottomBannerObject, Phone, "BackAScreen");
    }

    /// <summary>
    /// Builds a message row template whose texts are TextMesh rather than SpriteText, which TextOf
    /// also reads. Clicking a clone calls MessageButton.Open, with bOutbox telling sent rows from
    /// inbox rows.
    /// </summary>
    GameObject MessagePrefab(string name, GameObject prefabs, bool bOutbox)
    {
        GameObject item = Obj(name, prefabs);
        InboxItem inboxItem = item.AddComponent<InboxItem>();
        inboxItem.button = item.AddComponent<MessageButton>();
        inboxItem.button.bOutbox = bOutbox;
        UIButton open = item.AddComponent<UIButton>();
        open.target = inboxItem.button;
        open.method = "Open";
        inboxItem.fade = Obj("Fade", item).AddComponent<PackedSprite>();
        inboxItem.iconText = Obj("Icon", item).AddComponent<TextMesh>();
        inboxItem.title = Obj("Title", item).AddComponent<TextMesh>();
        inboxItem.from = Obj("From", item).AddComponent<TextMesh>();
        return item;
    }

    static IconGenerator Icon(GameObject parent)
    {
        GameObject icon = Obj("Icon", parent);
        IconGenerator generator = icon.AddComponent<IconGenerator>();
        generator.letter = Text("Letter", icon);
        generator.background = Obj("Background", icon).AddComponent<PackedSprite>();
        return generator;
    }

    /// <summary>
    /// The new object first registers as a root, then leaves Host.Roots when given a parent.
    /// Components added afterwards wake at once only if the object is then active in hierarchy,
    /// which never holds under the inactive Root during construction.
    /// </summary>
    static GameObject Obj(string name, GameObject parent, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// The default empty text prints nothing, as Show and the button labels skip empty texts.
    /// </summary>
    static SpriteText Text(string name, GameObject parent, string text = "")
    {
        SpriteText spriteText = Obj(name, parent).AddComponent<SpriteText>();
        spriteText.Text = text;
        return spriteText;
    }

    static GameObject Button(string name, GameObject parent, MonoBehaviour target, string method, bool active = true)
    {
        GameObject go = Obj(name, parent, active);
        UIButton button = go.AddComponent<UIButton>();
        button.target = target;
        button.method = method;
        return go;
    }

    #region The host's part
    /// <summary>
    /// Advances game time in frames of a thirtieth of a second; Run(3) steps about 90 frames, so
    /// timers and coroutines due within that span run.
    /// </summary>
    public void Run(float seconds)
    {
        Host.Run(seconds);
    }

    // The active texts in scene order, and the clickable buttons numbered with what they show.
    public string Show()
    {
        StringBuilder screen = new StringBuilder();
        // Cleared first so numbering starts again at 1; numbers from an earlier Show no longer
        // hold.
        Buttons.Clear();
        Labels.Clear();
        // Roots are visited in Host.Roots order, so a punch card cloned later lists after the
        // scene.
        foreach (GameObject root in Host.Roots)
            if (root == Root || root.GetComponent<Draggable>() != null)
                Show(root, screen);
        return screen.ToString();
    }

    void Show(GameObject go, StringBuilder screen)
    {
        // An inactive object hides its whole subtree.
        if (!go.activeInHierarchy)
            return;
        UIButton button = go.GetComponent<UIButton>();
        Collider collider = go.GetComponent<Collider>();
        // A button whose Collider is disabled is treated as a plain object: its own texts print as
        // lines and its children are visited, so buttons inside it can get numbers.
        if (button != null && (collider == null || collider.enabled))
        {
            List<string> texts = new List<string>();
            // Gathers texts depth-first from the button's own object and its active children. For
            // a cloned game row with icon letter A, title B and company C, the label reads Game: A
            // | B | C.
            foreach (Component c in go.GetComponentsInChildren<Component>())
                if (TextOf(c) != "")
                    texts.Add(TextOf(c));
            string label = go.name.Replace("(Clone)", "") + (texts.Count > 0 ? ": " + string.Join(" | ", texts) : "");
            Buttons.Add(button);
            Labels.Add(label);
            // Count after adding gives a number from 1, matching the number - 1 that Click uses.
            screen.AppendLine("[" + Buttons.Count + "] " + label);
            return;
        }
        foreach (Component c in go.GetComponents<Component>())
            if (TextOf(c) != "")
                screen.AppendLine(TextOf(c));
        for (int i = 0; i < go.transform.childCount; ++i)
            Show(go.transform.GetChild(i).gameObject, screen);
    }

    static string TextOf(Component c)
    {
        if (c is SpriteText)
            return ((SpriteText)c).Text;
        if (c is TextMesh)
            return ((TextMesh)c).text;
        return "";
    }

    /// <summary>
    /// number counts from 1 and must lie within the Buttons of the latest Show; Program checks this
    /// before calling.
    /// </summary>
    public void Click(int number)
    {
        Buttons[number - 1].Click();
    }

    // The physics' part: the dragged object enters the other's trigger.
    public bool Drag(string draggedName, string targetName)
    {
        GameObject dragged = Find(draggedName), target = Find(targetName);
        if (dragged == null || target == null)
            return false;
        foreach (Component c in target.GetComponents<Component>())
            Host.Call(c, "OnTriggerEnter", dragged.GetComponent<Collider>());
        return true;
    }

    /// <summary>
    /// Returns the first match in root order, depth-first, so with two objects of the same name the
    /// earlier one wins. An object is only found through its components, so one with none is never
    /// found.
    /// </summary>
    static GameObject Find(string name)
    {
        foreach (Component c in Host.ActiveComponents())
            if (c.gameObject.name == name)
                return c.gameObject;
        return null;
    }
    #endregion
}
