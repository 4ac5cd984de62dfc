/*
 * Loads the saved Archivement, hooks ArchiveData's frame and icon lookups to the resource bundle,
 * and prepares the records with value.Init before anything reads them.
 */
using Lordetra.Archive;
using UnityEngine;

[CreateAssetMenu(fileName = "Archivement")]
public class ArchivementBundle : SaveBundle<Archivement>
{
	public override void Init(string key, string beforeFile)
	{
		base.Init(key, beforeFile);

		ArchiveData.getRankFrame += BundlePackage.resourceBundle.GetArchiveFrame;
		ArchiveData.getIcons += BundlePackage.resourceBundle.GetArchiveSprite;

		value.Init();

		// Totals-based achievements are rechecked without popups so records already earned are
		// counted at startup. The final Save persists any new entries or level-ups.
		value.OnCheck(ARCHIVEMENT.PointRich, false);
		value.OnCheck(ARCHIVEMENT.WJStreamer, false);
		value.OnCheck(ARCHIVEMENT.WJPlayer, false);
		value.OnCheck(ARCHIVEMENT.RhythmGhost, false);
		value.OnCheck(ARCHIVEMENT.RankCollector, false);
		value.OnCheck(ARCHIVEMENT.PerfectPlay, false);
		

		Save();
	}
}
