using System.Linq;
using Xunit;

namespace GTMobile.Tests
{
	/// <summary>The jobs of DESIGN.md, each run from the start through the player and the PC stand-in.</summary>
	public class JobTests
	{
		[Fact]
		public void J1_StartShowsTheConnectScreenAndSearches()
		{
			using (var app = new AppSession(withServer: false))
			{
				var controls = app.Until("Searched");
				Assert.Contains(controls, c => c.Name == "Available computers");
				Assert.Contains(controls, c => c.Name == "Application settings");
				Assert.Contains(controls, c => c.Name == "3D settings");
				Assert.Contains(controls, c => c.Kind == "Button" && c.Name == "flags/Germany-icon");
			}
		}

		[Fact]
		public void J2_DiscoveryFindsThePcStandIn()
		{
			using (var app = new AppSession())
			{
				var computers = app.Until("Connect to").Where(c => c.Name.StartsWith("Connect to")).ToList();
				Assert.Equal(@"Connect to\nGT-LAYOUT-PC\n(127.0.0.1:9813)", Assert.Single(computers).Name);
			}
		}

		[Fact]
		public void J2_WithoutAPcNoComputersAreFoundAndTheSearchStartsAgain()
		{
			using (var app = new AppSession(withServer: false))
			{
				app.Until("No computers found");
				app.Click("Search again");
				Assert.Contains(app.Show(), c => c.Name.StartsWith("Searched"));
			}
		}

		[Fact]
		public void J3_FindThePcByItsAddress()
		{
			using (var app = new AppSession())
			{
				app.Until("Find computer manually");
				app.Click("Find computer manually");
				var field = app.Until("192.168.0.x").Single(c => c.Kind == "TextField");
				app.Click("Search");
				Assert.Contains(app.Show(), c => c.Kind == "TextField" && c.Value == field.Value);
				app.Click(field.Value);
				app.Do("type 127.0.0.1");
				app.Click("Search");
				app.Until("Searched");
				app.Until("GT-LAYOUT-PC");
			}
		}

		[Fact]
		public void J4_ConnectLoadsTheLayoutAndOpensTheMainScreen()
		{
			using (var app = new AppSession())
			{
				app.Until("Connect to");
				app.Click("Connect to");
				app.Until("check-mark");
				foreach (var request in new[] { "ClientRequestAutomations", "ClientRequestSignals", "ClientRequestTurns", "ClientRequestVehicles", "ClientRequestTrackData" })
				{
					app.WaitForServer(request);
				}
				app.Until("Log out");
				app.Click("Command view");
				var names = app.Show().Select(c => c.Name).ToList();
				foreach (var item in new[] { "S1, ", "S2, ", "S3, ", "W1", "W2", "L1,", "T1,", "A1, ", "A2, " })
				{
					Assert.Contains(names, n => n.StartsWith(item));
				}
			}
		}

		[Fact]
		public void J4_CancelGoesBackToTheSearch()
		{
			using (var app = new AppSession())
			{
				app.Until("Connect to");
				app.Click("Connect to");
				app.Click("Cancel");
				app.Until("Searched");
			}
		}
	}
}
