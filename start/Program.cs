using System;
using UnityEngine;

/// <summary>
/// Starts the game: the scenes and prefabs are registered, scene 0 (the splash) is loaded, and the
/// console device runs until quit or the end of input.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		Start();
		new Device(Console.Out).Run(Console.In);
	}

	/// <summary>A fresh world with the game's scenes and prefabs, scene 0 loaded.</summary>
	public static void Start()
	{
		Engine.Reset();
		Prefabs.Register();
		Engine.RegisterScene(0, "Splash", SplashScene.Build);
		Engine.RegisterScene(1, "Game", GameScene.Build);
		Engine.LoadScene(0);
	}
}
