/*
 * Shows one game's details and copied icon, and sends a takedown email for the last game
 * populated.
 */
using UnityEngine;

public class GamePage : MonoBehaviour 
{
	#region VARIABLES
	#region UNITY INSPECTOR VARIABLES
	public SpriteText title;
	public SpriteText company;
	public SpriteText platforms;
	public SpriteText genres;
	public IconGenerator icon;
	#endregion

	#region PRIVATE VARIABLES
	Game game;
	#endregion
	#endregion

	public void PopulateInfo(Game g, IconGenerator gameIcon)
	{
		game = g;
		title.Text = g.title;
		company.Text = g.company;
		// Enum values join by name, for example "Console, PC".
		platforms.Text = string.Join(", ", g.platforms);
		genres.Text = string.Join(", ", g.genres);
		icon.CopyFrom(gameIcon);
	}

	public void SendTakedown()
	{
		Phone.Inst.SendEmail(game);
	}
}
