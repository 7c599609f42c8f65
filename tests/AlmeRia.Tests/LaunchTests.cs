using System.IO;
using System.Linq;
using Assets;
using Xunit;

namespace AlmeRia.Tests
{
	// Jobs 1-3: launch, staying in sync, keeping the player's state across launches.
	public class LaunchTests
	{
		[Fact]
		public void FirstLaunchRegistersAGuestAndLoadsTheServersPrizes()
		{
			var server = new GameServer();
			server.Start(GameServer.FreePort());
			try { Launch.Run(FirstLaunch, server, Launch.NewFolder()); }
			finally { server.Stop(); }
		}

		private static void FirstLaunch(GameServer server, string folder)
		{
			Game.Start(folder, server.Port);
			Assert.False(Player.Instance.IsLoggedIn());
			Game.RegisterGuest();
			Assert.Equal(Game.VisiblePrizes(server), PrizeManager.Instance.Prizes.Keys.OrderBy(i => i).ToArray());
			Assert.Equal(Player.Instance.RefreshToken, Game.Account(server).RefreshToken);
			Assert.StartsWith(Player.Instance.AuthToken + ";" + Player.Instance.RefreshToken + ";", DataStorage.Instance.LoadData("UserInfo.txt", FilePath.Basic));
		}
	}
}
