/*
 * Checks the store and trademarks on endless or story games. Games and Headers walk
 * Store.Inst.all, which mixes game rows with day header rows, and split them by component so tests
 * can find games by title or check header order. The tests cover daily refresh and culling, the
 * platform filter and its kept scroll position, the takedown flow through to the day's score, and
 * the trademark matching rules on hand-built games.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StoreTests
{
    /// <summary>
    /// Skips header rows, returning games in list order, so index 0 is the newest and the last is
    /// the oldest.
    /// </summary>
    public static List<Game> Games()
    {
        List<Game> games = new List<Game>();
        foreach (GameObject item in Store.Inst.all)
            if (item.GetComponent<GameItem>() != null)
                games.Add(item.GetComponent<GameItem>().game);
        return games;
    }

    static List<string> Headers()
    {
        List<string> headers = new List<string>();
        foreach (GameObject item in Store.Inst.all)
            if (item.GetComponent<TimeItem>() != null)
                headers.Add(item.GetComponent<TimeItem>().text.Text);
        return headers;
    }

    [Fact]
    public void EachDayBringsGamesThatUseTheMarksAndCullsOldOnes()
    {
        new Play(true);
        for (int day = 2; day <= 4; ++day)
        {
            // Set before each StartDay so that the following assert shows the day start resetting
            // the count to zero.
            GameManager.CorrectTakedownsToday = 1;
            GameManager.Inst.StartDay();
            Assert.Equal(day, GameManager.Day);
            Assert.Equal(0, GameManager.CorrectTakedownsToday);
        }
        // After days 2 to 4, only three day headers remain and every game is from those days, so
        // day 1's games have been dropped.
        Assert.Equal(new[] { "Today", "Yesterday", "2 Days Ago" }, Headers());
        Assert.All(Games(), g => Assert.InRange(g.day, 2, 4));
        Assert.Equal(4, TrademarkInfo.Inst.trademarks.Count);
        // Each mark's word appears in at least one infringing game and at least one lookalike that
        // CheckViolation lets through.
        foreach (Trademark t in TrademarkInfo.Inst.trademarks)
        {
            List<Game> usingWord = Games().FindAll(g => g.title.Contains(t.word));
            Assert.Contains(usingWord, g => TrademarkInfo.Inst.CheckViolation(g) == t);
            Assert.Contains(usingWord, g => TrademarkInfo.Inst.CheckViolation(g) == null);
        }
    }

    [Fact]
    public void TheStoreListsFiltersAndOpensGamePages()
    {
        Play play = new Play(true);
        GameManager.Inst.StartDay();
        play.Tap("Phone");
        string store = play.Tap("Games");
        Game newest = Games()[0], oldest = Games()[Games().Count - 1];
        Assert.True(store.IndexOf("Today") < store.IndexOf(newest.title));
        Assert.True(store.IndexOf(newest.title) < store.IndexOf("Yesterday"));
        // Headers and games are interleaved newest first: Today, its games, then Yesterday and
        // older games.
        Assert.True(store.IndexOf("Yesterday") < store.IndexOf(oldest.title));

        // The filter is taken from the newest game's first platform, so the filtered list cannot
        // be empty; the ternary maps it to the store's matching list.
        ePlatform platform = newest.platforms[0];
        List<GameObject> filtered = platform == ePlatform.Console ? Store.Inst.console : platform == ePlatform.Handheld ? Store.Inst.handheld : platform == ePlatform.Mobile ? Store.Inst.mobile : Store.Inst.pc;
        play.Tap(platform.ToString());
        play.Phone.store.scroll.ScrollPosition = 0.5f;
        play.Tap("Home");
        play.Tap("Games");
        // Leaving the store and coming back keeps both the scroll position and the chosen filter
        // list.
        Assert.Equal(0.5f, play.Phone.store.scroll.ScrollPosition);
        Assert.Same(filtered, Store.Inst.currentList);
        Assert.Equal(filtered, play.Phone.store.scroll.items);
        // Holds whenever the filter removed something; it can only keep everything if every game
        // is on that platform.
        Assert.True(filtered.Count < Store.Inst.all.Count || Games().TrueForAll(g => g.platforms.Contains(platform)));
        foreach (GameObject item in filtered)
            Assert.True(item.GetComponent<TimeItem>() != null || item.GetComponent<GameItem>().game.platforms.Contains(platform));

        // Index 1, because index 0 of the filtered list is the Today header that precedes the
        // newest game.
        GameItem first = filtered[1].GetComponent<GameItem>();
        Game game = first.game;
        string page = play.Tap(game.title);
        Assert.Contains(game.title + "\n" + game.company + "\n" + string.Join(", ", game.platforms) + "\n" + string.Join(", ", game.genres) + "\n", page);
        GamePage gamePage = play.Phone.gamePageScreen.GetComponent<GamePage>();
        // The game page copies the list row's icon, whose letter is the title's first character.
        Assert.Equal(first.icon.letter.Text, gamePage.icon.letter.Text);
        Assert.Equal(first.icon.background.Color, gamePage.icon.background.Color);
        Assert.Equal(game.title.Substring(0, 1), gamePage.icon.letter.Text);
    }

    [Fact]
    public void TakedownsAreCountedFiledAndScoredAtTheDaysEnd()
    {
        Play play = new Play(true);
        Trademark mark = TrademarkInfo.Inst.trademarks[0];
        // The infringing game and a lookalike share the mark's word, but only the first one is
        // flagged, so sending a takedown for each yields one correct and one erroneous count.
        Game infringing = Games().Find(g => TrademarkInfo.Inst.CheckViolation(g) == mark);
        Game lookalike = Games().Find(g => g.title.Contains(mark.word) && TrademarkInfo.Inst.CheckViolation(g) == null);
        play.Tap("Phone");
        Assert.Contains(mark.word.ToUpper() + " - " + mark.company, play.Tap("Notes"));
        play.Tap("Games");
        play.Tap(infringing.title);
        string sending = play.Tap("Takedown");
        Assert.Contains("Cease & Desist - " + mark.word + "\nTo: iFruit Store\nCc: " + infringing.company + "\n", sending);
        // Sending returns to the store, which still shows its platform filters.
        Assert.Contains("Console", play.Tap("Send"));
        Assert.True(infringing.bTakenDown);
        Assert.Equal(1, GameManager.CorrectTakedownsToday);
        play.Tap(lookalike.title);
        play.Tap("Takedown");
        play.Tap("Send");
        Assert.Equal(1, GameManager.ErroneousTakedownsToday);

        play.Tap("Mail");
        string outbox = play.Tap("Sent");
        Assert.Contains("Sent message: I | Cease & Desist - " + mark.word + " | iFruit Store", outbox);
        Assert.Contains("To: iFruit Store\n", play.Tap("Sent message: I | Cease & Desist - " + mark.word + " | iFruit Store"));

        play.Tap("Home");
        play.Tap("Power");
        // Counted after both takedowns, since the score reports flagged games not taken down.
        int stillUp = Games().FindAll(g => !g.bTakenDown && TrademarkInfo.Inst.CheckViolation(g) != null).Count;
        // Dragging the card onto the clock replaces the desk with the score screen after one more
        // frame.
        Assert.True(play.Drag("PunchCard", "PunchClock"));
        play.Run(1);
        string score = play.Show();
        Assert.Contains("Correct takedowns: 1\nErroneous takedowns: 1\nInfringing games still up: " + stillUp + "\n", score);
        Assert.DoesNotContain("Punch card", score);
        // Next day advances to day 2 and hides the score screen.
        play.Tap("Next day");
        Assert.Equal(2, GameManager.Day);
        Assert.False(play.PunchClock.GetComponent<PunchClock>().scoreScreen.activeSelf);
    }

    [Fact]
    public void TrademarksRegisterAndViolationsFollowTheirRules()
    {
        new Play();
        TrademarkInfo marks = TrademarkInfo.Inst;
        // With no arguments the word is random and the company is one of the known ones; a word, a
        // platform list or a type fixes just that part, and type All restricts to exactly one
        // platform and one genre.
        Trademark random = marks.AddTrademark();
        Assert.False(string.IsNullOrEmpty(random.word));
        Assert.Contains(random.company, GameInfo.Inst.AllCompanies);
        Assert.Equal("Zap", marks.AddTrademark("Zap").word);
        Assert.Equal(new[] { ePlatform.PC }, marks.AddTrademark(new[] { ePlatform.PC }).platforms);
        Trademark both = marks.AddTrademark(eTrademarkType.All);
        Assert.Single(both.platforms);
        Assert.Single(both.genres);

        // Cleared so that only the four marks below, all owned by Acme, can match.
        marks.trademarks.Clear();
        Trademark word = marks.AddTrademark("Zap", "Acme");
        Trademark platform = marks.AddTrademark("Pow", "Acme", new[] { ePlatform.PC }, null);
        Trademark genre = marks.AddTrademark("Bam", "Acme", null, new[] { "Puzzle" });
        Trademark platformAndGenre = marks.AddTrademark("Kit", "Acme", new[] { ePlatform.PC }, new[] { "Puzzle" });
        // Word match ignores case: ZAP matches Zap. The owner's own games and titles without the
        // word are not violations.
        Assert.Same(word, marks.CheckViolation(Make("Super ZAP", "Other", ePlatform.Console, "Action")));
        Assert.Null(marks.CheckViolation(Make("Super Zap", "Acme", ePlatform.Console, "Action")));
        Assert.Null(marks.CheckViolation(Make("Super Zip", "Other", ePlatform.Console, "Action")));
        // A platform-limited mark needs that platform, a genre-limited one needs that genre, and
        // one limited by both needs both.
        Assert.Null(marks.CheckViolation(Make("Pow Pow", "Other", ePlatform.Console, "Action")));
        Assert.Same(platform, marks.CheckViolation(Make("Pow Pow", "Other", ePlatform.PC, "Action")));
        Assert.Null(marks.CheckViolation(Make("Bam Bam", "Other", ePlatform.PC, "Action")));
        Assert.Same(genre, marks.CheckViolation(Make("Bam Bam", "Other", ePlatform.PC, "Puzzle")));
        Assert.Null(marks.CheckViolation(Make("Kit Kat", "Other", ePlatform.PC, "Action")));
        Assert.Null(marks.CheckViolation(Make("Kit Kat", "Other", ePlatform.Console, "Puzzle")));
        Assert.Same(platformAndGenre, marks.CheckViolation(Make("Kit Kat", "Other", ePlatform.PC, "Puzzle")));
        // FindAllViolations returns a count, here 1, because only the Zap game matches.
        Assert.Equal(1, marks.FindAllViolations(new List<Game> { Make("Zap", "Other", ePlatform.PC, "RPG"), Make("Zip", "Other", ePlatform.PC, "RPG") }));
    }

    /// <summary>
    /// Builds a game with one platform and one genre, enough for CheckViolation.
    /// </summary>
    static Game Make(string title, string company, ePlatform platform, string genre)
    {
        Game game = new Game();
        game.title = title;
        game.company = company;
        game.platforms = new List<ePlatform> { platform };
        game.genres = new List<string> { genre };
        return game;
    }
}
