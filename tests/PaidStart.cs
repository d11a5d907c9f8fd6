using System;
using Soomla.Store;
using UnityEngine;

/// <summary>
/// The start program for a test that pays: the test's own Billing.MarkPaid for each market
/// product id given, then the console device (Game.Run starts it when Game.Paid is set).
/// </summary>
public static class PaidStart
{
	public static void Main(string[] productIds)
	{
		Program.Start();
		foreach (string productId in productIds) Billing.MarkPaid(productId);
		new Device(Console.Out).Run(Console.In);
	}
}
