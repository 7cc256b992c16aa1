using Xunit;

// The player's scene, started and clicked as a player would, by what a button shows.
public class Play : GameScene
{
    public Play(bool bEndless = false) : base(bEndless)
    {
        Run(3);
    }

    public string Tap(string label)
    {
        Show();
        int i = Labels.FindIndex(l => l == label || l.StartsWith(label + ":") || l.Contains("| " + label + " |"));
        Assert.True(i >= 0, label + " is not on screen:\n" + Show());
        Click(i + 1);
        Run(3);
        return Show();
    }
}
