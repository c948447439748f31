// Stand-in for the Unity player: starts the game's first scene, runs its frames on a simulated clock (1/60 s each),
// loads the scene that Application.LoadLevel names, hands a person's input to the scripts as NGUI's UICamera does
// (OnPress, OnDrag, OnClick to what lies under the touch; the Escape key; OnApplicationPause) and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Assets.Scripts;
using GameModel;
using UnityEngine;

namespace UnityPlayer
{
    public class Player
    {
        /// <summary>
        /// Each frame advances the clock by exactly this step, while a real player measures how
        /// long every frame took.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        private readonly Action<string> output;

        private string levelToLoad;

        public Player(Action<string> output)
        {
            this.output = output;
        }

        public bool HasQuit { get; private set; }

        /// <summary>
        /// Starts the application as a device does: a fresh process state, then the first scene.
        /// </summary>
        public void Start()
        {
            Host.Reset();
            JavaGameServicesController.Reset();
            JavaBillingController.Reset();
            Facebook.FB.Reset();
            ResetStatics(typeof(SerializationHelper));
            var seed = Environment.GetEnvironmentVariable("JEWELIFE_SEED");
            // A real player seeds UnityEngine.Random differently on each start. Here
            // JEWELIFE_SEED, read as an invariant-culture integer, makes runs repeatable, and the
            // tick count is used when it is unset or empty.
            UnityEngine.Random.seed = string.IsNullOrEmpty(seed) ? Environment.TickCount : int.Parse(seed, CultureInfo.InvariantCulture);
            Host.Reported -= this.output;
            Host.Reported += this.output;
            Host.LevelLoader = name => this.levelToLoad = name;
            Scenes.Build("Splash");
        }

        /// <summary>
        /// Runs one typed command; returns false once the application has quit.
        /// </summary>
        public bool Run(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return !this.HasQuit;
            }

            try
            {
                this.Command(words);
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
            {
                this.output("cannot read the command: " + line + " (see README.md)");
            }

            return !this.HasQuit;
        }

        private void Command(string[] words)
        {
            switch (words[0])
            {
                case "wait":
                    this.Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "tap":
                    this.Tap(words[1]);
                    break;
                case "touch":
                    this.Touch(int.Parse(words[1]), int.Parse(words[2]));
                    break;
                case "swipe":
                    this.Swipe(int.Parse(words[1]), int.Parse(words[2]), words[3]);
                    break;
                case "back":
                    Host.PressKey(KeyCode.Escape);
                    this.Frames(1);
                    break;
                case "pause":
                case "resume":
                    foreach (var go in Host.Objects.Where(o => o.activeInHierarchy).ToList())
                    {
                        go.SendMessage("OnApplicationPause", words[0] == "pause");
                    }

                    this.Frames(1);
                    break;
                case "skillz":
                    this.Skillz(words[1]);
                    break;
                case "screen":
                    this.output(this.Screen());
                    break;
                case "quit":
                    this.HasQuit = true;
                    break;
                default:
                    this.output("unknown command: " + words[0]);
                    break;
            }
        }

