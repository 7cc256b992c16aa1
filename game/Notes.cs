using UnityEngine;

/// <summary>
/// The notes screen: the registered trademarks, with their owners and what they cover.
/// </summary>
public class Notes : MonoBehaviour 
{
	#region VARIABLES
	#region UNITY INSPECTOR VARIABLES
	public SpriteText list;
	#endregion
	#endregion

	void OnEnable()
	{
		list.Text = string.Empty;
		foreach (Trademark t in TrademarkInfo.Inst.trademarks)
		{
			list.Text += t.word.ToUpper() + " - " + t.company;
			if (t.platforms != null)
				list.Text += " - " + string.Join(", ", t.platforms);
			if (t.genres != null)
				list.Text += " - " + string.Join(", ", t.genres);
			list.Text += "\n";
		}
	}
}
