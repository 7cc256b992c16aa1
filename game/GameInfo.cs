/*
 * Generates the store's games at random. MakeDaysGames makes newGamesPerDay games with made-up
 * titles, then a pair per registered trademark from MakeGames: one infringing game and one
 * lookalike that shares the word but is legitimate. MakeGame builds each game from a title word
 * and a company, adds random platforms and genres, and stamps GameManager.Day. Pick and Except do
 * the choosing without repeats on copies, leaving the source lists untouched.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameInfo : MonoBehaviour 
{
    #region SINGLETON
    /// <summary>
    /// Set in Awake; if several instances wake, the last one wins.
    /// </summary>
    private static GameInfo _inst;
    public static GameInfo Inst { get { return _inst; } }
    #endregion

    #region VARIABLES
    #region UNITY INSPECTOR VARIABLES
    public List<string> AllCompanies = new List<string> { "Bitwise Bros", "Pixel Forge", "Hexagon Works", "Lunar Lynx", "Kettle Games", "Red Otter", "Mossy Rock", "Zapcat" };
    public List<string> AllGenres = new List<string> { "Action", "Puzzle", "Racing", "RPG", "Sports", "Strategy" };
    public int newGamesPerDay = 4;
    #endregion
    #endregion

    void Awake()
    {
        // Singleton
        _inst = this;
    }

    // Some unrelated games, and for each registered trademark the games that use its word
    public List<Game> MakeDaysGames()
    {
        List<Game> games = new List<Game>();
        for (int i = 0; i < newGamesPerDay; ++i)
            games.Add(MakeGame(NameGenerator.GenerateWord(), RandomCompany(string.Empty)));

        foreach (Trademark t in TrademarkInfo.Inst.trademarks)
            games.AddRange(MakeGames(t));

        return games;
    }

    // One game that infringes the trademark, and one that uses its word but doesn't
    public List<Game> MakeGames(Trademark t)
    {
        List<Game> games = new List<Game>();

        Game infringing = MakeGame(t.word, RandomCompany(t.company));
        // The infringing game must cover the mark's first platform and genre. A null list means
        // the mark isn't limited, and any value infringes.
        if (t.platforms != null && !infringing.platforms.Contains(t.platforms[0]))
            infringing.platforms.Add(t.platforms[0]);
        if (t.genres != null && !infringing.genres.Contains(t.genres[0]))
            infringing.genres.Add(t.genres[0]);
        games.Add(infringing);

        Game lookalike = MakeGame(t.word, RandomCompany(t.company));
        // Int Range excludes the top, giving 0 to 2. Choice 1 moves the lookalike off the mark's
        // platforms, and 2 moves it off the genres. Otherwise, including when the chosen list is
        // null, it is given to the owner.
        int choice = Random.Range(0, 3);
        // If the mark covers all four platforms, Except leaves none and the lookalike gets an
        // empty platform list.
        if (choice == 1 && t.platforms != null)
            lookalike.platforms = Pick(Except(AllPlatforms(), t.platforms), 1);
        else if (choice == 2 && t.genres != null)
            lookalike.genres = Pick(Except(AllGenres, t.genres), 1);
        else
            lookalike.company = t.company;
        games.Add(lookalike);

        return games;
    }

    #region HELPER FUNCTIONS
    Game MakeGame(string word, string company)
    {
        Game g = new Game();
        if (Random.Range(0, 2) == 0)
            g.title = word + " " + NameGenerator.GenerateWord();
        else
            g.title = NameGenerator.GenerateWord() + " " + word;
        g.company = company;
        // Range(1, 3) gives one or two distinct platforms, and the same goes for genres.
        g.platforms = Pick(AllPlatforms(), Random.Range(1, 3));
        g.genres = Pick(AllGenres, Random.Range(1, 3));
        g.day = GameManager.Day;

        return g;
    }

    string RandomCompany(string notThisOne)
    {
        // Throws on [0] if removing notThisOne leaves no company.
        return Pick(Except(AllCompanies, new string[] { notThisOne }), 1)[0];
    }

    List<ePlatform> AllPlatforms()
    {
        return new List<ePlatform> { ePlatform.Console, ePlatform.Handheld, ePlatform.Mobile, ePlatform.PC };
    }

    static List<T> Except<T>(List<T> all, T[] leaveOut)
    {
        List<T> rest = new List<T>(all);
        // List.Remove drops only the first match of each item.
        foreach (T item in leaveOut)
            rest.Remove(item);

        return rest;
    }

    static List<T> Pick<T>(List<T> from, int count)
    {
        List<T> left = new List<T>(from);
        List<T> picked = new List<T>();
        // The count is capped by what is left. For four platforms and count 2, the first index
        // comes from 0 to 3 and the second from 0 to 2.
        for (int i = 0; i < count && left.Count > 0; ++i)
        {
            int j = Random.Range(0, left.Count);
            picked.Add(left[j]);
            left.RemoveAt(j);
        }

        return picked;
    }
    #endregion
}
