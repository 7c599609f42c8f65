/*
 * Checks that first-time tutorials and sound settings survive into a later launch. Each Fact gives
 * Launch.Serve two steps: the first starts as a new guest and changes state, and the second uses
 * Game.Start on the folder to see what was kept. TopModal names the last entry of
 * ModalManager.modals by type and object name, or gives an empty string when no modal is open.
 */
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
			// The "(Clone)" in the names asserted below is the suffix Unity gives instantiated
			// objects.
			return modals.Count == 0 ? "" : modals[modals.Count - 1].Type + " " + modals[modals.Count - 1].name;
		}

		[Fact]
		public void TutorialsShowOnceInTheirOrderAndTheProgressIsKeptForTheNextLaunch()
		{
			Launch.Serve(FirstTutorials, LaterTutorials);
		}

		private static void FirstTutorials(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			Assert.Empty(ModalManager.Instance.modals); // the sign-in modal held the welcome tutorial back
			// the first tap's tutorial holds up the tap meter, and gives it back when it closes
			var meter = Main.Instance.PrizeScroller.TapsMeter.transform;
			// The meter's own parent, kept to check that it comes back.
			var home = meter.parent;
			TapButtonController.Instance.PlayerTapped();
			Game.Until(() => TopModal() == "Tutorials FirstTap(Clone)", "the first tap's tutorial");
			// While the tutorial is open, the meter sits under it.
			Assert.Equal(ModalManager.Instance.modals[0].transform, meter.parent);
			ModalManager.Instance.modals[0].CloseButtonPressed();
			Assert.Equal(home, meter.parent);
			GameObject.Find("TopBar").GetComponent<TopBarController>().GoToRaffleCenter();
			Game.Frames(1);
			// A first visit to the Raffle Center shows its tutorial instead.
			Assert.Equal("Tutorials WeeklyRaffle(Clone)", TopModal());
		}

		private static void LaterTutorials(GameServer server, string folder)
		{
			Game.Start(folder, server.Port);
			// The welcome tutorial held back on the first launch shows now, and the raffle
			// tutorial seen then is skipped.
			Assert.Equal("Tutorials Welcome(Clone)", TopModal());
			GameObject.Find("TopBar").GetComponent<TopBarController>().GoToRaffleCenter();
			Game.Frames(1);
			Assert.Equal("RaffleCenter RaffleCenter(Clone)", TopModal());
		}

		[Fact]
		public void MusicAndSoundSettingsAreKeptForTheNextLaunch()
		{
			Launch.Serve(ToggleSound, SoundKept);
		}

		private static AudioSource Theme() { return SoundManager.Instance.GetComponent<AudioSource>(); }

		// UserInfo.txt: auth;refresh;notifications;sound;music;version
		private static string SavedSoundAndMusic()
		{
			var saved = DataStorage.Instance.GetUserInfo().Split(';');
			// Fields 3 and 4, so "True;False" means sound on and music off.
			return saved[3] + ";" + saved[4];
		}

		private static void ToggleSound(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			Assert.True(Theme().isPlaying);
			SoundManager.Instance.TurnMusicOnOff();
			Assert.False(Theme().isPlaying);
			Assert.Equal("True;False", SavedSoundAndMusic());
			SoundManager.Instance.TurnSoundOnOff();
			Assert.Equal("False;False", SavedSoundAndMusic());
			SoundManager.Instance.TurnMusicOnOff();
			// The step ends with music on and sound off, which the next launch must restore.
			Assert.True(Theme().isPlaying);
		}

		// music on, sound off
		private static void SoundKept(GameServer server, string folder)
		{
			Game.Start(folder, server.Port);
			Assert.True(Player.Instance.Music);
			Assert.False(Player.Instance.SoundEffects);
			Assert.True(Theme().isPlaying);
		}
	}
}
