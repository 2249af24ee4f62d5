// Typed input, one command a line, delivered as Unity would; each input command is followed by one frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace SimSpaceStation.Player
{
    public sealed class Player
    {
        public const string Help = @"Commands (one a line):
  click <object>          click a UI object or a module/connection (path like ""Hub/Front"", a name, or a text shown)
  hover <object>          move the pointer onto it; unhover: off everything
  key <key>               press and release a key (space, escape, backquote, ...); hold <key> / release <key>
  drag <dx> <dy>          drag with the right mouse button by dx, dy pixels; scroll <y>: turn the mouse wheel
  action <name> = <v>     hold an input action (e.g. Pan) at a value: a number, ""x y"" or true; ""action <name> ="" lets go
  type <field> = <text>   select an input field, type the text and press enter
  slide <slider> = <n>    set a slider's value
  frames <n>              let n frames pass; seconds <s>: let s seconds pass
  load <scene>            load a scene (StartMenu, EmptyScene, Canned)
  show                    print the screen: active canvases and their widgets, then the modules
  log                     print what the game logged since the last log
  help, quit";

        private readonly TextWriter _output;
        private readonly StringWriter _log = new StringWriter();
        private int _exceptions;

        public Player(TextWriter output)
        {
            _output = output;
        }

        /// <summary>Resets the engine, registers the scenes, preloads assets and loads the first scene (or the given one).</summary>
        public void Start(string scene = Scenes.First)
        {
            Engine.Reset();
            Engine.LogWriter = _log;
            Scenes.Register();
            Resources.LoadAll(Scenes.Preloaded);
            SceneManager.LoadScene(scene);
            Engine.Frame();
        }

        /// <summary>Runs one command line; false once the player has quit.</summary>
        public bool Run(string line)
        {
            line = line.Trim();
            var space = line.IndexOf(' ');
            var command = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var argument = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (command)
                {
                    case "":
                    case "#":
                        break;
                    case "click":
                    case "hover":
                        var target = Find(argument);
                        _output.WriteLine($"{command} {Path(target)}");
                        (command == "click" ? (Action<GameObject>)Click : Hover)(target);
                        break;
                    case "unhover":
                        Engine.PointerExit();
                        Engine.MouseOver(null);
                        Engine.Frame();
                        break;
                    case "key":
                        Engine.TapKey(ParseKey(argument));
                        Engine.Frame();
                        break;
                    case "hold":
                    case "release":
                        Engine.SetKey(ParseKey(argument), command == "hold");
                        Engine.Frame();
                        break;
                    case "drag":
                        var d = Numbers(argument, 2);
                        Engine.SetMouseButton(1, true);
                        Engine.MousePosition += new Vector2(d[0], d[1]);
                        Engine.Frame();
                        Engine.SetMouseButton(1, false);
                        break;
                    case "scroll":
                        Engine.Scroll(new Vector2(0f, Numbers(argument)[0]));
                        Engine.Frame();
                        break;
                    case "action":
                        var (action, v) = Split(argument);
                        var n = v == "" || v == "true" ? null : Numbers(v);
                        Engine.SetAction(action, v == "" ? null : n == null ? true : n.Length > 1 ? new Vector2(n[0], n[1]) : n[0]);
                        Engine.Frame();
                        break;
                    case "type":
                        Type(Split(argument));
                        break;
                    case "slide":
                        var (slider, value) = Split(argument);
                        Find(slider).GetComponent<Slider>().value = float.Parse(value, CultureInfo.InvariantCulture);
                        Engine.Frame();
                        break;
                    case "frames":
                        Engine.Frames(int.Parse(argument));
                        break;
                    case "seconds":
                        Engine.Frames((int)Math.Round(float.Parse(argument, CultureInfo.InvariantCulture) / Engine.FrameTime));
                        break;
                    case "load":
                        SceneManager.LoadScene(argument);
                        Engine.Frame();
                        break;
                    case "show":
                        _output.Write(Screen.Text());
                        break;
                    case "log":
                        _output.Write(TakeLog());
                        break;
                    case "help":
                        _output.WriteLine(Help);
                        break;
                    case "quit":
                        Engine.Quit();
                        break;
                    default:
                        _output.WriteLine($"Unknown command '{command}'; type help.");
                        break;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is NullReferenceException)
            {
                _output.WriteLine($"{command}: {e.Message}");
            }
            for (; _exceptions < Engine.Exceptions.Count; _exceptions++)
            {
                _output.WriteLine($"exception: {Engine.Exceptions[_exceptions].GetType().Name}: {Engine.Exceptions[_exceptions].Message}");
            }
            return !Engine.HasQuit;
        }

        /// <summary>What the game logged since the last call.</summary>
        public string TakeLog()
        {
            var text = _log.ToString();
            _log.GetStringBuilder().Clear();
            return text;
        }

        /// <summary>The active object named by a path ("Parent/Child", inner levels may be left out; the shallowest wins) or by the text it shows.</summary>
        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            var live = Engine.AllObjects().Where(o => o.activeInHierarchy).ToList();
            return live.Where(o => Matches(o, parts)).OrderBy(o => Path(o).Split('/').Length).FirstOrDefault()
                ?? live.FirstOrDefault(o => o.GetComponent<TMP_Text>() is { } text && string.Equals(text.text, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException($"nothing active named '{name}'");
        }

        private static string Path(GameObject go) => go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;

        private static bool Matches(GameObject go, string[] parts)
        {
            var path = Path(go).Split('/');
            if (!string.Equals(path[^1], parts[^1], StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            int i = 0;
            foreach (var part in parts.Take(parts.Length - 1))
            {
                while (i < path.Length - 1 && !string.Equals(path[i], part, StringComparison.OrdinalIgnoreCase))
                {
                    i++;
                }
                if (i++ >= path.Length - 1)
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsUi(GameObject go) => go.transform is RectTransform;

        private static void Click(GameObject go)
        {
            if (IsUi(go))
            {
                Engine.Click(go);
            }
            else
            {
                Hover(go, false);
                Engine.MouseDown();
                Engine.MouseUp();
            }
            Engine.Frame();
        }

        private static void Hover(GameObject go) => Hover(go, true);

        private static void Hover(GameObject go, bool frame)
        {
            if (IsUi(go))
            {
                Engine.MouseOver(null);
                Engine.PointerEnter(go);
            }
            else
            {
                Engine.PointerExit();
                Engine.MouseOver(go);
            }
            if (frame)
            {
                Engine.Frame();
            }
        }

        private static void Type((string Field, string Text) input)
        {
            var go = Find(input.Field);
            Engine.Click(go);
            go.GetComponent<TMP_InputField>().text = input.Text;
            Engine.Submit();
            Engine.Frame();
        }

        private static (string, string) Split(string argument)
        {
            var i = argument.IndexOf('=');
            if (i < 0)
            {
                throw new ArgumentException("expected <name> = <value>");
            }
            return (argument.Substring(0, i).Trim(), argument.Substring(i + 1).Trim());
        }

        private static float[] Numbers(string text, int count = 1)
        {
            var numbers = text.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            return numbers.Length >= count ? numbers : throw new ArgumentException($"expected {count} number(s)");
        }

        private static Key ParseKey(string name) =>
            Enum.TryParse(name, true, out Key key) ? key : throw new ArgumentException($"no key '{name}'");
    }
}
