// Stand-in for the Unity player, the program a user starts.
// It builds the project's one scene (a camera tagged "MainCamera" and the object with AssemblyCSharp.Main),
// runs 30 frames a second through UnityEngine.Player and takes one command a line from standard input:
// wait, show, until, scene, click, tap, drag, pinch, type, key, quit. Only the commands' answers go to
// standard output; the app's own log goes to standard error.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

namespace UnityPlayer
{
    /// <summary>
    /// Drives the app in place of the Unity player: a background thread queues lines from standard
    /// input, and the main loop runs one queued command at a time or, when none is waiting, a
    /// single frame, so commands and frames never overlap. Unlike Unity, each frame advances by a
    /// fixed 1/30 s however much time really passed. Touches, clicks, keys and typed text come only
    /// from commands, which set Player state before the frame that reads it: a tap gives a Began
    /// frame then an Ended frame, and a drag or pinch adds GestureSteps Moved frames between them.
    /// Each answer is flushed to standard output after its command, and a line that fails to parse
    /// is answered "unknown command" and still runs a frame.
    /// </summary>
    public static class Program
    {
        private const float FrameTime = 1f / 30f;
        private const int GestureSteps = 5;
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static double nextFrameMs;
        private static bool stopped;

        public static int Main()
        {
            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    commands.Add(line);
                commands.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            var camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            new GameObject("Main").AddComponent<AssemblyCSharp.Main>();

            while (!stopped)
            {
                if (commands.TryTake(out string line))
                {
                    var output = new StringBuilder();
                    Run(line.TrimEnd('\r'), output);
                    Console.Out.Write(output.ToString());
                    Console.Out.Flush();
                }
                else if (commands.IsCompleted)
                    break;
                else
                    Frame();
            }
            Console.Out.Flush();
            // The app may still hold sockets or threads of its own: end the process as the player does.
            Environment.Exit(0);
            return 0;
        }

        // One frame of 1/30 s, then sleep to keep the pace (no catching up in bursts after a slow frame).
        private static void Frame()
        {
            if (stopped)
                return;
            Player.RunFrame(FrameTime);
            if (Player.QuitRequested)
                stopped = true;
            nextFrameMs += FrameTime * 1000.0;
            double wait = nextFrameMs - Clock.Elapsed.TotalMilliseconds;
            if (wait > 0)
                Thread.Sleep(TimeSpan.FromMilliseconds(wait));
            else if (wait < -100)
                nextFrameMs = Clock.Elapsed.TotalMilliseconds;
        }

