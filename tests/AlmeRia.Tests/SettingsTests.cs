using System.IO;
using UnityEngine;
using Xunit;

namespace AlmeRia.Tests
{
	// Jobs 29-30: first-time tutorials and the sound settings, kept across launches.
	public class SettingsTests
	{
		private static string TopModal()
		{
			var modals = ModalManager.Instance.modals;
			return modals.Count == 0 ? "" : modals[modals.Count - 1].Type + " " + modals[modals.Count - 1].name;
		}

		[Fact]
		public void TutorialsShowOnceInTheirOrderAndTheProgressIsKeptForTheNextLaunch()
		{
			MenuTests.Serve(FirstTutorials, LaterTutorials);
		}

		private static void FirstTutorials(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			Assert.Empty(ModalManager.Instance.modals); // the sign-in modal held the welcome tutorial back
			GameObject.Find("TopBar").GetComponent<TopBarController>().GoToRaffleCenter();
			Game.Frames(1);
			Assert.Equal("Tutorials WeeklyRaffle(Clone)", TopModal());
			Assert.True(File.Exists(Path.Combine(folder, "Persistent", "TutorialInfo.txt")));
		}

		private static void LaterTutorials(GameServer server, string folder)
		{
			Game.Start(folder, server.Port);
			Assert.Equal("Tutorials Welcome(Clone)", TopModal());
			GameObject.Find("TopBar").GetComponent<TopBarController>().GoToRaffleCenter();
			Game.Frames(1);
			Assert.Equal("RaffleCenter RaffleCenter(Clone)", TopModal());
		}

		[Fact]
		public void MusicAndSoundTurnedOffStayOffOnTheNextLaunch()
		{
			MenuTests.Serve(TurnSoundOff, SoundStaysOff);
		}

		private static AudioSource Theme() { return SoundManager.Instance.GetComponent<AudioSource>(); }

		private static void TurnSoundOff(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			Assert.True(Theme().isPlaying);
			SoundManager.Instance.TurnMusicOnOff();
			SoundManager.Instance.TurnSoundOnOff();
			Assert.False(Theme().isPlaying);
			Assert.Equal(SoundManager.Instance.MusicOff, SoundManager.Instance.MusicToggle.image.sprite);
			Assert.Equal(SoundManager.Instance.SoundOff, SoundManager.Instance.SoundToggle.image.sprite);
		}

		private static void SoundStaysOff(GameServer server, string folder)
		{
			Game.Start(folder, server.Port);
			Assert.False(Player.Instance.Music);
			Assert.False(Player.Instance.SoundEffects);
			Assert.False(Theme().isPlaying);
		}
	}
}
