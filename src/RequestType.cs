/// <summary>
/// The kind of a Facebook app request, stored as an int in its data. Ask is a request for
/// something; the receiver's popups read the same kind as Receive or Seek. Send delivers it.
/// </summary>
public enum RequestType
{
	Ask = 0,
	Receive = Ask,
	Seek = Ask,
	Send = 1
}

/// <summary>
/// What a Facebook app request is about, stored as an int in its data.
/// </summary>
public enum RequestItem
{
	None,
	Life,
	Coin,
	Hint,
	Invite
}