        public void Wait(float seconds)
        {
            this.Frames(Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime)));
        }

        private MainModelController Main
        {
            get { return Host.Objects.Select(o => o.GetComponent<MainModelController>()).FirstOrDefault(c => c != null); }
        }

        private void Frames(int count)
        {
            for (var i = 0; i < count && !this.HasQuit; i++)
            {
                Host.Frame(FrameTime);
                if (Host.QuitRequested)
                {
                    this.output("application quit");
                    this.HasQuit = true;
                }

                if (this.levelToLoad != null)
                {
                    var name = this.levelToLoad;
                    this.levelToLoad = null;
                    Host.Clear();
                    Scenes.Build(name);
                }
            }
        }

        private void Tap(string name)
        {
            // The target is found by name, not by a raycast as in NGUI's UICamera. The first
            // active object with an enabled collider inside the on-screen box is hit, even if
            // another object lies over it.
            var target = Host.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy && IsTouchable(o));
            if (target == null)
            {
                this.output("nothing to tap named " + name);
                return;
            }

            // Press, release and click all come with no frame between them, and only
            // currentTouch.pos is set. A real tap releases on a later frame than the one it
            // pressed on.
            UICamera.currentTouch.pos = target.transform.position;
            target.SendMessage("OnPress", true);
            target.SendMessage("OnPress", false);
            target.SendMessage("OnClick");
            this.Frames(1);
        }

        private void Touch(int x, int y)
        {
            var gem = this.GemAt(x, y);
            if (gem == null)
            {
                this.output("no gem to touch at " + x + " " + y);
                return;
            }

            UICamera.currentTouch.pos = gem.transform.position;
            gem.SendMessage("OnPress", true);
            this.Frames(1);
            gem.SendMessage("OnPress", false);
            this.Frames(1);
        }

        private void Swipe(int x, int y, string direction)
        {
            var gem = this.GemAt(x, y);
            if (gem == null)
            {
                this.output("no gem to swipe at " + x + " " + y);
                return;
            }

            var step = direction == "left" ? new Vector2(-20, 0)
                     : direction == "right" ? new Vector2(20, 0)
                     : direction == "up" ? new Vector2(0, 20)
                     : direction == "down" ? new Vector2(0, -20)
                     : throw new ArgumentException("direction: left, right, up or down");
            var position = (Vector2)gem.transform.position;
            UICamera.currentTouch.pos = position;
            gem.SendMessage("OnPress", true);
            this.Frames(1);
            // The drag is four fixed steps of 20 units, one frame apart, and the touch position
            // moves before each OnDrag, while a real finger gives whatever deltas its movement
            // makes. For example, a right swipe from a gem at world position (100, 50) ends the
            // touch at (180, 50).
            for (var i = 0; i < 4; i++)
            {
                position += step;
                UICamera.currentTouch.pos = position;
                gem.SendMessage("OnDrag", step);
                this.Frames(1);
            }

            gem.SendMessage("OnPress", false);
            this.Frames(1);
        }

        /// <summary>
        /// A Skillz tournament game, handed to the main model as the SDK's message (an exception is logged).
        /// </summary>
        private void Skillz(string mode)
        {
            var main = this.Main;
            if (main == null || !Enum.TryParse(mode, true, out GameType type))
            {
                this.output(main == null ? "no main menu for a Skillz game" : "no game mode named " + mode);
                return;
            }

            main.gameObject.SendMessage("OnSkillzTournament", type);
            this.Frames(1);
        }

        private GemController GemAt(int x, int y)
        {
            return Host.Objects.Select(o => o.GetComponent<GemController>())
                .FirstOrDefault(g => g != null && g.gameObject.activeInHierarchy && g.X == x && g.Y == y && g.collider2D.enabled);
        }

        private static bool IsTouchable(GameObject go)
        {
            var collider = go.GetComponent<Collider2D>();
            return collider != null && collider.enabled && IsOnScreen(go);
        }

        private static bool IsUnder<T>(GameObject go) where T : Component
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                if (t.GetComponent<T>() != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A fixed box, |x| &lt; 500 and |y| &lt; 800 in world position, takes the place of a
        /// camera view test; an object's size and any panel clipping play no part.
        /// </summary>
        private static bool IsOnScreen(GameObject go)
        {
            var position = go.transform.position;
            return Mathf.Abs(position.x) < 500f && Mathf.Abs(position.y) < 800f;
        }

        /// <summary>
        /// What a person would see: the game state, the labels, buttons and toggles shown, the board in a game.
        /// </summary>
        public string Screen()
        {
            var text = new StringBuilder();
            var main = this.Main;
            text.AppendLine("== " + (main == null ? "Splash" : main.GameState.ToString()) + " ==");
            var visible = Host.Objects.Where(o => o.activeInHierarchy && IsOnScreen(o)).ToList();
            var labels = visible.Select(o => o.GetComponent<UILabel>())
                .Where(l => l != null && !string.IsNullOrEmpty(l.text) && l.color.a > 0.01f && !IsUnder<TimeLabelPool>(l.gameObject));
            text.AppendLine("labels: " + string.Join(" | ", labels.Select(l => Regex.Replace(l.text, @"\[([0-9a-fA-F]{6}|-)\]", string.Empty).Replace("\n", " "))));
            text.AppendLine("buttons: " + string.Join(" ", visible.Where(o => IsTouchable(o) && o.GetComponent<UIToggle>() == null && o.GetComponent<GemController>() == null).Select(o => o.name)));
            var toggles = visible.Select(o => o.GetComponent<UIToggle>()).Where(t => t != null).ToList();
            if (toggles.Count > 0)
            {
                text.AppendLine("toggles: " + string.Join(" ", toggles.Select(t => t.name + (t.value ? " [x]" : " [ ]"))));
            }

            if (main == null)
            {
                return text.ToString().TrimEnd();
            }

            var background = Host.Objects.Select(o => o.GetComponent<BackgroundManager>()).First(b => b != null);
            var music = Host.Objects.Select(o => o.GetComponent<AudioSource>()).First(a => a != null);
            var falling = visible.Count(o => o.GetComponent<PhysicalGemController>() != null);
            text.AppendLine("background: " + (background.SimpleShaderMaterial.mainTexture ? background.SimpleShaderMaterial.mainTexture.name : "none")
                + "; music: " + (music.isPlaying ? "playing" : "off") + "; falling gems: " + falling);

            var grid = (GridModel)typeof(LevelModel).GetField("gridModel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main.LevelModel);
            if (grid != null && main.LevelModel.GemRoot.activeInHierarchy)
            {
                text.AppendLine("board:  0  1  2  3  4  5  6  7");
                IGridModel model = grid;
                for (var y = 0; y < GridModel.FieldSize; y++)
                {
                    text.Append("     " + y);
                    for (var x = 0; x < GridModel.FieldSize; x++)
                    {
                        text.Append(Cell(model[y, x], grid.SelectedX == x && grid.SelectedY == y));
                    }

                    text.AppendLine();
                }

                var times = visible.Select(o => o.GetComponent<UILabel>())
                    .Where(l => l != null && !string.IsNullOrEmpty(l.text) && l.color.a > 0.01f && IsUnder<TimeLabelPool>(l.gameObject));
                text.AppendLine("bonus times: " + string.Join(", ", times.Select(l => l.text + " at " + CellOf(l.transform.localPosition))));
                var hints = visible.Select(o => o.GetComponent<GemController>()).Where(g => g != null && g.Hint.isPlaying);
                text.AppendLine("hint: " + string.Join(", ", hints.Select(g => g.X + " " + g.Y)));
            }

            return text.ToString().TrimEnd();
        }

        private static string CellOf(Vector3 position)
        {
            var cell = GridModel.GetInversePosition(position);
            return Mathf.RoundToInt(cell.x) + " " + Mathf.RoundToInt(cell.y);
        }

        private static string Cell(SerializedCell cell, bool selected)
        {
            if (cell.CellType == CellType.None)
            {
                return "  .";
            }

            var mark = cell.EffectType != EffectType.None ? EffectMarks[cell.EffectType]
                     : cell.AdditionalTime > 0 ? 't'
                     : cell.IsEpic ? 'e'
                     : ' ';
            return (selected ? ">" : " ") + Letters[cell.CellType] + mark;
        }

        private static readonly Dictionary<CellType, char> Letters = new Dictionary<CellType, char>
            {
                { CellType.Yellow, 'Y' }, { CellType.Red, 'R' }, { CellType.Blue, 'B' }, { CellType.Purple, 'P' },
                { CellType.Gray, 'W' }, { CellType.Green, 'G' }, { CellType.Orange, 'O' }
            };

        private static readonly Dictionary<EffectType, char> EffectMarks = new Dictionary<EffectType, char>
            {
                { EffectType.Blast9, 'b' }, { EffectType.FireLine, '-' }, { EffectType.CrossStars, '+' }, { EffectType.Lightning, '|' },
                { EffectType.GreenPuff, 'x' }, { EffectType.PurpleSplash, 's' }, { EffectType.Prismatic, '#' }, { EffectType.Random, '?' },
                { EffectType.HyperColor, 'h' }
            };

        private static void ResetStatics(Type type)
        {
            foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Where(f => !f.IsLiteral && !f.IsInitOnly))
            {
                field.SetValue(null, null);
            }
        }
    }
}
