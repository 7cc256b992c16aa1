using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The end of the day, opened by the punch clock: today's takedowns and the infringing games still up.
/// </summary>
public class ScoreScreen : MonoBehaviour 
{
	#region VARIABLES
	#region UNITY INSPECTOR VARIABLES
	public SpriteText correct;
	public SpriteText erroneous;
	public SpriteText missed;
	#endregion
	#endregion

	void OnEnable()
	{
		List<Game> games = new List<Game>();
		foreach (GameObject item in Store.Inst.all)
		{
			if (item.GetComponent<GameItem>())
				games.Add(item.GetComponent<GameItem>().game);
		}

		correct.Text = "Correct takedowns: " + GameManager.CorrectTakedownsToday;
		erroneous.Text = "Erroneous takedowns: " + GameManager.ErroneousTakedownsToday;
		missed.Text = "Infringing games still up: " + TrademarkInfo.Inst.FindAllViolations(games);
	}

	public void NextDay()
	{
		gameObject.SetActive(false);
		GameManager.Inst.StartDay();
	}
}