        private static void Run(string line, StringBuilder output)
        {
            string trimmed = line.Trim();
            int space = trimmed.IndexOf(' ');
            string command = space < 0 ? trimmed : trimmed.Substring(0, space);
            string rest = space < 0 ? "" : line.TrimStart().Substring(space + 1);
            string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            bool known = true;
            try
            {
                switch (command)
                {
                    case "": Frame(); break;
                    case "wait": Frames(F(args[0])); break;
                    case "show": Frame(); Show(output); break;
                    case "until": Until(rest.Trim(), output); break;
                    case "scene": Frame(); Scene(output); break;
                    case "click": Click(rest.Trim(), output); break;
                    case "tap": Tap(F(args[0]), F(args[1])); break;
                    case "drag": Drag(F(args[0]), F(args[1]), F(args[2]), F(args[3]), args.Length > 4 ? int.Parse(args[4], Inv) : 1); break;
                    case "pinch": Pinch(F(args[0]), F(args[1]), F(args[2])); break;
                    case "type": Player.TypedText = rest; Frame(); break;
                    case "key":
                        if (args.Length == 1 && Enum.TryParse(args[0], true, out KeyCode key) && !int.TryParse(args[0], out _))
                        {
                            Player.KeysDown.Add(key);
                            Frame();
                        }
                        else
                            known = false;
                        break;
                    case "quit": Frame(); stopped = true; break;
                    default: known = false; break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
            {
                known = false;
            }
            if (!known)
            {
                output.Append("unknown command: ").Append(line).Append('\n');
                Frame();
            }
        }

        private static void Frames(float seconds)
        {
            long count = Math.Max(1, (long)Math.Round(seconds * 30.0));
            for (long i = 0; i < count && !stopped; i++)
                Frame();
        }

        // until TEXT [SECONDS]: a last word that reads as a number is the time-out.
        private static void Until(string text, StringBuilder output)
        {
            float seconds = 30f;
            int last = text.LastIndexOf(' ');
            if (last > 0 && float.TryParse(text.Substring(last + 1), NumberStyles.Float, Inv, out float s))
            {
                seconds = s;
                text = text.Substring(0, last).TrimEnd();
            }
            long count = Math.Max(1, (long)Math.Round(seconds * 30.0));
            for (long i = 0; i < count && !stopped; i++)
            {
                Frame();
                if (Player.Controls.Any(c => Holds(c.Name, text) || Holds(c.Value, text)))
                    return;
            }
            if (!stopped)
                output.Append("timeout: ").Append(text).Append('\n');
        }

        private static void Click(string text, StringBuilder output)
        {
            GUIControl control = Player.Controls.FirstOrDefault(c => c.Enabled && Holds(c.Name, text));
            if (control == null)
                output.Append("no control: ").Append(text).Append('\n');
            else
                Player.Click = new Vector2(control.Rect.x + control.Rect.width / 2f, control.Rect.y + control.Rect.height / 2f);
            Frame();
        }

        private static void Tap(float x, float y)
        {
            var position = new Vector2(x, Screen.height - y);
            Player.Touches = new[] { MakeTouch(0, position, Vector2.zero, TouchPhase.Began) };
            Player.Click = new Vector2(x, y);
            Frame();
            Player.Touches = new[] { MakeTouch(0, position, Vector2.zero, TouchPhase.Ended) };
            Frame();
        }

        private static void Drag(float x, float y, float dx, float dy, int fingers)
        {
            fingers = Math.Clamp(fingers, 1, 3);
            var positions = new Vector2[fingers];
            var steps = new Vector2[fingers];
            for (int i = 0; i < fingers; i++)
            {
                positions[i] = new Vector2(x + 20f * i, Screen.height - y);
                steps[i] = new Vector2(dx / GestureSteps, -dy / GestureSteps);
            }
            Gesture(positions, steps);
        }

        private static void Pinch(float x, float y, float distance)
        {
            float step = distance / 2f / GestureSteps;
            Gesture(new[] { new Vector2(x - 50f, Screen.height - y), new Vector2(x + 50f, Screen.height - y) },
                    new[] { new Vector2(-step, 0f), new Vector2(step, 0f) });
        }

        // Fingers go down, move by their step in each of GestureSteps frames, then lift.
        private static void Gesture(Vector2[] positions, Vector2[] steps)
        {
            Player.Touches = positions.Select((p, i) => MakeTouch(i, p, Vector2.zero, TouchPhase.Began)).ToArray();
            Frame();
            for (int s = 0; s < GestureSteps; s++)
            {
                for (int i = 0; i < positions.Length; i++)
                    positions[i] += steps[i];
                Player.Touches = positions.Select((p, i) => MakeTouch(i, p, steps[i], TouchPhase.Moved)).ToArray();
                Frame();
            }
            Player.Touches = positions.Select((p, i) => MakeTouch(i, p, Vector2.zero, TouchPhase.Ended)).ToArray();
            Frame();
        }

        private static Touch MakeTouch(int finger, Vector2 position, Vector2 delta, TouchPhase phase)
        {
            var touch = new Touch();
            touch.fingerId = finger;
            touch.position = position;
            touch.deltaPosition = delta;
            touch.phase = phase;
            return touch;
        }

        // Kind, rect, name, value, and "disabled" when not enabled; then "--".
        private static void Show(StringBuilder output)
        {
            foreach (GUIControl c in Player.Controls)
            {
                Rect r = c.Rect;
                output.Append(c.Kind).Append('\t')
                      .Append(N(r.x)).Append(',').Append(N(r.y)).Append(',').Append(N(r.width)).Append(',').Append(N(r.height)).Append('\t')
                      .Append(Escape(c.Name)).Append('\t').Append(Escape(c.Value));
                if (!c.Enabled)
                    output.Append("\tdisabled");
                output.Append('\n');
            }
            output.Append("--\n");
        }

        // Name, tag, (position), (scale), the GUI point where the main camera shows it, what its components show; then "--".
        private static void Scene(StringBuilder output)
        {
            Camera camera = Camera.main;
            foreach (GameObject go in Player.LiveGameObjects.ToList())
            {
                Vector3 position = go.transform.position;
                Vector3 scale = go.transform.localScale;
                string gui = "-";
                if (camera)
                {
                    Vector3 screen = camera.WorldToScreenPoint(position);
                    if (screen.z > 0)
                        gui = N(screen.x) + "," + N(Screen.height - screen.y);
                }
                output.Append(Escape(go.name)).Append('\t').Append(Escape(go.tag)).Append('\t')
                      .Append(V(position)).Append('\t').Append(V(scale)).Append('\t').Append(gui);
                foreach (Component component in go.GetComponents<Component>())
                {
                    string shown = Describe(component);
                    if (shown != null)
                        output.Append('\t').Append(shown);
                }
                output.Append('\n');
            }
            output.Append("--\n");
        }

        private static string Describe(Component component)
        {
            switch (component)
            {
                case Renderer renderer:
                    if (!renderer.enabled)
                        return "renderer off";
                    return renderer.material == null ? "renderer on" : "renderer on " + Hex(renderer.material.color);
                case Light light:
                    return "light " + Hex(light.color) + " " + N(light.intensity);
                case ParticleSystem particles:
                    return particles.enableEmission ? "particles on" : "particles off";
                case MeshFilter filter:
                    Mesh mesh = filter.mesh;
                    if (mesh == null)
                        return "mesh 0v 0t";
                    return "mesh " + (mesh.vertices?.Length ?? 0) + "v " + ((mesh.triangles?.Length ?? 0) / 3) + "t";
                case TextMesh text:
                    return "text \"" + Escape(text.text) + "\"";
                case Camera camera:
                    return camera.enabled ? "camera on" : "camera off";
                default:
                    return null;
            }
        }

        private static bool Holds(string s, string text)
        {
            return s != null && s.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static float F(string s)
        {
            return float.Parse(s, NumberStyles.Float, Inv);
        }

        // Invariant culture, rounded to 1 decimal, no "-0".
        private static string N(float v)
        {
            return (Math.Round((double)v, 1, MidpointRounding.AwayFromZero) + 0.0).ToString("0.#", Inv);
        }

        private static string V(Vector3 v)
        {
            return "(" + N(v.x) + "," + N(v.y) + "," + N(v.z) + ")";
        }

        private static string Hex(Color c)
        {
            return "#" + Byte(c.r) + Byte(c.g) + Byte(c.b) + Byte(c.a);
        }

        private static string Byte(float v)
        {
            return ((int)Math.Round(Math.Clamp(v, 0f, 1f) * 255f)).ToString("X2", Inv);
        }

        private static string Escape(string s)
        {
            if (s == null)
                return "";
            return s.Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n").Replace("\t", "\\t");
        }
    }
}
