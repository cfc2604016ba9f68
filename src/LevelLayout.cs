using System.Collections.Generic;
using System;
using UnityEngine;

public class LevelBlockPlacement {
	public LevelBlock block;
	public float position; // World coordinate; Column position.
	
	public LevelBlockPlacement(LevelBlock block, float position) {
		this.block = block;
		this.position = position;
	}
}


// Used by the LevelGenerator to track the layout of a generated level
public class LevelLayout {

	public List<LevelBlock> blocks;

	public List<LevelBlockPlacement> layout;
	int[] _groupCounts;

	public LevelLayout(List<LevelBlock> availableBlocks, LevelConfig config) {
		if (availableBlocks == null) {
			throw new System.Exception("availableBlocks is null");
		}
		if (config == null) {
			throw new System.Exception("LevelConfig is null");
		}
		
		blocks = availableBlocks;

		// One counter per LevelBlockGroup value, indexed by the enum cast to int, so enum values
		// must stay contiguous from zero.
		_groupCounts = new int[Enum.GetValues(typeof(LevelBlockGroup)).Length];

		layout = new List<LevelBlockPlacement>();
		// Unlock flags must be set before generating, because RequiresPlace and CanPlace run
		// against them.
		SetUnlocked(config);
		Generate(config);
	}

	// Finds all potential blocks that meet the minimal requirements for placement for this level and the current group counts.
	List<LevelBlock> FindRequiredBlocks(LevelConfig config) {
		List<LevelBlock> required = new List<LevelBlock>();
		// Starting at 1 means blocks with a quota of 0 or below are never required; an empty list
		// ends the required phase.
		int maxQuota = 1;

		// Compare all block quotas, only adding them to the list if it matches the highest quota.
		foreach (LevelBlock block in blocks) {
			int quota = block.RequiresPlace(config, _groupCounts);
			if (quota > maxQuota) {
				// Reset
				required.Clear();
				maxQuota = quota;
			}

			// Ties at the top quota all stay in the list, so one is chosen uniformly among the
			// most urgent.
			if (quota == maxQuota) {
				required.Add(block);
			}
		}

		return required;
	}

	// The main algorithm for automatically generating a level.
	// 1. Find blocks that need to be placed
	// 2. Place and and all constrained blocks
	// 3. Place a random optional block
	// 4. Go back to 1
	void Generate(LevelConfig config) {
		// Get blocks that have limits
		List<LevelBlock> required = FindRequiredBlocks(config);

		// Keep placing until the requirements are done
		while (required.Count > 0) {
			// Counts change after every placement, so the required set is rebuilt each time; if
			// RequiresPlace never drops to 0 or below, this loop never ends.
			AddBlock(Pick(required));
			required = FindRequiredBlocks(config);
		}
		Debug.LogFormat("{0}: {1} REQUIRED blocks placed. Filled {2} / {3}", this, layout.Count, TotalWidth(), config.minLevelWidth);

		// Simply fill with random blocks until we reach the desired width
		while (TotalWidth() < config.minLevelWidth) {
			// Width can stop short of minLevelWidth when nothing more can be placed; the level is
			// then left narrower.
			List<LevelBlock> possible = blocks.FindAll(b => b.CanPlace(config, _groupCounts));
			if (possible.Count == 0) {
				Debug.LogWarning("Level is not finished, but no blocks remaining");
				// Incomplete Level
				break;
			}
			// Add block
			AddBlock(Pick(possible));
		}

		// Sort the level so the blocks are placed in order
		layout.Sort((x, y) => x.position.CompareTo(y.position));

		string log = string.Format("Generated Level (TOTAL WIDTH {0}): ", TotalWidth());
		foreach (LevelBlockPlacement placed in layout) {
			// Logged as a two-digit absolute value, so left and right blocks at the same distance
			// print alike.
			log += string.Format("\n{0:00} -- {1}", Mathf.Abs(placed.position * 100), placed.block.name);
		}
		Debug.LogFormat("{0}: {1}", this, log);
	}

	//Calculates the length of the final level
	public int TotalWidth() {
		int width = 0;
		foreach (LevelBlockPlacement placement in layout) {
			width += placement.block.GetWidth();
		}
		return width;
	}

