using System;
using Soomla.Store;
using UnityEngine;

/// <summary>
/// Runs in the game's program when a test asks for it (DOTNET_STARTUP_HOOKS, set by Game.MarkPaid):
/// once the engine has started, it marks paid the market products named in its setting, so only
/// the test's own call makes those purchases succeed.
/// </summary>
internal static class StartupHook
{
	public static void Initialize()
	{
		string paid = Environment.GetEnvironmentVariable(PaidHook.Setting);
		if (string.IsNullOrEmpty(paid)) return;
		Engine.OnReset += () =>
		{
			foreach (var productId in paid.Split(',')) Billing.MarkPaid(productId);
		};
	}
}

static class PaidHook
{
	public const string Setting = "GAME_TEST_PAID";
}
