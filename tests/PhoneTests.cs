/*
 * Drives the phone through Play as a player would, tapping buttons by their shown label and
 * checking both the returned screen text and the GameManager, MailInfo and TrademarkInfo
 * singletons. Each test builds a new Play, which replaces the story state left by earlier ones, as
 * the first test shows when it switches to endless mode.
 */
using UnityEngine;
using Xunit;

public class PhoneTests
{
    [Fact]
    public void StoryStartsWithTheFirstEmailAndEndlessKeepsItsState()
    {
        Play story = new Play();
        // A story game starts on day one with only the welcome mail, and the desk lists just the
        // phone.
        Assert.Equal(eStoryState.Start, GameManager.Inst.storyState);
        Assert.Equal("Welcome aboard", Assert.Single(MailInfo.Inst.InboxMessages).title);
        Assert.Equal(1, GameManager.Day);
        Assert.Contains(story.Phone.store.all, item => item.GetComponent<GameItem>() != null);
        Assert.Equal("[1] Phone\n", story.Show());

        // Endless mode skips the story, so it starts in its own state with an empty inbox.
        new Play(true);
        Assert.Equal(eStoryState.Endless, GameManager.Inst.storyState);
        Assert.Empty(MailInfo.Inst.InboxMessages);
    }

    [Fact]
    public void ThePhoneTurnsOnOnlyWithCharge()
    {
        Play play = new Play();
        // With the default battery the phone opens its home screen and switches the music from
        // desk to phone, but there is no Games button before the story reveals the store.
        string home = play.Tap("Phone");
        Assert.Contains("Mail: 1", home);
        Assert.DoesNotContain("Games", home);
        Assert.Equal(1, GameManager.Inst.phoneMusic.volume);
        Assert.Equal(0, GameManager.Inst.deskMusic.volume);
        Assert.True(play.Phone.topBannerObject.activeSelf);

        play = new Play();
        // At zero charge, tapping the phone leaves the desk unchanged and the phone music silent.
        GameManager.Inst.battery.percent = 0;
        Assert.Equal("[1] Phone\n", play.Tap("Phone"));
        Assert.Equal(0, GameManager.Inst.phoneMusic.volume);

        home = new Play(true).Tap("Phone");
        Assert.Contains("Games", home);
        Assert.Contains("Notes", home);
        Assert.Contains("Power", home);
    }

    [Fact]
    public void ScreensChangeAndGoBack()
    {
        Play play = new Play(true);
        play.Tap("Phone");
        Assert.Contains("Inbox", play.Tap("Mail"));
        Assert.Contains("Sent", play.Tap("Sent"));
        Assert.Same(play.Phone.outboxScreen, play.Phone.currentScreen);
        // Back pops the screen stack to the inbox, which offers Back itself because it was reached
        // from home.
        string inbox = play.Tap("Back");
        Assert.Same(play.Phone.inboxScreen, play.Phone.currentScreen);
        Assert.Contains("Back", inbox);
        Assert.Contains("Trademarks", play.Tap("Notes"));
        Assert.Contains("Console", play.Tap("Games"));
        // Home clears the stack of previous screens, and the home screen has no Home button of its
        // own.
        string home = play.Tap("Home");
        Assert.Same(play.Phone.homeScreen, play.Phone.currentScreen);
        Assert.Empty(play.Phone.previousScreens);
        Assert.DoesNotContain("Home", home);
    }

    [Fact]
    public void TheStoryRunsFromTheFirstEmailToTheDaysEnd()
    {
        Play play = new Play();
        play.Tap("Phone");
        string inbox = play.Tap("Mail");
        Assert.Contains("1 New Messages\n", inbox);
        Assert.Contains("Message: D | Welcome aboard | Dick inc.", inbox);
        // An unread row is faded to this gray; after reading, the same message, now in the second
        // row, is white.
        Assert.Equal((Color)new Color32(0xdd, 0xdd, 0xdd, 0xff), play.Phone.inbox.scroll.items[0].GetComponent<InboxItem>().fade.Color);

        string reading = play.Tap("Welcome aboard");
        Assert.Contains("From: Dick inc.\nWelcome to Dick inc.!", reading);
        Assert.False(MailInfo.Inst.InboxMessages[0].bNew);
        // The client mail below expects the same sum except for its middle term, 3 * 16 instead of
        // 16.
        Assert.Equal(10 + 16 + 10 + 16 + 10, play.Phone.readingScreen.GetComponentInChildren<ReadingMessage>().background.transform.localScale.y);

        // Reading the welcome mail registers one trademark and plays the new-email sound; the
        // client mail for that mark is listed above the welcome mail.
        Trademark mark = Assert.Single(TrademarkInfo.Inst.trademarks);
        Assert.Contains(play.Phone.audioClips.newEmail, play.Phone.audio.played);
        inbox = play.Tap("Mail");
        Assert.True(inbox.IndexOf("New client: " + mark.company) < inbox.IndexOf("Welcome aboard"));
        Assert.Equal(Color.white, play.Phone.inbox.scroll.items[1].GetComponent<InboxItem>().fade.Color);
        Assert.Contains("the trademark " + mark.word.ToUpper() + ".", play.Tap("New client: " + mark.company));
        Assert.Equal(eStoryState.StoreRevealed, GameManager.Inst.storyState);
        Assert.Equal(10 + 16 + 10 + 3 * 16 + 10, play.Phone.readingScreen.GetComponentInChildren<ReadingMessage>().background.transform.localScale.y);

        play.Tap("Games");
        // Any game that CheckViolation flags will do for the first takedown.
        Game infringing = StoreTests.Games().Find(g => TrademarkInfo.Inst.CheckViolation(g) != null);
        play.Tap(infringing.title);
        play.Tap("Takedown");
        play.Tap("Send");
        Assert.Equal(eStoryState.FirstTakedown, GameManager.Inst.storyState);
        Assert.Contains("Power", play.Tap("Home"));
        play.Tap("Mail");
        play.Tap("Good work");
        Assert.Equal(eStoryState.FirstDaysEnd, GameManager.Inst.storyState);
    }

    [Fact]
    public void TurningOffClosesThePhoneAndSpawnsThePunchCard()
    {
        Play play = new Play(true);
        play.Tap("Phone");
        Assert.Equal(1.5f, play.Phone.home.emailIcon.transform.localScale.x);
        string desk = play.Tap("Power");
        // Powering off lists a punch card on the desk, spawned as the only Draggable root.
        Assert.Equal("[1] Phone\nPunch card\n", desk);
        Assert.Equal(1, GameManager.Inst.deskMusic.volume);
        Assert.Equal("PunchCard", Host.Roots.Find(root => root.GetComponent<Draggable>() != null).name);
        Assert.False(play.Phone.home.emailIcon.GetComponent<TweenPulse>().bTriggered);
        Assert.Equal(Screen.width / 2, play.PunchClock.transform.position.x);
    }
}
