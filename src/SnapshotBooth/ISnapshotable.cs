using UnityEngine;

namespace SnapshotBooth
{
	/// <summary>
	/// A card that the SnapshotBooth can photograph: its size in pixels, the transform the booth
	/// places in front of its camera, and Init, which fills the card before the capture.
	/// </summary>
	public interface ISnapshotable
	{
		int GetSnapshotHeight();
		int GetSnapshotWidth();
		Transform GetTransform();
		void Init();
	}
}
