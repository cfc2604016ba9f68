// The start: plays the engine's part. Registers the project's scenes, loads the loader scene and runs
// frames as the commands on standard input say.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

static class Program
{
    static int Main(string[] args)
    {
        // Seed stays 0 when "--seed" is missing or is the last argument; a value that is not an
        // integer makes int.Parse throw here, before the command loop and outside its catch.
        int seed = 0;
        int at = Array.IndexOf(args, "--seed");
        if (at >= 0 && at + 1 < args.Length)
            seed = int.Parse(args[at + 1]);

        // Reset takes the seed before any scene is registered or the loader scene is loaded.
        EngineHost.Reset(seed);
        GameScenes.Register();
        EngineHost.LoadScene(GameScenes.Loader);

        string line;
        // Commands are read until end of input, a "quit" command, or a quit the game itself
        // requests.
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // Tabs and runs of spaces both separate words; blank lines and lines starting with "#"
            // are skipped.
            if (words.Length == 0 || words[0].StartsWith("#"))
                continue;
            // A missing word (IndexOutOfRangeException), an unparsable number (FormatException),
            // or an unknown key or command (ArgumentException) prints the line with the usage
            // list, and reading continues with the next line.
            try
            {
                if (!Run(words))
                    break;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("? " + line + " (commands: hold KEY SECONDS, press KEY, wait SECONDS, tap X Y, type TEXT, show, quit)");
            }
            // Checked after every command, so a quit requested during the frames a command ran
            // ends the loop.
            if (EngineHost.QuitRequested)
                break;
        }
        EngineHost.Quit();
        return 0;
    }

    static bool Run(string[] words)
    {
        switch (words[0])
        {
            case "hold":
                // The key is held for the whole run and then released; the extra Step lets one
                // frame see it up, so "hold RightArrow 1.5" ends with the key released.
                KeyCode held = Key(words[1]);
                EngineHost.SetKey(held, true);
                EngineHost.Run(Seconds(words[2]));
                EngineHost.SetKey(held, false);
                EngineHost.Step();
                return true;
            case "press":
                // Exactly two frames: one with the key down, one with it up.
                KeyCode pressed = Key(words[1]);
                EngineHost.SetKey(pressed, true);
                EngineHost.Step();
                EngineHost.SetKey(pressed, false);
                EngineHost.Step();
                return true;
            case "wait":
                EngineHost.Run(Seconds(words[1]));
                return true;
            case "tap":
                // Both coordinates are parsed as invariant-culture floats, so "tap 120.5 80" reads
                // the same under any system locale.
                Vector2 position = new Vector2(Seconds(words[1]), Seconds(words[2]));
                EngineHost.SetTouches(new Touch { fingerId = 0, position = position, phase = TouchPhase.Began, tapCount = 1 });
                EngineHost.Step();
                EngineHost.SetTouches(new Touch { fingerId = 0, position = position, phase = TouchPhase.Ended, tapCount = 1 });
                EngineHost.Step();
                // Calling SetTouches with no arguments clears the touch list after the Began and
                // Ended frames.
                EngineHost.SetTouches();
                return true;
            case "type":
                // Types the rest of the line into the selected input field.
                GameObject selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
                UnityEngine.UI.InputField field = selected == null ? null : selected.GetComponent<UnityEngine.UI.InputField>();
                if (field == null)
                    throw new ArgumentException(words[0]);
                // Words are rejoined with single spaces and appended to the existing text, so
                // "type  a   b" appends "a b".
                field.text += string.Join(" ", words, 1, words.Length - 1);
                return true;
            case "show":
                Show();
                return true;
            case "quit":
                return false;
            default:
                throw new ArgumentException(words[0]);
        }
    }

    static KeyCode Key(string name)
    {
        // The match ignores case, so "space" and "Space" both give KeyCode.Space.
        return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    }

    static float Seconds(string value)
    {
        return float.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>Prints each active object's path and x position, and the text of the active UI texts.</summary>
    static void Show()
    {
        // FindObjectsOfType only returns active objects; each path is built by prepending parent
        // names, giving lines such as "Level/Ground x=0".
        foreach (GameObject go in Object.FindObjectsOfType<Transform>().Select(t => t.gameObject))
        {
            string path = go.name;
            for (Transform t = go.transform.parent; t != null; t = t.parent)
                path = t.name + "/" + path;
            // The "0.##" format keeps at most two decimals: 2.5 prints "2.5", 1.234 prints "1.23"
            // and 3 prints "3".
            Console.WriteLine(path + " x=" + go.transform.position.x.ToString("0.##", CultureInfo.InvariantCulture));
        }
        foreach (UnityEngine.UI.Text text in Object.FindObjectsOfType<UnityEngine.UI.Text>())
            if (text.enabled && !string.IsNullOrEmpty(text.text))
                Console.WriteLine("text " + text.name + ": " + text.text);
    }
}
