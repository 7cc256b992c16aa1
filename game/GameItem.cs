/*
 * A store list row for one game: its title, company and generated icon.
 */
using UnityEngine;

public class GameItem : MonoBehaviour 
{
	#region VARIABLES
	#region UNITY INSPECTOR VARIABLES
	public SpriteText title;
	public SpriteText company;
	public IconGenerator icon;
	#endregion

	#region PUBLIC VARIABLES
	[HideInInspector]
	public Game game;
	#endregion
	#endregion

	public void PopulateInfo(Game g)
	{
		game = g;
		title.Text = g.title;
		company.Text = g.company;
		icon.Generate(g);
	}

	/// <summary>
	/// Needs PopulateInfo first. Passing this icon lets the page copy its look instead of
	/// regenerating it.
	/// </summary>
	public void OpenPage()
	{
		Phone.Inst.GoToGamePage(game, icon);
	}
}
