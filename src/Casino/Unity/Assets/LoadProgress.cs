/*
 * Download states, plus a callback type reporting state, percentage and the loaded object.
 */
using System;

namespace Wellezo.Casino.Unity.Assets
{
	public delegate void ProgressCallback(LoadProgress loadProgress, float currentDownloadPercentage, System.Object downloadedObject);

	public enum LoadProgress
	{
		UNLOADED,
		DOWNLOADING,
		FAILED,
		FINISHED
	}
}
