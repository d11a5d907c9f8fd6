// Stand-in for the on-screen log console asset (Reporter): the game forwards each GUI pass to it,
// and the engine draws no GUI, so there is nothing to draw; the log itself goes to standard output.
using UnityEngine;

public class Reporter : MonoBehaviour
{
	public void OnGUIDraw() { }
}
