// The start: plays the part of the engine's player. It loads scene 0 through the engine stand-in's
// scene hook, runs frames of a fixed length, and takes one command a line on standard input:
//   tap X Y        touch the screen at that point (pixels from the bottom left) and let go
//   hold X Y SECONDS              touch the point, keep the finger there that long, let go
//   drag X1 Y1 X2 Y2 SECONDS      touch the first point, move the finger along the line to the second in that time, let go
//   wheel AMOUNT   turn the mouse wheel by that much for one frame (its "Mouse ScrollWheel" axis; above 0 zooms in)
//   press NAME [N] tap the Nth (1 by default) button of that name that `screen` lists (where the game's state moves it; a GUI
//                  button's name may hold spaces)
//   key NAME       press and release a key (a UnityEngine.KeyCode name, e.g. Escape)
//   wait SECONDS   run the frames of that much time, at the pace of the clock (the game reads it too: build and
//                  production timers, server replies)
//   until NAME [SECONDS]          run frames, as wait does, until the front window, done opening, is one of that name
//                  (as `screen` lists it, "(Clone)" left off) or shows a button of that name, at most SECONDS (30 by default;
//                  then it prints "no window NAME"): for what comes with a server's reply
//   screen         print the screen as text (windows, labels, buttons with their tap points, buildings in view)
//   type TEXT      type TEXT into the open on-screen keyboard and press its done key
//   pause          the application goes to the background (OnApplicationPause(true)); its frames stop until resume
//   resume         the application comes back (OnApplicationPause(false))
//   quit           quit the application (the end of input does the same)
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    static int Main()
    {
        // HOST_TRACE=1: print the stack of each logged exception (the engine's console shows them).
        if (Environment.GetEnvironmentVariable("HOST_TRACE") == "1")
            Application.logMessageReceived += (text, stack, type) =>
            {
                if (type == LogType.Exception) Console.Error.WriteLine(stack);
            };
        SceneManager.ScenesInBuild.AddRange(Scenes.Names);
        SceneManager.SceneBuilder = Scenes.Build;
        Resources.PrefabResolver = PrefabNames.Resolve;
        SceneManager.LoadScene(0);
        EngineLoop.Frame();

        string line;
        while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            switch (words[0])
            {
                case "tap":
                    if (words.Length > 2 && TryNumber(words[1], out float x) && TryNumber(words[2], out float y))
                        Touch(new Vector2(x, y), 0);
                    else
                        Console.WriteLine("tap X Y");
                    break;
                case "hold":
                    if (words.Length > 3 && TryNumber(words[1], out float hx) && TryNumber(words[2], out float hy) && TryNumber(words[3], out float held))
                        Touch(new Vector2(hx, hy), held);
                    else
                        Console.WriteLine("hold X Y SECONDS");
                    break;
                case "drag":
                    if (words.Length > 5 && TryNumber(words[1], out float x1) && TryNumber(words[2], out float y1) && TryNumber(words[3], out float x2)
                        && TryNumber(words[4], out float y2) && TryNumber(words[5], out float dragged))
                    {
                        Vector2 from = new Vector2(x1, y1), to = new Vector2(x2, y2);
                        Touch(from, dragged, done => Input.TouchMove(0, from + (to - from) * done));
                    }
                    else
                        Console.WriteLine("drag X1 Y1 X2 Y2 SECONDS");
                    break;
                case "wheel":
                    if (words.Length > 1 && TryNumber(words[1], out float amount))
                    {
                        Input.Wheel(amount);
                        EngineLoop.Frame();
                    }
                    else
                        Console.WriteLine("wheel AMOUNT");
                    break;
                case "press":
                    // A GUI button's name may hold spaces: the words up to the number, if one ends the line.
                    int n = 1, named = words.Length > 2 && int.TryParse(words[words.Length - 1], out n) ? words.Length - 2 : words.Length - 1;
                    Vector3? point = words.Length > 1 ? ScreenText.PointOf(string.Join(" ", words, 1, named), named < words.Length - 1 ? n : 1) : null;
                    if (point.HasValue)
                        Touch(point.Value, 0);
                    else
                        Console.WriteLine("press NAME [N]: no such button on screen");
                    break;
                case "key":
                    if (words.Length > 1 && Enum.TryParse(words[1], true, out KeyCode key))
                    {
                        Input.KeyDown(key);
                        EngineLoop.Frame();
                        Input.KeyUp(key);
                        EngineLoop.Frame();
                    }
                    else
                        Console.WriteLine("key NAME");
                    break;
                case "wait":
                    if (words.Length > 1 && TryNumber(words[1], out float seconds))
                        Run(seconds);
                    else
                        Console.WriteLine("wait SECONDS");
                    break;
                case "until":
                    float limit = 30;
                    if (words.Length > 1 && (words.Length < 3 || TryNumber(words[2], out limit)))
                    {
                        int seen = 0; // frames in a row that found it (the second one after its window's Start)
                        if (!Run(limit, done: () => (seen = ScreenText.InFront(words[1]) ? seen + 1 : 0) == 2))
                            Console.WriteLine("no window " + words[1]);
                    }
                    else
                        Console.WriteLine("until NAME [SECONDS]");
                    break;
                case "screen":
                    Console.Write(ScreenText.Describe());
                    break;
                case "type":
                    if (!TouchScreenKeyboard.Type(line.Trim().Length > 4 ? line.Trim().Substring(5) : ""))
                        Console.WriteLine("no keyboard open");
                    EngineLoop.Frame();
                    break;
                case "pause":
                case "resume":
                    paused = words[0] == "pause";
                    EngineLoop.Pause(paused);
                    if (!paused) EngineLoop.Frame();
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }
        if (!EngineLoop.QuitRequested) Application.Quit();
        return 0;
    }

    // In the background no frame runs: a wait only lets the clock go on.
    static bool paused;

    // A finger down at a point for one frame, then for that many seconds (moved, if moving is given, by the share of the
    // time done), then up for one frame.
    static void Touch(Vector2 at, float seconds, Action<float> moving = null)
    {
        Input.TouchDown(0, at);
        EngineLoop.Frame();
        Run(seconds, moving);
        Input.TouchUp(0);
        EngineLoop.Frame();
    }

    static bool TryNumber(string text, out float value) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    // beforeFrame (if given) gets the share of the time done by the end of each frame, before it runs; done (if given)
    // ends the run after the frame where it holds, and tells whether it did.
    static bool Run(float seconds, Action<float> beforeFrame = null, Func<bool> done = null)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        for (float t = 0; t < seconds && !EngineLoop.QuitRequested; t += EngineLoop.FrameTime)
        {
            beforeFrame?.Invoke(Mathf.Min(1f, (t + EngineLoop.FrameTime) / seconds));
            if (!paused) EngineLoop.Frame();
            if (done != null && done()) return true;
            int ahead = (int)((t + EngineLoop.FrameTime) * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0) System.Threading.Thread.Sleep(ahead);
        }
        return false;
    }
}
