/*
 * Plain serializable record of one generated store game and its day.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Game
{
	#region VARIABLES
	#region PUBLIC VARIABLES
	public string title;
	public string company;
	public List<ePlatform> platforms;
	public List<string> genres;
	public bool bTakenDown;
	public int day;
	#endregion
	#endregion
}
