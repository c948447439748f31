/*
 * Checks the board every 0.1 s to decide whether any move remains, and gives one gem a hint once
 * the board has stayed unchanged long enough. Update drives two timers: the detection countdown,
 * and constantWorldTime, which restarts whenever gridModel.WorldVersion changes. CountMoves scans
 * every gem and counts it when it is Prismatic, or when shifting it one cell in any direction
 * would complete a line of three of its type.
 */
using UnityEngine;

namespace Assets.Scripts
{
	/// <summary>
	/// Klasa odpowiedzialna za wykrywanie dostępnych ruchów
	/// </summary>
	public class GemMovementDetector 
	{
		private const float DetectionTime = 0.1f;
		private const int HintDelayTime = 15;

		/// <summary>
		/// Kept true while the grid is not ready, so only a settled board can report that no moves
		/// remain.
		/// </summary>
		[HideInInspector]
		public bool HasMoves;

        /// <summary>
        /// The time between detecting valid moves
        /// </summary>
		private float detectionTime;

        /// <summary>
        /// Amount of seconds the grid has been constant
        /// </summary>
		private float constantWorldTime;

		private long worldVersion;
		private readonly GridModel gridModel;
		private readonly CellDescriptor[][] cells;
		private readonly GameModel.GameType gameType;
	    private readonly bool hintsEnabled;

        public GemMovementDetector(GridModel gridModel, CellDescriptor[][] cells, GameModel.GameType gameType, bool isSkillzGame)
		{
			this.gridModel = gridModel;
			this.cells = cells;
			this.gameType = gameType;
			HasMoves = true;
            detectionTime = DetectionTime;
			worldVersion = gridModel.WorldVersion;
		    // Hints need the player's HintsOn setting and are disabled in games flagged
		    // IsSkillzGame.
		    hintsEnabled = SerializationHelper.PlayerModel.HintsOn && !isSkillzGame;
		}

		public void Update(float deltaTime)
		{
			// Move detection runs every DetectionTime seconds rather than every frame.
			detectionTime -= deltaTime;
		    if (detectionTime <= 0f)
            {
				detectionTime = DetectionTime;
				DetectMoves();
			}
			if (worldVersion != gridModel.WorldVersion)
            {
				// Any board change restarts the idle clock that gates hints.
				constantWorldTime = 0f;
				worldVersion = gridModel.WorldVersion;
			}
            else
                constantWorldTime += deltaTime;
		}

		private void DetectMoves()
		{
			HasMoves = true;
            if (gridModel.IsReady)
            {
                HasMoves = CountMoves(true) > 0;
            }
		}

		public int CountMoves(bool useControllers)
		{
		    int count = 0;

		    // A hint is given only when hints are enabled and requested, the board has been
		    // unchanged for longer than the game type's hint delay, and the game type has hints;
		    // it then goes to the first movable gem only.
		    var showHint = hintsEnabled && useControllers && constantWorldTime > gameType.HintDelayTime() && gameType.HasHints();
		    
			var bestEpicX = -1;
            var bestEpicY = -1;

		    for (int i = 0; i < GridModel.FieldSize; ++i)
		    {
				for (int j = 0; j < GridModel.FieldSize; ++j)
                {
                    var type = cells[i][j].CellType;
					if (!type.IsGem())
						continue;
					
                    if (useControllers)
					    cells[i][j].GemController.MovementHint = false;

                    if (cells[i][j].EffectType == GameModel.EffectType.Prismatic)
                    {
					    // Every Prismatic gem counts as a move, and the first one found is kept as
					    // a fallback hint.
					    if (bestEpicX == -1 && bestEpicY == -1)
                        {
						    bestEpicX = j;
						    bestEpicY = i;
					    }
					    ++count;
				    }
                    else if (CheckNeighbors(j - 1, i, j, i, type) || CheckNeighbors(j + 1, i, j, i, type))
				    {
					    // Moving this gem left or right puts it at (j - 1, i) or (j + 1, i), and
					    // CheckNeighbors looks for two matching gems around that target.
					    ++count;
					    
                        if (useControllers)
                        {
						    cells[i][j].GemController.MovementHint = showHint;
						    if (showHint)
							    showHint = false;
                        }
				    }
                    else if (CheckNeighbors(j, i - 1, j, i, type) || CheckNeighbors(j, i + 1, j, i, type))
				    {
					    ++count;

                        if (useControllers)
                        {
						    cells[i][j].GemController.MovementHint = showHint;
						    if (showHint)
							    showHint = false;
					    }
				    }
			        
                }
		    }

            // If no ordinary move took the hint, it goes to the first Prismatic gem.
            if (useControllers && showHint && count > 0 && bestEpicX != -1 && bestEpicY != -1)
		    {
			    cells[bestEpicY][bestEpicX].GemController.MovementHint = true;
		    }

		    return count;
		}

		/// <summary>
		/// Sprawdza, czy następuje 2 typ o podanej pozycji w jednej linii
		/// </summary>
		private bool CheckNeighbors(int x, int y, int originalX, int originalY, GameModel.CellType cellType)
		{
		    // Looks for two same-type cells that make a line of three with (x, y): both on the
		    // left, one on each side, or both on the right, then the same vertically. The moving
		    // gem's own cell reads as None, so it cannot pair with itself; moving a gem from (5,
		    // 3) to (4, 3) does not count (5, 3) as its right neighbour.
		    GameModel.CellType ct0 = GetType(x - 2, y, originalX, originalY);
		    GameModel.CellType ct1 = GetType(x - 1, y, originalX, originalY);
			GameModel.CellType ct2 = GetType(x + 1, y, originalX, originalY);
            GameModel.CellType ct3 = GetType(x + 2, y, originalX, originalY);
			if (ct0 == cellType && ct1 == cellType || ct1 == cellType && ct2 == cellType || ct2 == cellType && ct3 == cellType)
				return true;

		    GameModel.CellType ct4 = GetType(x, y - 2, originalX, originalY);
		    GameModel.CellType ct5 = GetType(x, y - 1, originalX, originalY);
			GameModel.CellType ct6 = GetType(x, y + 1, originalX, originalY);
            GameModel.CellType ct7 = GetType(x, y + 2, originalX, originalY);
			if (ct4 == cellType && ct5 == cellType || ct5 == cellType && ct6 == cellType || ct6 == cellType && ct7 == cellType)
				return true;

			return false;
		}

		private GameModel.CellType GetType(int x, int y, int originalX, int originalY)
		{
            // Cells off the board, at the moving gem's origin or holding a Prismatic effect read
            // as None, so they never match a gem type.
            return x >= 0 && x < GridModel.FieldSize && y >= 0 && y < GridModel.FieldSize && (x != originalX || y != originalY) && cells[y][x].EffectType != GameModel.EffectType.Prismatic ? cells[y][x].CellType : GameModel.CellType.None;
		}
	}
}
