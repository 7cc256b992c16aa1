/*
 * Builds random words from onset-plus-vowel syllables and one optional ending.
 */
using UnityEngine;

public class NameGenerator
{
	#region VARIABLES
	#region PRIVATE VARIABLES
	static string[] onsets = { "b", "d", "f", "g", "k", "l", "m", "n", "p", "r", "s", "t", "v", "z", "br", "cr", "dr", "gl", "kr", "pl", "st", "tr" };
	static string[] vowels = { "a", "e", "i", "o", "u", "ai", "oo", "ea" };
	/// <summary>
	/// Two empty entries make no ending the likeliest single choice, 2 in 9.
	/// </summary>
	static string[] codas = { "", "", "n", "r", "x", "k", "s", "th", "m" };
	#endregion
	#endregion

	// A made-up word of two or three syllables, capitalised
	public static string GenerateWord()
	{
		string word = string.Empty;
		// Range(2, 4) gives two or three syllables.
		int syllables = Random.Range(2, 4);
		for (int i = 0; i < syllables; ++i)
			word += onsets[Random.Range(0, onsets.Length)] + vowels[Random.Range(0, vowels.Length)];
		word += codas[Random.Range(0, codas.Length)];

		// Only the first letter is upper-cased.
		return word.Substring(0, 1).ToUpper() + word.Substring(1);
	}
}
