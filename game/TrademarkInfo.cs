/*
 * Singleton registry that creates trademarks and tests games against them. Blank fields are filled
 * with a random word, company, platform or genre. Phone.SendEmail calls FindViolation, which
 * records the game in lastCheckedGame. Phone.Send then rechecks that game through the
 * parameterless CheckViolation. A match needs the title to contain the word ignoring case, a
 * different company, and any platform or genre restriction met.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrademarkInfo : MonoBehaviour 
{
	#region VARIABLES
	#region UNITY INSPECTOR VARIABLES
	#endregion
    #region SINGLETON
    private static TrademarkInfo _inst;
    public static TrademarkInfo Inst { get { return _inst; } }
    #endregion
	
	#region PUBLIC VARIABLES
    public List<Trademark> trademarks;
    public Game lastCheckedGame;
	#endregion
	
	#region PRIVATE VARIABLES
	#endregion
	#endregion
	#region MONOBEHAVIOR FUNCTIONS
    void Awake()
    {
        _inst = this;
    }

    void Start()
    {
        // The list is created in Start, so trademarks can only be added after Start has run; any
        // list set in the inspector is replaced.
        trademarks = new List<Trademark>();
    }
	#endregion
	
	#region HELPER FUNCTIONS
    /// <summary>
    /// The short overloads pass string.Empty to mean "generate" and null to mean "no restriction".
    /// </summary>
    public Trademark AddTrademark()
    {
        return AddTrademark(string.Empty, string.Empty, null, null);
    }

    public Trademark AddTrademark(string word)
    {
        return AddTrademark(word, string.Empty, null, null);
    }

    public Trademark AddTrademark(string word, string company)
    {
        return AddTrademark(word, company, null, null);
    }

    public Trademark AddTrademark(ePlatform[] platform)
    {
        return AddTrademark(string.Empty, string.Empty, platform, null);
    }

    public Trademark AddTrademark(string[] genres)
    {
        return AddTrademark(string.Empty, string.Empty, null, genres);
    }

    public Trademark AddTrademark(string word, string company, ePlatform[] platform, string[] genres)
    {
        Trademark t = new Trademark();

        // Only string.Empty triggers generation; any other value is stored as given.
        if (word == string.Empty)
            t.word = NameGenerator.GenerateWord();
        else
            t.word = word;

        if (company == string.Empty)
            t.company = GameInfo.Inst.AllCompanies[Random.Range(0, GameInfo.Inst.AllCompanies.Count)];
        else
            t.company = company;

        t.platforms = platform;
        t.genres = genres;

        trademarks.Add(t);

        return t;
    }

    /// <summary>
    /// Starts from a random word and company with no restrictions. wordAndGenre adds a genre,
    /// wordAndPlatform adds a platform, and All adds both; any other type stays word-only.
    /// </summary>
    public Trademark AddTrademark(eTrademarkType tType)
    {
        Trademark t = AddTrademark();

        switch(tType)
        {
            case eTrademarkType.wordAndGenre:
                t = AddRandomGenre(t);
                break;
            case eTrademarkType.wordAndPlatform:
                t = AddRandomPlatform(t);
                break;
            case eTrademarkType.All:
                t = AddRandomGenre(t);
                t = AddRandomPlatform(t);
                break;
            default:
                break;
        }

        return t;
    }

    public Trademark AddRandomPlatform(Trademark t)
    {
        int iRandPlatforms = Random.Range(1, 5);

        // only 1 for now
        iRandPlatforms = 1;

        t.platforms = new ePlatform[iRandPlatforms];

        List<ePlatform> allP = new List<ePlatform>();
        allP.Add(ePlatform.Console);
        allP.Add(ePlatform.Handheld);
        allP.Add(ePlatform.Mobile);
        allP.Add(ePlatform.PC);

        // Draws without replacement from the four platforms, so a trademark never lists one
        // platform twice.
        for (int i = 0; i < iRandPlatforms; ++i)
        {
            int j = Random.Range(0, allP.Count);
            t.platforms[i] = allP[j];
            allP.RemoveAt(j);
        }

        return t;
    }

    public Trademark AddRandomGenre(Trademark t)
    {
        int iRandGenres = Random.Range(1, 5);

        // only 1 for now
        iRandGenres = 1;

        t.genres = new string[iRandGenres];

        // Works on a copy of AllGenres, so RemoveAt leaves the shared list untouched.
        List<string> allG = new List<string>(GameInfo.Inst.AllGenres);

        for (int i = 0; i < iRandGenres; ++i)
        {
            int j = Random.Range(0, allG.Count);
            t.genres[i] = allG[j];
            allG.RemoveAt(j);
        }

        return t;
    }

    /// <summary>
    /// Counts games not yet taken down that match a trademark. Each check overwrites
    /// lastCheckedGame, which afterwards holds the last game in the list.
    /// </summary>
    public int FindAllViolations(List<Game> games)
    {
        int num = 0;
        foreach (Game g in games)
        {
            if (!g.bTakenDown && CheckViolation(g) != null)
                num++;
        }

        return num;
    }

    /// <summary>
    /// When no trademark matches, a random trademark is returned instead; at least one trademark
    /// must exist.
    /// </summary>
    public Trademark FindViolation(Game game)
    {
        lastCheckedGame = game;
        Trademark rtn = CheckViolation(game);
        if (rtn == null)
            return trademarks[Random.Range(0, trademarks.Count)];

        return rtn;
    }

    public Trademark CheckViolation()
    {
        return CheckViolation(lastCheckedGame);
    }

    /// <summary>
    /// The first matching trademark in list order wins. Example: title "Super Blaster" and word
    /// "blaster" from another company with platforms {Mobile} and no genres match only if the game
    /// lists Mobile. With both arrays set, the game must share at least one platform and at least
    /// one genre.
    /// </summary>
    public Trademark CheckViolation(Game game)
    {
        lastCheckedGame = game;

        foreach (Trademark t in trademarks)
        {
            if (game.title.ToUpper().Contains(t.word.ToUpper()))
            {
                // A word owned by the game's own company never counts, even when it appears in the
                // title.
                if (t.company == game.company) // same companies
                    continue;
                if (t.platforms != null && t.genres != null)
                {
                    foreach (ePlatform p in t.platforms)
                    {
                        if (game.platforms.Contains(p))
                        {
                            foreach (string g in t.genres)
                            {
                                if (game.genres.Contains(g))
                                    return t;
                            }
                        }
                    }
                }
                else if (t.platforms != null)
                {
                    foreach (ePlatform p in t.platforms)
                    {
                        if (game.platforms.Contains(p))
                            return t;
                    }
                }
                else if (t.genres != null)
                {
                    foreach (string g in t.genres)
                    {
                        if (game.genres.Contains(g))
                            return t;
                    }
                }
                else
                    return t;
            }
        }

        return null;
    }


	#endregion
}
