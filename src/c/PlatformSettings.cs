using UnityEngine;

namespace c
{
	/// <summary>
	/// A setting is on when the program is started with its name among the arguments. pS drops the
	/// DIGA data instead of sending it.
	/// </summary>
	public enum PlatformSettings
	{
		MemoryLogging,
		pS
	}

	/// <summary>
	/// A script that loads assets from the bundles.
	/// </summary>
	public abstract class cj : MonoBehaviour
	{
	}
}
