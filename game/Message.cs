/*
 * Serializable email: sender, recipient, title, body and unread flag, which starts true. The copy
 * constructor duplicates each field.
 */
using System;

[Serializable]
public class Message
{
	#region VARIABLES
	#region PUBLIC VARIABLES
	public string to;
	public string from;
	public string title;
	public string body;
	public bool bNew = true;
	#endregion
	#endregion

	public Message()
	{
	}

	public Message(Message other)
	{
		to = other.to;
		from = other.from;
		title = other.title;
		body = other.body;
		bNew = other.bNew;
	}
}
