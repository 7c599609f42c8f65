using System.Linq;
using UnityEngine;
using Xunit;

namespace AlmeRia.Tests
{
	// Job 28: a call that fails opens the connection error modal; its retry sends the call again, its cancel calls back empty.
	public class RetryTests
	{
		[Fact]
		public void AFailedCallIsCancelledEmptyOrRetriedOnceTheServerAnswers()
		{
			Launch.Serve(FailedCall);
		}

		// The top bar's taps button opens the Tap Center, which asks the failing server for the player's statistics.
		private static TapCenter OpenTapCenter(GameServer server, out ConnectionFailed error)
		{
			// The server fails calls only until the error modal shows, so the retry below reaches
			// a working server.
			server.Failing = true;
			GameObject.Find("TopBar").GetComponent<TopBarController>().GoToTapCenter();
			var center = ModalManager.Instance.GetReferenceToModal(ModalTypes.TapCenter).GetComponent<TapCenter>();
			Game.Until(() => ModalManager.Instance.GetTopModalType() == ModalTypes.ConnectionFailed, "the connection error shows");
			server.Failing = false;
			error = ModalManager.Instance.GetReferenceToModal(ModalTypes.ConnectionFailed).GetComponent<ConnectionFailed>();
			return center;
		}

		private static void FailedCall(GameServer server, string folder)
		{
			Game.StartAsGuest(folder, server.Port);
			EngineLoop.Run(1f); // the sync's last calls (store items) end
			ConnectionFailed error;
			var center = OpenTapCenter(server, out error);
			error.Cancel();
			// A cancelled call calls back empty, so the total falls back to "0".
			Assert.Equal("0", center.GameTotalTaps.text);
			Game.Frames(1);
			Assert.Equal(ModalTypes.TapCenter, ModalManager.Instance.GetTopModalType());
			center.GetComponent<Modal>().CloseButtonPressed();

			center = OpenTapCenter(server, out error);
			error.RunRequest();
			int total;
			// Read under the server's lock, then formatted with AddCommas so it can be compared
			// with the label text.
			lock (server.Sync) total = server.Data.Prizes.Sum(p => p.TapCount);
			Game.Until(() => center.GameTotalTaps.text == UtilityFunctions.AddCommas(total), "the call is sent again and its reply shown");
			Assert.Equal(ModalTypes.TapCenter, ModalManager.Instance.GetTopModalType());
		}
	}
}
