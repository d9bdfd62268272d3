using System.Collections;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

// The rules the menu jobs rest on beside the runs: the star total that locks stages, and the
// settings' volumes and the theme's end while a sound is still loading.
public class MenuRulesTests
{
	[Fact]
	public void StageStarsCountOnlyLevelsOneToUnlockedLevel()
	{
		Game game = TestScene.Build();
		Hashtable stage = Utils.Hash("unlockedLevel", "2", "0", Utils.Hash("stars", "3"), "1", Utils.Hash("stars", "3"), "2", Utils.Hash("stars", "1"), "3", Utils.Hash("stars", "3"));
		game.persistence.saveDataToServer("level_data", Utils.Hash("stage_1", stage));
		Assert.Equal(4, Utils.getTotalForStage("stage_1", "stars"));
		Assert.Equal(0, Utils.getTotalForStage("stage_2", "stars"));
	}

	[Fact]
	public void ASoundStillLoadingTakesTheNewVolumesAndCanBeKilled()
	{
		Game game = TestScene.Build();
		game.soundManager = new SoundManager();
		// The sound bundle is not cached here, so the theme stays loading.
		GameObject theme = game.soundManager.playSound("Sounds/goomy_theme.mp3", SoundManager.PlayType.Loop, SoundManager.SoundType.Music, "theme_song");
		GameObject beep = game.soundManager.playLocalSound("company_logo_beep", SoundManager.PlayType.Loop, SoundManager.SoundType.Sound, "logo_beep");
		game.soundManager.soundVolume = 0.5f;
		game.soundManager.liveUpdateSoundVolumes();
		Assert.Equal(0.5f, beep.GetComponent<AudioSource>().volume);

		game.soundManager.killSound(theme);
		Player.Step();
		Assert.True(theme == null);
	}
}
