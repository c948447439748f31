using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameModel;
using GameSerializer;
using UnityPlayer;

namespace Tests
{
    /// <summary>
    /// One run of the game in the player stand-in, with its own save folder and a fixed seed, driven by typed commands.
    /// </summary>
    public sealed class Game : IDisposable
    {
        /// <summary>
        /// A board without a single move (4 colours, period 4, odd rows shifted by 2): a game of Classic or Blitz
        /// restored on it is lost at once, Relax and Timed deal a new board.
        /// </summary>
        public static readonly string[] Still =
            {
                "Y R B P Y R B P", "B P Y R B P Y R", "Y R B P Y R B P", "B P Y R B P Y R",
                "Y R B P Y R B P", "B P Y R B P Y R", "Y R B P Y R B P", "B P Y R B P Y R"
            };

        private readonly List<string> output = new List<string>();

        private readonly Player player;

        public Game(PlayerModel save = null, string facebookName = null, bool refuseGoogle = false, int seed = 7)
        {
            // A new folder each time, so no game reads a save left by another.
            this.SaveFolder = Path.Combine(Path.GetTempPath(), "jewelife-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.SaveFolder);
            if (save != null)
            {
                Save(this.SaveFolder, save);
            }

            // These are set before the Player is created. A null value removes the variable, so a
            // name or a refusal set for an earlier Game does not carry over.
            Environment.SetEnvironmentVariable("JEWELIFE_DATA", this.SaveFolder);
            Environment.SetEnvironmentVariable("JEWELIFE_SEED", seed.ToString());
            Environment.SetEnvironmentVariable("JEWELIFE_FACEBOOK_NAME", facebookName);
            Environment.SetEnvironmentVariable("JEWELIFE_GOOGLE_REFUSE", refuseGoogle ? "1" : null);
            this.player = new Player(this.output.Add);
            this.player.Start();
        }

        public string SaveFolder { get; }

        /// <summary>
        /// Everything printed so far, sounds, URLs and service calls included.
        /// </summary>
        public string Output => string.Join("\n", this.output);

        /// <summary>
        /// Runs the commands and returns what they printed.
        /// </summary>
        public string Run(params string[] commands)
        {
            // Only lines printed from here on are returned, not the output of earlier runs.
            var start = this.output.Count;
            foreach (var command in commands)
            {
                this.player.Run(command);
            }

            return string.Join("\n", this.output.Skip(start));
        }

        public string Screen() => this.Run("screen");

        /// <summary>
        /// The splash, then the main menu.
        /// </summary>
        public string ToMainMenu() => this.Run("wait 3", "screen");

        /// <summary>
        /// From the main menu, a new game of the mode behind the button.
        /// </summary>
        public string NewGame(string button) => this.Run("tap ButtonPlay", "wait 1", "tap " + button, "wait 2", "screen");

        /// <summary>
        /// The board as shown: one string of 8 cells (3 characters each) a row.
        /// </summary>
        public string[] Board()
        {
            var lines = this.Screen().Split('\n');
            var start = Array.FindIndex(lines, l => l.StartsWith("board:"));
            // Substring(6) drops the row prefix. The result is null when no board is shown, as on
            // the pause screen.
            return start < 0 ? null : lines.Skip(start + 1).Take(8).Select(l => l.Substring(6)).ToArray();
        }

        /// <summary>
        /// The third character of a cell holds its mark, ' ' when there is none.
        /// </summary>
        public char Mark(int x, int y) => this.Board()[y][x * 3 + 2];

        /// <summary>
        /// The save as the game wrote it.
        /// </summary>
        public PlayerModel Saved()
        {
            // File.OpenRead throws while the game has written no save yet.
            using var stream = File.OpenRead(Path.Combine(this.SaveFolder, "player.dat"));
            return (PlayerModel)new GameModelSerializer().Deserialize(stream, null, typeof(PlayerModel));
        }

        public static void Save(string folder, PlayerModel model)
        {
            using var stream = File.Create(Path.Combine(folder, "player.dat"));
            new GameModelSerializer().Serialize(stream, model);
        }

        /// <summary>
        /// A save holding an unfinished game of that mode on the board drawn by the rows (letters as the screen shows
        /// them; a following mark as on the screen: '#' prismatic, 'b' blast, 't' five seconds of bonus time).
        /// </summary>
        public static PlayerModel SavedGame(GameType type, long score, params string[] rows)
        {
            // Current and SavedGames[type] are the same object. Eight rows of eight cells give the
            // 64 cells of the board.
            var model = new PlayerModel(true);
            model.Current = model.NewGame(type);
            model.Current.Score = score;
            model.Current.Cells = rows.SelectMany(Cells).ToArray();
            model.SavedGames[type] = model.Current;
            return model;
        }

        private static IEnumerable<SerializedCell> Cells(string row)
        {
            var cells = new List<SerializedCell>();
            foreach (var c in row.Replace(" ", ""))
            {
                if (char.IsUpper(c))
                {
                    cells.Add(new SerializedCell { CellType = Letters[c] });
                    continue;
                }

                // A mark changes the cell before it, and marks stack: "Ytb" gives a Y with five
                // seconds and a blast. A mark first in a row throws, and so does any mark not in
                // Marks, '.' included. Holes are made by setting a cell to default instead.
                var last = cells[cells.Count - 1];
                if (c == 't')
                {
                    last.AdditionalTime = 5;
                }
                else
                {
                    last.EffectType = Marks[c];
                }

                // Written back because, if SerializedCell is a struct, `last` is a copy.
                cells[cells.Count - 1] = last;
            }

            return cells;
        }

        private static readonly Dictionary<char, CellType> Letters = new Dictionary<char, CellType>
            {
                ['Y'] = CellType.Yellow, ['R'] = CellType.Red, ['B'] = CellType.Blue, ['P'] = CellType.Purple,
                ['W'] = CellType.Gray, ['G'] = CellType.Green, ['O'] = CellType.Orange
            };

        private static readonly Dictionary<char, EffectType> Marks = new Dictionary<char, EffectType>
            {
                ['#'] = EffectType.Prismatic, ['b'] = EffectType.Blast9, ['-'] = EffectType.FireLine, ['|'] = EffectType.Lightning
            };

        public void Dispose()
        {
            try
            {
                // A folder that cannot be deleted, as with a file still open, is left in the temp
                // folder without failing the test.
                Directory.Delete(this.SaveFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
