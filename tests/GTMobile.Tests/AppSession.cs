using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace GTMobile.Tests
{
	/// <summary>
	/// Runs the app as a user does: the PC stand-in (stubs/GTServer) on the sample layout, then the player
	/// (stubs/UnityPlayer) fed with its commands, in a folder of its own (its PlayerPrefs live there).
	/// </summary>
	public sealed class AppSession : IDisposable
	{
		public static readonly string Root = FindRoot();
		/// <summary>
		/// The folder above the test's base directory, e.g. "Debug" for bin/Debug/net10.0, so the
		/// stubs are taken from the same build configuration.
		/// </summary>
		static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;

		readonly Process player;
		readonly Process server;
		readonly List<string> serverLines = new List<string>();
		public readonly string Folder;

		public AppSession(bool withServer = true, string folder = null, string layout = null)
		{
			// A new folder keeps each session's PlayerPrefs apart; passing an earlier Folder
			// reuses them.
			Folder = folder ?? Directory.CreateTempSubdirectory("gtmobile").FullName;
			if (withServer)
			{
				server = Start("GTServer", layout ?? Path.Combine(Root, "stubs", "GTServer", "layout.json"));
				// Lines arrive on an event thread while WaitForServer reads the list on the test
				// thread, hence the lock on both sides.
				server.OutputDataReceived += (s, e) => { if (e.Data != null) lock (serverLines) { serverLines.Add(e.Data); } };
				server.BeginOutputReadLine();
				WaitForServer("Listening on");
			}
			player = Start("UnityPlayer", null);
		}

		Process Start(string project, string argument)
		{
			var dll = Path.Combine(Root, "stubs", project, "bin", Configuration, "net10.0", project + ".dll");
			var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Folder, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
			info.ArgumentList.Add(dll);
			if (argument != null)
			{
				info.ArgumentList.Add(argument);
			}
			var process = Process.Start(info);
			// Standard error carries the app's log; it is read and dropped so the pipe never fills
			// and stalls the process.
			process.ErrorDataReceived += (s, e) => { };
			process.BeginErrorReadLine();
			return process;
		}

		/// <summary>Sends a command that prints nothing.</summary>
		public void Do(string command)
		{
			player.StandardInput.WriteLine(command);
		}

		/// <summary>The controls of the last frame.</summary>
		public List<Control> Show()
		{
			Do("show");
			return ReadUntilEnd().Select(Control.Parse).ToList();
		}

		/// <summary>Runs frames until a control holding the text is drawn, and gives that frame's controls.</summary>
		public List<Control> Until(string text, int seconds = 40)
		{
			Do(string.Format("until {0} {1}", text, seconds));
			// The "timeout:" line has no "--" of its own; the show that follows reads it and sets
			// lastTimeout.
			var controls = Show();
			Assert.False(lastTimeout, "timeout: " + text);
			return controls;
		}

		/// <summary>Runs frames (a show each) until the controls meet the condition, and gives them.</summary>
		public List<Control> WaitFor(Func<List<Control>, bool> condition, string what, int seconds = 20)
		{
			return Poll(Show, condition, "not shown: " + what, seconds);
		}

		/// <summary>Runs frames (a scene each) until the objects meet the condition, and gives them.</summary>
		public List<string> WaitForScene(Func<List<string>, bool> condition, string what, int seconds = 20)
		{
			return Poll(Scene, condition, "not in the scene: " + what, seconds);
		}

		static T Poll<T>(Func<T> read, Func<T, bool> condition, string failure, int seconds)
		{
			var watch = Stopwatch.StartNew();
			// No sleep: each read runs at least one player frame, so the player's 30 frames a
			// second pace the loop.
			while (watch.Elapsed.TotalSeconds < seconds)
			{
				var result = read();
				if (condition(result))
				{
					return result;
				}
			}
			throw new Xunit.Sdk.XunitException(failure);
		}

		/// <summary>A finger taps the centre of the control.</summary>
		public void Tap(Control control)
		{
			Do("tap " + control.Centre);
		}

		public void Click(string text)
		{
			Do("click " + text);
			// The show ends the answer with "--" and picks up a "no control:" line.
			Show();
			Assert.False(lastNoControl, "no control: " + text);
		}

		/// <summary>The live GameObjects, one line each.</summary>
		public List<string> Scene()
		{
			Do("scene");
			return ReadUntilEnd();
		}

		bool lastTimeout, lastNoControl;

		List<string> ReadUntilEnd()
		{
			var lines = new List<string>();
			// Reset per read, so the flags describe only this answer.
			lastTimeout = lastNoControl = false;
			string line;
			while ((line = player.StandardOutput.ReadLine()) != "--")
			{
				Assert.True(line != null, "the player ended");
				lastTimeout |= line.StartsWith("timeout:");
				lastNoControl |= line.StartsWith("no control:");
				if (!line.StartsWith("timeout:") && !line.StartsWith("no control:"))
				{
					lines.Add(line);
				}
			}
			return lines;
		}

		/// <summary>Waits until the PC stand-in has printed a line holding the text, and gives that line.</summary>
		public string WaitForServer(string text, int seconds = 30)
		{
			var watch = Stopwatch.StartNew();
			while (watch.Elapsed.TotalSeconds < seconds)
			{
				lock (serverLines)
				{
					var found = serverLines.FirstOrDefault(l => l.Contains(text));
					if (found != null)
					{
						// The matched line and all before it are dropped, so a later wait for the
						// same text needs a new line and successive waits must match in the order
						// printed.
						serverLines.RemoveRange(0, serverLines.IndexOf(found) + 1);
						return found;
					}
				}
				Thread.Sleep(50);
			}
			throw new Xunit.Sdk.XunitException("the PC stand-in did not print: " + text);
		}

		/// <summary>Starts the app on a tablet and connects to the PC stand-in; gives the main screen's controls.</summary>
		public List<Control> Connect()
		{
			Until("Connect to");
			Click("Connect to");
			return Until("Log out");
		}

		public bool WaitForExit(int seconds)
		{
			// Closing the input ends the player's reader, after which the player stops.
			player.StandardInput.Close();
			return player.WaitForExit(seconds * 1000);
		}

		public bool HasExited => player.HasExited;

		public void Dispose()
		{
			foreach (var process in new[] { player, server })
			{
				if (process != null && !process.HasExited)
				{
					process.Kill(true);
					process.WaitForExit();
				}
			}
		}

		static string FindRoot()
		{
			var dir = new DirectoryInfo(AppContext.BaseDirectory);
			while (!File.Exists(Path.Combine(dir.FullName, "GTMobile.sln")))
			{
				dir = dir.Parent;
			}
			return dir.FullName;
		}
	}

	/// <summary>A control of the player's show command: Kind, rect, name, value, enabled.</summary>
	public sealed class Control
	{
		public string Kind, Name, Value;
		public float X, Y, W, H;
		public bool Enabled;

		public static Control Parse(string line)
		{
			var parts = line.Split('\t');
			var rect = parts[1].Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
			// Enabled is true only when no fifth "disabled" field follows; Name and Value keep the
			// escaped "\n" and "\t" of show.
			return new Control { Kind = parts[0], X = rect[0], Y = rect[1], W = rect[2], H = rect[3], Name = parts[2], Value = parts[3], Enabled = parts.Length < 5 };
		}

		/// <summary>
		/// Invariant culture and a space between, as the player's tap command reads it.
		/// </summary>
		public string Centre => string.Format(CultureInfo.InvariantCulture, "{0} {1}", X + W / 2, Y + H / 2);

		public override string ToString() => Kind + " " + Name + " " + Value;
	}
}
