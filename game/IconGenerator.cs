using UnityEngine;

/// <summary>
/// A game's icon in the store: its first letter on a colour picked from its title and company,
/// so the same game always gets the same icon.
/// </summary>
public class IconGenerator : MonoBehaviour 
{
	#region VARIABLES
	#region UNITY INSPECTOR VARIABLES
	public SpriteText letter;
	public PackedSprite background;
	public Color[] colors = { new Color(0.9f, 0.3f, 0.3f), new Color(0.3f, 0.6f, 0.9f), new Color(0.4f, 0.8f, 0.4f),
		new Color(0.95f, 0.75f, 0.2f), new Color(0.6f, 0.4f, 0.85f), new Color(0.2f, 0.75f, 0.75f) };
	#endregion
	#endregion

	public void Generate(Game game)
	{
		letter.Text = game.title.Substring(0, 1).ToUpper();

		int hash = 0;
		foreach (char c in game.title + game.company)
			hash = (hash * 31 + c) & 0x7fffffff;
		background.Color = colors[hash % colors.Length];
	}

	public void CopyFrom(IconGenerator other)
	{
		letter.Text = other.letter.Text;
		background.Color = other.background.Color;
	}
}