	// The level submitted to the world does not intend to place blocks, it should exactly correlate
	// with the LevelLayout, no more blocks, no less.
	// The Level class uses this function to set it's blocks, and uses the Placement to place them.
	public List<LevelBlock> GetBlocks() {
		List<LevelBlock> blockList = new List<LevelBlock>();
		foreach (LevelBlockPlacement placement in layout) {
			blockList.Add(placement.block);
		}
		return blockList;
	}

	// Filter out locked blocks by unset the unlocked
	void SetUnlocked(LevelConfig config) {
		List<Unlockable> unlocked;
		// Nullable so that "no forced unlock" differs from any real Unlockable value.
		Unlockable? alwaysInclude = null;
		// Outside play mode, or with forceAllUnlocks, every unlockable counts as unlocked and
		// nothing is forced.
		if (Application.isPlaying && !config.forceAllUnlocks) {
			unlocked = Managers.unlocks.UnlockedUnlockables();
			alwaysInclude = Managers.unlocks.AlwaysIncludeUnlock();
		} else {
			unlocked = UnlockManager.allUnlockables;
		}
	
		foreach (LevelBlock block in blocks) {
			block.unlocked = !block.needsUnlock || unlocked.Contains(block.unlockID);

			// This block is the alwaysIncludeBlock.
			if (alwaysInclude != null && block.needsUnlock && block.unlockID == (Unlockable)alwaysInclude) {
				// Reset on every block so a flag from an earlier layout never carries over.
				block.forcePlacement = true;
			} else {
				block.forcePlacement = false;
			}
		}
	}


	LevelBlock Pick(List<LevelBlock> options) {
		// Range with int bounds excludes the max, so any index is valid; an empty list throws
		// here.
		return options[UnityEngine.Random.Range(0, options.Count)];
	}

	// Updates group counts for this block
	void AddBlock(LevelBlock block) {
		// Set block side
		int side = 1;
		if (block.side == LevelBlockSide.Left) {
			side = -1;
		} else if (block.side == LevelBlockSide.Any) {
			if (UnityEngine.Random.value < 0.5) {
				side = -1;
			}
		} else if (block.side == LevelBlockSide.Distribute) {
			// Count number of placements with this gameobject on either side.
			int left = 0;
			int right = 0;
			foreach (LevelBlockPlacement placement in layout) {
				if (placement.block == block) {
					// A placement at exactly 0 counts toward neither side.
					if (placement.position < 0) {
						left++;
					} else if (placement.position > 0) {
						right++;
					}
				}
			}
			// Even out placements
			if (left < right) {
				side = -1;
			}
			// Choose a side
			if (left == right && UnityEngine.Random.value < 0.5) {
				side = -1;
			}
		}


		float position;
		if (block.maximizeMutualDistance) {
			float maxDistance = float.NegativeInfinity;
			List<LevelBlockPlacement> others = new List<LevelBlockPlacement>();
			foreach (LevelBlockPlacement placement in layout) {
				if (placement.block == block) {
					others.Add(placement);
				}
			}
			// Choose a position randomly, then change it if it's better.
			position = UnityEngine.Random.Range(block.minDistance, block.maxDistance) * side;
			if (others.Count > 0) {
				const int optionsToTry = 10;
				for (int i = 0; i < optionsToTry; i++) {
					// Choose a random comparison
					float comparison = UnityEngine.Random.Range(block.minDistance, block.maxDistance) * side;
					float closest = float.MaxValue;
					foreach (LevelBlockPlacement other in others) {
						// Get the closest other
						closest = Mathf.Min(closest, Mathf.Abs(other.position - comparison));
					}
					// Keeps the candidate whose nearest copy is farthest away, for example nearest
					// gaps of 2, 7 and 4 pick the 7.
					if (closest > maxDistance) {
						// This is the best so far
						position = comparison;
						maxDistance = closest;
					}
					
				}
			}
		
		} else {
			
			position = UnityEngine.Random.Range(block.minDistance, block.maxDistance) * side;
		}

		
		// Update the group counts
		_groupCounts[(int)block.groupOne]++;
		_groupCounts[(int)block.groupTwo]++;
		_groupCounts[(int)block.groupThree]++;
		// Place it
		layout.Add(new LevelBlockPlacement(block, position));
	}
}
