// Stand-in for the native share sheet (SPShareUtility): each share is recorded, with its texts,
// the picture's size and the device time, in shares.json in the game's data folder (GAME_DATA).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

public static class SPShareUtility
{
	class Share
	{
		public string Kind { get; set; }
		public string Caption { get; set; }
		public string Message { get; set; }
		public int ImageWidth { get; set; }
		public int ImageHeight { get; set; }
		public string Time { get; set; }
	}

	public static void ShareMedia(string caption, string message, Texture2D texture) { Record("media", caption, message, texture); }

	public static void TwitterShare(string status, Texture2D texture) { Record("twitter", null, status, texture); }

	static void Record(string kind, string caption, string message, Texture2D texture)
	{
		string path = Path.Combine(Application.persistentDataPath, "shares.json");
		var shares = File.Exists(path) ? JsonSerializer.Deserialize<List<Share>>(File.ReadAllText(path)) : new List<Share>();
		shares.Add(new Share
		{
			Kind = kind,
			Caption = caption,
			Message = message,
			ImageWidth = texture != null ? texture.width : 0,
			ImageHeight = texture != null ? texture.height : 0,
			Time = DateTime.UtcNow.ToString("o")
		});
		File.WriteAllText(path, JsonSerializer.Serialize(shares, new JsonSerializerOptions { WriteIndented = true }));
		Debug.Log("Shared (" + kind + "): " + (caption != null ? caption + " - " : "") + message);
	}
}
