// Stand-in for the UnbiasedTime plugin (a clock that resists changes of the device's time): with no
// device to cheat on, its Now is the device's clock.
using System;

public class UnbiasedTime
{
	static UnbiasedTime instance;

	public static UnbiasedTime Instance
	{
		get
		{
			if (instance == null) instance = new UnbiasedTime();
			return instance;
		}
	}

	public DateTime Now() { return DateTime.Now; }
}
