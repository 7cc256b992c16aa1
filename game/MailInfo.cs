/*
 * Holds the inbox and outbox and sends the story emails. In story mode, Start adds the welcome
 * email. STORYFirstTrademark waits storyEmailDelay, registers a trademark, puts its pair of games
 * straight into the store lists, and then emails the details. STORYFirstTakedown sends the
 * congratulation. Both tell the phone through NewEmail. Emails are copies of the inspector
 * templates, so the templates keep their placeholders and their unread flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MailInfo : MonoBehaviour 
{
    #region SINGLETON
    private static MailInfo _inst;
    public static MailInfo Inst { get { return _inst; } }
    #endregion

    #region VARIABLES
    #region UNITY INSPECTOR VARIABLES
    public float storyEmailDelay = 2.0f;

    public Message firstEmail = new Message { from = "Dick inc.", title = "Welcome aboard",
        body = "Welcome to Dick inc.! Our clients own trademarks, and you protect them. Check your mail for new clients, " +
            "look through the iFruit Store for games that use their marks, and send the store a takedown for each one. Good luck!" };
    // {0} is the client, {1} the mark
    public Message firstTrademarkEmail = new Message { from = "Dick inc.", title = "New client: {0}",
        body = "{0} has signed with us. They own the trademark {1}. Find the games in the store that use it without their permission " +
            "and send takedowns. Games made by {0} themselves are fine.\n\nThe marks of all our clients are in your notes." };
    public Message firstTakedownEmail = new Message { from = "Dick inc.", title = "Good work",
        body = "Your first takedown went through. Keep it up! When you're done for the day, turn off your phone and punch out at the clock." };
    #endregion

    #region PUBLIC VARIABLES
    public List<Message> InboxMessages;
    public List<Message> OutboxMessages;
    #endregion
    #endregion

    void Awake()
    {
        // Singleton
        _inst = this;
    }

    void Start()
    {
        if (!GameManager.bEndless)
            InboxMessages.Add(new Message(firstEmail));
    }

    /// <summary>
    /// Counts messages still flagged new; an empty inbox gives 0.
    /// </summary>
    public int GetUnread()
    {
        int numNew = 0;
        foreach (Message message in InboxMessages)
        {
            if (message.bNew)
                numNew++;
        }

        return numNew;
    }

    public IEnumerator STORYFirstTrademark()
    {
        yield return new WaitForSeconds(storyEmailDelay);

        Trademark t = TrademarkInfo.Inst.AddTrademark();
        foreach (Game g in GameInfo.Inst.MakeGames(t))
            Store.Inst.AddToLists(g);

        Message message = new Message(firstTrademarkEmail);
        // The title's {0} gets the company. The body's {0} gets the company and {1} the
        // upper-cased word, so "zap" shows as "ZAP".
        message.title = string.Format(message.title, t.company);
        message.body = string.Format(message.body, t.company, t.word.ToUpper());
        InboxMessages.Add(message);
        Phone.Inst.NewEmail();
    }

    public IEnumerator STORYFirstTakedown()
    {
        yield return new WaitForSeconds(storyEmailDelay);

        // Copied like the others, so repeating the story step doesn't share one message.
        InboxMessages.Add(new Message(firstTakedownEmail));
        Phone.Inst.NewEmail();
    }
}
