/*
 * Both tests open the main menu through the top bar's avatar and press Escape followed by one
 * frame as the back button. The first runs two launches on one folder: after logging out and
 * quitting, the next launch must show the Welcome modal again, so logging out removed the saved
 * sign-in. The second checks that back closes only the topmost thing open, first a modal, then the
 * menu.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AlmeRia.Tests
{
	// Job 27: the main menu, its pages, log out, the back button and quitting; the back button's rule.
	public class MenuTests
	{
		// The avatar button in the top bar.
		private static MainMenu OpenMenu()
		{
			GameObject.Find("TopBar").GetComponent<AvatarController>().avatarTapped();
			Game.Frames(1);
			// The menu exists only after the frame that follows the tap, and is found by its
			// "menu" tag.
			return GameObject.FindWithTag("menu").GetComponent<MainMenu>();
		}

		private static void Back()
		{
			Input.PressKey(KeyCode.Escape);
			Game.Frames(1);
		}

		[Fact]
		public void MenuOpensAPageBackClosesItLogoutForgetsTheSignInAndYesQuits()
		{
			Launch.Serve(MenuLogoutQuit, WelcomeAgain);
		}

		private static void MenuLogoutQuit(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var menu = OpenMenu();
			menu.changeScene("MyAccount");
			Game.Frames(1);
			Assert.Equal(Player.Instance.DisplayName, MyAccount.instance.DisplayNameText.text);
			Back();
			// Compared with == rather than Assert.Null, so that a destroyed page counts as null as
			// the engine's objects do.
			Assert.True(MyAccount.instance == null);
			Assert.True(menu != null);
			menu.playerLogout();
			Game.Frames(1);
			Assert.False(Player.Instance.IsLoggedIn());
			Assert.Empty(GameObject.FindGameObjectsWithTag("menu"));
			// With no page, menu or modal left open, back asks whether to quit.
			Back();
			var quit = ModalManager.Instance.GetReferenceToModal(ModalTypes.YesNoModal);
			Assert.Equal("ARE YOU SURE?", quit.transform.Find("Title").GetComponent<Text>().text);
			quit.PositiveButtonPressed();
			Assert.True(EngineLoop.Quit);
		}

		private static void WelcomeAgain(GameServer server, string folder)
		{
			Game.Start(folder, server.Port);
			Assert.Equal(ModalTypes.Welcome, ModalManager.Instance.GetTopModalType());
		}

		[Fact]
		public void BackWithAModalOpenClosesOnlyThatModal()
		{
			Launch.Serve(BackClosesTheTopModal);
		}

		private static void BackClosesTheTopModal(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			var menu = OpenMenu();
			menu.LaunchAvatarSelection();
			Assert.Equal(ModalTypes.AvatarBoostModal, ModalManager.Instance.GetTopModalType());
			Back();
			Assert.Equal(ModalTypes.None, ModalManager.Instance.GetTopModalType());
			Assert.True(menu != null);
			// The second back closes the menu itself and must not go on to the quit question.
			Back();
			Assert.True(menu == null);
			Assert.NotEqual(ModalTypes.YesNoModal, ModalManager.Instance.GetTopModalType());
		}
	}
}
