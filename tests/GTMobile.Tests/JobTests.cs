using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace GTMobile.Tests
{
	/// <summary>The app's jobs, each run from the start through the player and the PC stand-in.</summary>
	public class JobTests
	{
		[Fact]
		public void J1_StartShowsTheConnectScreenAndSearches()
		{
			using (var app = new AppSession(withServer: false))
			{
				// Without a PC the search ends, so the connect screen can be checked once
				// "Searched" shows.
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
			// a name that makes the answer longer than 100 bytes
			var name = "GT-LAYOUT-PC of the model railway club: the main line, the harbour branch and the goods yard in the basement";
			var layout = Path.Combine(Directory.CreateTempSubdirectory("gtmobile").FullName, "layout.json");
			File.WriteAllText(layout, File.ReadAllText(Path.Combine(AppSession.Root, "stubs", "GTServer", "layout.json")).Replace("GT-LAYOUT-PC", name));
			using (var app = new AppSession(layout: layout))
			{
				var computers = app.Until("Connect to").Where(c => c.Name.StartsWith("Connect to")).ToList();
				// The expected name is a verbatim string, so it holds a backslash and an n, not
				// line breaks.
				Assert.Equal(@"Connect to\n" + name + @"\n(127.0.0.1:9813)", Assert.Single(computers).Name);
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
				// The text field is found through its value, which still reads 192.168.0.x at this
				// point.
				var field = app.Until("192.168.0.x").Single(c => c.Kind == "TextField");
				app.Click("Search");
				// Searching with the untouched field must leave its value as it was.
				Assert.Contains(app.Show(), c => c.Kind == "TextField" && c.Value == field.Value);
				// Clicking the field by its value gives it focus so that the type command reaches
				// it.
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
				// The requests are awaited in this order, and each wait drops the lines before its
				// match, so they must be printed in this order.
				foreach (var request in new[] { "ClientRequestAutomations", "ClientRequestSignals", "ClientRequestTurns", "ClientRequestVehicles", "ClientRequestTrackData" })
				{
					app.WaitForServer(request);
				}
				app.Until("Log out");
				app.Click("Command view");
				var names = app.Show().Select(c => c.Name).ToList();
				// The trailing commas and spaces make the prefixes match the item's label and not
				// a longer id such as S10.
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
				// Cancel must lead back to a fresh search, after which connecting works again.
				app.Click("Cancel");
				app.Until("Searched");
				app.Until("Connect to");
				app.Click("Connect to");
				app.Until("Log out");
			}
		}

		static Control Named(List<Control> controls, string name)
		{
			// First throws when no control starts with the name, which fails the test on that
			// spot.
			return controls.First(c => c.Name.StartsWith(name));
		}

		/// <summary>The scene line of the object's part (or of the object itself): the part's line after the object's line.</summary>
		static string Part(List<string> scene, string model, string part)
		{
			// SkipWhile keeps the object's own line, so passing the object's name as the part
			// returns that line.
			return scene.SkipWhile(l => !l.StartsWith(model + "\t")).First(l => l.StartsWith(part + "\t"));
		}

		static string Position(List<string> scene, string model)
		{
			// Field 2 of the line is compared as text, so any change of the printed position
			// counts as movement.
			return Part(scene, model, model).Split('\t')[2];
		}

		/// <summary>The GUI point where the main camera shows the object.</summary>
		static string Shown(List<string> scene, string model)
		{
			// Commas become spaces at the call site so the point can follow tap.
			return Part(scene, model, model).Split('\t')[4];
		}

		[Fact]
		public void J5_SettingsChangeTheTextsTheDeviceAndTheValuesAndAreSavedWhenConnecting()
		{
			string folder;
			using (var app = new AppSession())
			{
				folder = app.Folder;
				app.Until("Searched");
				// Each flag switches the language, checked through the heading of the available
				// computers.
				app.Click("Germany-icon");
				app.Until("Verfügbare Computer");
				app.Click("Denmark-icon");
				app.Until("Tilgængelige computere");
				app.Click("United-States-icon");
				app.Until("Available computers");

				app.Click("Smartphone");
				var phone = app.Show();
				// Value is the printed state of the toggle, so True means the phone is chosen.
				Assert.Equal("True", Named(phone, "Smartphone").Value);
				Assert.DoesNotContain(phone, c => c.Name == "3D settings");
				app.Click("Tablet");
				var trackWidth = app.Show().First(c => c.Kind == "HorizontalSlider");
				// Tapping one pixel inside the slider's right end sets it to its maximum, 100 mm,
				// while the factory reset brings back 20 mm.
				app.Do(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", trackWidth.X + trackWidth.W - 1, trackWidth.Y + trackWidth.H / 2));
				app.Click("Show layers in 3D");
				var changed = app.Show();
				Assert.Contains(changed, c => c.Name == "100 mm");
				Assert.Equal("True", Named(changed, "Show layers in 3D").Value);
				app.Click("Reset to factory settings");
				var reset = app.Show();
				Assert.Contains(reset, c => c.Name == "20 mm");
				Assert.Equal("False", Named(reset, "Show layers in 3D").Value);

				// The 3D option and German are set again and a connect follows, as the settings
				// are expected to be saved when connecting.
				app.Click("Show layers in 3D");
				app.Click("Germany-icon");
				app.Until("Verbinden mit");
				app.Click("Verbinden mit");
				app.Until("Abmelden");
			}
			// The second session reuses the folder, so the app starts with the saved preferences
			// and no PC.
			using (var app = new AppSession(withServer: false, folder: folder))
			{
				var controls = app.Until("Verfügbare Computer");
				Assert.Equal("True", Named(controls, "Ebenen in 3D").Value);
			}
		}

		[Fact]
		public void J6_CommandViewShowsFourColumnsOnATabletAndATabEachOnAPhone()
		{
			using (var app = new AppSession())
			{
				app.Connect();
				app.Click("Command view");
				var columns = app.Show().Where(c => c.Kind == "Label" && new[] { "Signals", "Turns", "Vehicles", "Automations" }.Contains(c.Name)).ToList();
				// On a tablet the four headings stand in columns 320 wide, starting at 0.
				Assert.Equal(new float[] { 0, 320, 640, 960 }, columns.Select(c => c.X));

				app.Click("Log out");
				app.Click("Smartphone");
				// After logging out, the phone layout shows one list at a time, so each tab is
				// checked for its first item and a single heading.
				app.Connect();
				foreach (var tab in new[] { "Signals:S1, ", "Turns:W1", "Vehicles:L1,", "Automations:A1, " }.Select(t => t.Split(':')))
				{
					app.Click(tab[0]);
					var list = app.Show();
					Assert.Contains(list, c => c.Name.StartsWith(tab[1]));
					Assert.Single(list, c => c.Kind == "Label" && new[] { "Signals", "Turns", "Vehicles", "Automations" }.Contains(c.Name));
				}
			}
		}

		[Fact]
		public void J7_J8_TheSignalAndTurnoutButtonsSendTheNewStateAndShowIt()
		{
			using (var app = new AppSession())
			{
				app.Connect();
				app.Click("Command view");
				app.Click("traffic_light_icon_green");
				app.WaitForServer("ClientSetSignal S1 red");
				app.Click("turnout_straight");
				app.WaitForServer("ClientSetTurn W1 turn");
				var controls = app.Show();
				// Once sent, the icons of the old states are gone from the controls.
				Assert.DoesNotContain(controls, c => c.Name == "traffic_light_icon_green");
				Assert.DoesNotContain(controls, c => c.Name == "turnout_straight");
			}
		}

		[Fact]
		public void J9_AnAutomationStartsAndStopsWithThePcsAnswer()
		{
			using (var app = new AppSession())
			{
				app.Connect();
				app.Click("Command view");
				app.Click("automation_play");
				app.WaitForServer("ClientSetAutomation A2 running");
				// The play click only asks the PC, so the test polls until the PC's answer has
				// turned the buttons into two stop buttons.
				var running = app.WaitFor(c => c.Count(b => b.Name == "automation_stop") == 2, "A2 running");
				Assert.Equal(2, running.Count(c => c.Name == "AutomationOverlayGreen"));
				app.Tap(running.Where(c => c.Name == "automation_stop").Last());
				app.WaitForServer("ClientSetAutomation A2 stopped");
				app.WaitFor(c => c.Count(b => b.Name == "automation_play") == 1, "A2 stopped");
			}
		}

		[Fact]
		public void J10_DriveAVehicle()
		{
			using (var app = new AppSession())
			{
				app.Connect();
				app.Click("Command view");
				app.Until("stearingWheelInactive");
				app.Click("vehicleFunctionsInactive");
				// The functions panel shows F11 while open and hides it once closed.
				Assert.Contains(app.Show(), c => c.Name == "f11_icon_off");
				app.Click("vehicleFunctionsActive");
				Assert.DoesNotContain(app.Show(), c => c.Name == "f11_icon_off");

				app.Click("stearingWheelInactive");
				var driving = app.Show();
				Assert.Contains(driving, c => c.Name == "stearingWheelActive");
				// While driving, the F0 button is enabled.
				Assert.True(Named(driving, "f0_icon_off").Enabled);
				var slider = driving.First(c => c.Kind == "HorizontalSlider");
				// A tap at the slider's right end is expected to send speed 2 forward.
				app.Do(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", slider.X + slider.W - 1, slider.Y + slider.H / 2));
				app.WaitForServer("ClientSetVehicleSpeed L1 2 forward");
				app.Click("drive_reverse_icon");
				// The leading space matches the direction word alone.
				app.WaitForServer(" backward");
				app.Until("drive_forward_icon");
				app.Click("f0_icon_off");
				app.WaitForServer("ClientSetVehicleFunction L1 F0 on");
			}
		}

		[Fact]
		public void J11_TheStopButtonStopsAll()
		{
			using (var app = new AppSession())
			{
				app.Connect();
				app.Click("Command view");
				var slider = app.Until("stearingWheelInactive").First(c => c.Kind == "HorizontalSlider");
				app.Tap(slider);
				// Tapping the slider's centre is expected to give speed 2 before the stop button
				// is used.
				app.WaitFor(c => c.First(s => s.Kind == "HorizontalSlider").Value == "2", "speed 2");
				app.Click("button_bg_stop");
				app.WaitForServer("StopAll");
				app.WaitFor(c => c.First(s => s.Kind == "HorizontalSlider").Value == "0", "speed 0");
			}
		}

		[Fact]
		public void J12_FrameDataMovesVehiclesMinimizesTheMissingAndMergesChangedLists()
		{
			using (var app = new AppSession())
			{
				app.Connect();
				app.Click("Command view");
				var controls = app.Until("stearingWheelInactive");
				// Exactly one steering-wheel button means only one vehicle is shown.
				Assert.Single(controls, c => c.Name.StartsWith("stearingWheel"));
				Assert.Contains(controls, c => c.Name.StartsWith("T1,"));
				app.Tap(controls.First(c => c.Kind == "HorizontalSlider"));
				var start = Position(app.Scene(), "Vehicle L1");
				// The scene is polled until the printed position of L1 changes, which shows the
				// frame data moving it.
				app.WaitForScene(scene => Position(scene, "Vehicle L1") != start, "L1 moving");

				app.Click("turnout_straight");
				app.WaitForServer("ClientSetTurn W1 turn");
				app.WaitForServer("ClientRequestTurns");
				// After the turn list is asked for again, there are still two turnout buttons, so
				// the new list is merged and nothing is doubled.
				Assert.Equal(2, app.Show().Count(c => c.Name.StartsWith("turnout_")));
			}
		}

		[Fact]
		public void J13_TheThreeDimensionalViewShowsTheTrackAndTheModels()
		{
			using (var app = new AppSession())
			{
				app.Connect();
				var scene = app.Scene();
				Assert.Contains(scene, l => l.StartsWith("Track part\t") && l.Contains("mesh 44v 42t"));
				foreach (var model in new[] { "Signal S1", "Signal S2", "Signal S3", "Turn W1", "Turn W2", "Vehicle L1" })
				{
					Assert.Contains(scene, l => l.StartsWith(model + "\t"));
				}
				// The lamp colours are compared as the hex strings the scene dump prints.
				Assert.Contains("#00FF00FF", Part(scene, "Signal S1", "GreenLamp"));
				var turnout = new[] { "Turn W1 straight", "Turn W1 turned" }.Select(name => scene.First(l => l.StartsWith(name + "\t")));
				// Of the two turnout models, only the one for the current position may have its
				// renderer on.
				Assert.Single(turnout, l => l.Contains("renderer on"));

				app.Click("Signals");
				app.Click("traffic_light_icon_green");
				// The lamp is expected to go through yellow before red, and the yellow lamp then
				// takes another colour.
				app.WaitForScene(s => Part(s, "Signal S1", "YellowLamp").Contains("#FFEB04FF"), "S1 yellow");
				var red = app.WaitForScene(s => Part(s, "Signal S1", "RedLamp").Contains("#FF0000FF"), "S1 red");
				Assert.Contains("#FFFFFFFF", Part(red, "Signal S1", "YellowLamp"));
			}
		}

		[Fact]
		public void J14_ThreeDimensionalViewControls()
		{
			using (var app = new AppSession())
			{
				app.Connect();
				app.Click("Turns");
				app.Until("closeicon");
				app.Click("closeicon");
				Assert.DoesNotContain(app.Show(), c => c.Name == "closeicon");

				var signal = Shown(app.Scene(), "Signal S1").Replace(',', ' ');
				// A tap on the point where the camera shows S1 opens its menu with a highlight,
				// and a second tap sets it to red.
				app.Do("tap " + signal);
				var menu = app.Until("closeicon");
				Assert.Contains(menu, c => c.Name == "Border_highligted");
				app.Do("tap " + signal);
				app.WaitForServer("ClientSetSignal S1 red");
				app.Click("closeicon");

				var shown = Shown(app.Scene(), "Signal S2");
				// This tap is expected to turn the camera, checked by the changed screen point of
				// S2 and a slider value of 90.
				app.Do("tap 480 781");
				app.WaitForScene(s => Shown(s, "Signal S2") != shown, "camera turned");
				Assert.Equal("90", app.Show().First(c => c.Kind == "HorizontalSlider").Value);
				var camera = Position(app.Scene(), "Main Camera");
				app.Do("drag 640 400 100 50");
				// Each step waits for the camera position to change from the last one, so the
				// pinch is measured against the panned camera.
				camera = Position(app.WaitForScene(s => Position(s, "Main Camera") != camera, "camera panned"), "Main Camera");
				app.Do("pinch 640 400 200");
				var zoomed = Position(app.WaitForScene(s => Position(s, "Main Camera") != camera, "camera zoomed"), "Main Camera");
				// A pinch that spreads the fingers must lower the camera's height.
				Assert.True(Height(zoomed) < Height(camera));

				app.Click("Command view");
				app.Click("3D view");
				app.Until("Vehicles");
			}
		}

		static float Height(string position)
		{
			// The position is printed as (x, y, z); the brackets are trimmed and the third value
			// is read.
			return float.Parse(position.Trim('(', ')').Split(',')[2], CultureInfo.InvariantCulture);
		}

		[Fact]
		public void J15_AVehicleInFocusHasItsPanelAndCamera()
		{
			using (var app = new AppSession())
			{
				app.Connect();
				app.Click("Vehicles");
				app.Until("cameraicon");
				app.Click("cameraicon");
				app.Until("vehicle_mode_exit");
				var scene = app.Scene();
				// In vehicle mode the vehicle's camera is on and the main camera off, and leaving
				// the mode swaps them back.
				Assert.Contains("camera on", Part(scene, "Vehicle L1", "Camera"));
				Assert.Contains("camera off", Part(scene, "Main Camera", "Main Camera"));
				app.Click("vehicle_mode_exit");
				scene = app.Scene();
				Assert.Contains("camera off", Part(scene, "Vehicle L1", "Camera"));
				Assert.Contains("camera on", Part(scene, "Main Camera", "Main Camera"));
			}
		}

		[Fact]
		public void J16_LogOutClearsTheModelAndEscapeQuitsOnTheConnectScreen()
		{
			using (var app = new AppSession())
			{
				app.Connect();
				app.Click("Log out");
				app.Until("Searched");
				// Logging out must remove every signal, vehicle and turn model from the scene.
				Assert.DoesNotContain(app.Scene(), l => l.StartsWith("Signal ") || l.StartsWith("Vehicle ") || l.StartsWith("Turn "));
				app.Connect();
				app.Do("key Escape");
				app.Until("Searched");
				// The first Escape leaves the main screen for the search, and the second quits the
				// app.
				app.Do("key Escape");
				Assert.True(app.WaitForExit(10));
			}
		}
	}
}
