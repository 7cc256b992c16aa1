using System;
public enum ePlatform
{
	Console, Handheld, Mobile, PC,
}
public enum eStoryState
{
	/// <summary>
	/// Declared first, so Endless has value zero and is the type's default.
	/// </summary>
	Endless,
	Start,
	ReadFirstEmail,
	StoreRevealed,
	FirstTakedown,
	FirstDaysEnd,
}

public enum eTrademarkType
{
	wordOnly,
	wordAndPlatform,
	wordAndGenre,
	All,
}
