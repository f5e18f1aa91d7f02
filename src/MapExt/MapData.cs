/*
 * Defines a catalogue of stage layouts and the grid generators they chain together. Each Stage
 * carries a lambda that receives a Cell grid (stuff, indexed [x, y]) and an IntVec2 size, and
 * calls the static generators below to write new Cell objects into it. The generators never read
 * what they overwrite, apart from RandomReplaceOne, which looks for FLOOR. Later calls therefore
 * replace earlier ones, and the order inside each lambda decides the result: a base fill or full
 * random pass comes first, then scattered features, then chest, key and booster placement onto
 * cells that are still FLOOR. The shown generators draw their randomness from UnityEngine.Random,
 * and FindStage looks stages up by name across the easy, medium and hard lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MapExt
{
    public class MapData
    {
        /// <summary>
        /// Chance that a stage which checks it places one booster tile. It is compared against
        /// Random.value, so about three layouts in four try to place a booster, and the placement
        /// only succeeds if RandomReplaceOne finds a FLOOR cell.
        /// </summary>
        static float itemProb = 0.75f;

        /// <summary>
        /// Stands outside the easy, medium and hard lists, so FindStage never returns it and
        /// callers must reference it directly. Its layout is a single RandomGen pass, which
        /// rewrites every cell in the area.
        /// </summary>
        public static Stage paddingStage = new Stage("padding_forest", 26, 0f, 0f, 0f, 1f, StageEvent.None, (stuff, size) =>
        {
            RandomGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
            {
                new KeyProb<TileType>(TileType.FLOOR, TileFreq.MANY),
                new KeyProb<TileType>(TileType.FLOWER, TileFreq.NONE),
                new KeyProb<TileType>(TileType.HOLE, TileFreq.NONE),
                new KeyProb<TileType>(TileType.TREE, TileFreq.COVER),
            }));
        });

        /// <summary>
        /// Its RandomGen table lists FLOOR as the only entry, so FLOOR is the only tile type this
        /// layout requests. Like paddingStage, it is not reachable through FindStage.
        /// </summary>
        public static Stage startingStage = new Stage("starting_area", 10, 0f, FREQ.NONE, 0f, 1f, StageEvent.None, (stuff, size) =>
        {
            RandomGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
            {
                new KeyProb<TileType>(TileType.FLOOR, TileFreq.MANY),
            }));
        });

        /// <summary>
        /// All three easy layouts use one RandomGen pass that replaces every cell. None of them
        /// calls ChestAndKeySpawn or RandomReplaceOne, so no chest, key or booster can appear in
        /// them.
        /// </summary>
        public static List<Stage> easyStage = new List<Stage>()
        {
            new Stage("easy_flat", 20, FREQ.FEW, FREQ.NONE, 0.5f, 1f, StageEvent.None, (stuff, size) =>
            {
                RandomGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
                {
                    new KeyProb<TileType>(TileType.FLOOR, TileFreq.COVER),
                    new KeyProb<TileType>(TileType.TREE, TileFreq.MANY),
                    new KeyProb<TileType>(TileType.FLOWER, TileFreq.RARE)
                }));
            }),

            new Stage("easy_water", 20, FREQ.RARE, FREQ.NONE, 0.5f, 1f, StageEvent.None, (stuff, size) =>
            {
                RandomGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
                {
                    new KeyProb<TileType>(TileType.FLOOR, TileFreq.COVER),
                    new KeyProb<TileType>(TileType.HOLE, TileFreq.SOME),
                    new KeyProb<TileType>(TileType.LOTUS_LEAF, TileFreq.RARE),
                    new KeyProb<TileType>(TileType.FLOWER, TileFreq.RARE),
                }));
            }),

            new Stage("easy_barren", 20, FREQ.NONE, FREQ.RARE, 0.5f, 1f, StageEvent.None, (stuff, size) =>
            {
                RandomGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
                {
                    new KeyProb<TileType>(TileType.FLOOR, TileFreq.COVER),
                    new KeyProb<TileType>(TileType.NAIL_BOARD, TileFreq.FEW),
                    new KeyProb<TileType>(TileType.TRUNK, TileFreq.SOME),
                    new KeyProb<TileType>(TileType.FLOWER, TileFreq.RARE),
                }));
            }),
        };

        /// <summary>
        /// Medium layouts start from a FillGen base so every cell is defined before features go on
        /// top. Each later call overwrites what it lands on, so where two calls hit the same cell
        /// the later one wins.
        /// </summary>
        public static List<Stage> mediumStage = new List<Stage>()
        {
            new Stage("medium_forest_swamp", 25, FREQ.FEW, FREQ.NONE, 0.5f, 1f, StageEvent.None, (stuff, size) =>
            {
              // Repeated SparseGen calls with the same type are independent walks with their own
              // start column, so each repeat adds another trail of that tile rather than
              // thickening the first one.
              FillGen(stuff, size, TileType.FLOOR);
              SparseGen(stuff, size, TileType.HOLE, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.HOLE, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.LOTUS_LEAF, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.TREE, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.TREE, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.FLOWER, 2, 4, 2, 5);
              // Runs after all terrain calls, so a chest or key can only replace cells that are
              // still FLOOR at this point.
              ChestAndKeySpawn(stuff, size, TileType.CHEST);
            }),

            new Stage("medium_swamp", 25, FREQ.NONE, FREQ.NONE, 0.5f, 1f, StageEvent.None, (stuff, size) =>
            {
              FillGen(stuff, size, TileType.FLOOR);
              SparseGen(stuff, size, TileType.HOLE, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.LOTUS_LEAF, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.LOTUS_LEAF, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.NAIL_BOARD, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.TRUNK, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.FLOWER, 2, 4, 2, 5);
              ChestAndKeySpawn(stuff, size, TileType.CHEST);

              // Rolled after ChestAndKeySpawn, so the booster goes onto a remaining FLOOR cell and
              // can never overwrite the chest or key placed just before.
              if (UnityEngine.Random.value < itemProb)
                RandomReplaceOne(stuff, size, TileType.BOOSTER_LOG);

            }),

            new Stage("medium_forest", 25, FREQ.LOTS, FREQ.NONE, 0.5f, 1f, StageEvent.None, (stuff, size) =>
            {
              FillGen(stuff, size, TileType.FLOOR);
              SparseGen(stuff, size, TileType.TREE, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.TREE, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.TREE, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.TREE, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.NAIL_BOARD, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.FLOWER, 2, 4, 2, 5);
              ChestAndKeySpawn(stuff, size, TileType.CHEST);

              if (UnityEngine.Random.value < itemProb)
                RandomReplaceOne(stuff, size, TileType.BOOSTER_AXE);

            }),

            new Stage("medium_barren_land", 30, FREQ.NONE, FREQ.MANY, 0.5f, 1f, StageEvent.None, (stuff, size) =>
            {
              FillGen(stuff, size, TileType.FLOOR);
              SparseGen(stuff, size, TileType.TREE, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.TRUNK, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.TRUNK, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.NAIL_BOARD, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.NAIL_BOARD, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.FLOWER, 2, 4, 2, 5);
              ChestAndKeySpawn(stuff, size, TileType.CHEST);

              if (UnityEngine.Random.value < itemProb)
                RandomReplaceOne(stuff, size, TileType.BOOSTER_AXE);

            }),

            new Stage("medium_eater_forest", 30, FREQ.MANY, FREQ.NONE, 0.5f, 1f, StageEvent.None, (stuff, size) =>
            {
              FillGen(stuff, size, TileType.FLOOR);
              SparseGen(stuff, size, TileType.TREE, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.TREE, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.TREE, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.TREE, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.SHOOTER_FLOWER, 2, 4, 2, 5);
              ChestAndKeySpawn(stuff, size, TileType.CHEST);

              if (UnityEngine.Random.value < itemProb)
                RandomReplaceOne(stuff, size, TileType.BOOSTER_AXE);

            }),

            new Stage("medium_swamp_mixed", 30, FREQ.FEW, FREQ.NONE, 0.5f, 1f, StageEvent.None, (stuff, size) =>
            {
              FillGen(stuff, size, TileType.FLOOR);
              SparseGen(stuff, size, TileType.HOLE, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.HOLE, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.LOTUS_LEAF, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.TRUNK, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.SHOOTER_FLOWER, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.FLOWER, 2, 4, 2, 5);
              ChestAndKeySpawn(stuff, size, TileType.CHEST);

              if (UnityEngine.Random.value < itemProb)
                RandomReplaceOne(stuff, size, TileType.BOOSTER_LOG);

            }),

            new Stage("snake_park", 30, FREQ.NONE, FREQ.SOME, 0.5f, 1f, StageEvent.None, (stuff, size) =>
            {
              FillGen(stuff, size, TileType.FLOOR);
              // Two DenseGen walks run over the FLOOR base. The first draws each cell from a TRUNK
              // and TREE table, and the second draws from a TRUNK-only table. Each walk paints one
              // cell per step of one or two rows, shifting exactly one column each time.
              DenseGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
              {
                new KeyProb<TileType>(TileType.TRUNK, TileFreq.COVER),
                new KeyProb<TileType>(TileType.TREE, TileFreq.SOME),
              }));
              DenseGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
              {
                new KeyProb<TileType>(TileType.TRUNK, TileFreq.COVER),
              }));

              // The flower trail runs after the walks, so it may overwrite trunk or tree cells it
              // crosses.
              SparseGen(stuff, size, TileType.FLOWER, 2, 4, 2, 5);

              ChestAndKeySpawn(stuff, size, TileType.CHEST);

              if (UnityEngine.Random.value < itemProb)
                RandomReplaceOne(stuff, size, TileType.BOOSTER_AXE);

            }),

            new Stage("frog_land", 15, FREQ.NONE, FREQ.NONE, 0f, 1f, StageEvent.None, (stuff, size) =>
            {
              FillGen(stuff, size, TileType.FLOOR);

              // Paints the staggered lattice described at DotGridGen from this table and leaves
              // the odd rows as the FLOOR from the fill.
              DotGridGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
              {
                  new KeyProb<TileType>(TileType.HOLE, TileFreq.COVER),
                  new KeyProb<TileType>(TileType.FLOAT_LOG, TileFreq.TONS),
                  new KeyProb<TileType>(TileType.FLOWER, TileFreq.SOME),
                  new KeyProb<TileType>(TileType.LOTUS_LEAF, TileFreq.SOME),
              }));

              // A FLOOR trail then clears scattered lattice cells, painting over whatever
              // DotGridGen put there.
              SparseGen(stuff, size, TileType.FLOOR, 2, 4, 2, 5);

              ChestAndKeySpawn(stuff, size, TileType.CHEST);

              if (UnityEngine.Random.value < itemProb)
                RandomReplaceOne(stuff, size, TileType.BOOSTER_LOG);

            }),

            new Stage("bridge", 15, FREQ.NONE, FREQ.NONE, 0f, 1f, StageEvent.None, (stuff, size) =>
            {
              // Starts with every cell as HOLE. The trees and FLOOR patches scattered next survive
              // only where no bridge later passes over them.
              FillGen(stuff, size, TileType.HOLE);
              SparseGen(stuff, size, TileType.TREE, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.TREE, 2, 4, 2, 5);
              SparseGen(stuff, size, TileType.FLOOR, 2, 4, 2, 5);

              // Each BridgeGen walk visits every row from 0 to size.y - 1, moving one column or
              // one row at a time. Each therefore leaves a FLOOR trail from row 0 to the last row
              // that is unbroken apart from any wrap at the side edges. The three trails meet only
              // where they happen to cross.
              BridgeGen(stuff, size, TileType.FLOOR);
              BridgeGen(stuff, size, TileType.FLOOR);
              BridgeGen(stuff, size, TileType.FLOOR);
              // Passing a size with y = 2 limits FillGen to rows 0 and 1, so both full-width rows
              // become FLOOR. It runs after the bridges, so only the chest, key and booster
              // placement can change these rows afterwards.
              FillGen(stuff, new IntVec2(size.x, 2), TileType.FLOOR);
              
              ChestAndKeySpawn(stuff, size, TileType.CHEST);

              if (UnityEngine.Random.value < itemProb)
                RandomReplaceOne(stuff, size, TileType.BOOSTER_AXE);

            }),

        };

        /// <summary>
        /// Most hard layouts use one RandomGen pass over the whole grid. From nail_land onward they
        /// build from FillGen plus DotGridGen, IslandGen, SparseGen or BridgeGen instead.
        /// nail_land, trunk_land and meh_land skip the booster roll and apply only the chest and
        /// key chances.
        /// </summary>
        public static List<Stage> hardStage = new List<Stage>()
        {
            new Stage("hard_mix", 40, FREQ.MANY, FREQ.SOME, 0.5f, 1f, StageEvent.None, (stuff, size) =>
            {
              RandomGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
              {
                new KeyProb<TileType>(TileType.FLOOR, TileFreq.COVER),
                new KeyProb<TileType>(TileType.HOLE, TileFreq.RARE),
                new KeyProb<TileType>(TileType.NAIL_BOARD, TileFreq.SOME),
                new KeyProb<TileType>(TileType.TREE, TileFreq.SOME),
                new KeyProb<TileType>(TileType.FLOWER, TileFreq.FEW),
              }));

              // Chest, key and booster placement happens after RandomGen, so they can land only on
              // cells that RandomGen drew as FLOOR.
              ChestAndKeySpawn(stuff, size, TileType.CHEST);

              if (UnityEngine.Random.value < itemProb)
                RandomReplaceOne(stuff, size, TileType.BOOSTER_AXE);
            }),

            new Stage("hard_swamp", 40, FREQ.RARE, FREQ.NONE, 0.5f, 1f, StageEvent.None, (stuff, size) =>
            {
              RandomGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
              {
                new KeyProb<TileType>(TileType.FLOOR, TileFreq.COVER),
                new KeyProb<TileType>(TileType.HOLE, TileFreq.SOME),
                new KeyProb<TileType>(TileType.TREE, TileFreq.FEW),
                new KeyProb<TileType>(TileType.FLOWER, TileFreq.FEW),
                new KeyProb<TileType>(TileType.SHOOTER_FLOWER, TileFreq.FEW),
                new KeyProb<TileType>(TileType.LOTUS_LEAF, TileFreq.RARE),
              }));

              ChestAndKeySpawn(stuff, size, TileType.CHEST);

              if (UnityEngine.Random.value < itemProb)
                RandomReplaceOne(stuff, size, TileType.BOOSTER_LOG);
            }),

            new Stage("hard_bee_forest", 30, FREQ.LOTS, FREQ.NONE, 0.5f, 1f, StageEvent.None, (stuff, size) =>
            {
              RandomGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
              {
                new KeyProb<TileType>(TileType.FLOOR, TileFreq.COVER),
                new KeyProb<TileType>(TileType.TRUNK, TileFreq.RARE),
                new KeyProb<TileType>(TileType.TREE, TileFreq.SOME),
                new KeyProb<TileType>(TileType.FLOWER, TileFreq.FEW),
                new KeyProb<TileType>(TileType.SHOOTER_FLOWER, TileFreq.RARE),
              }));

              ChestAndKeySpawn(stuff, size, TileType.CHEST);

              if (UnityEngine.Random.value < itemProb)
                RandomReplaceOne(stuff, size, TileType.BOOSTER_AXE);
            }),

            new Stage("rainny_swamp", 30, FREQ.RARE, FREQ.NONE, 0.002f, 1f, StageEvent.FrogRain, (stuff, size) =>
            {
              RandomGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
              {
                new KeyProb<TileType>(TileType.FLOOR, TileFreq.COVER),
                new KeyProb<TileType>(TileType.HOLE, TileFreq.LOTS),
                new KeyProb<TileType>(TileType.TREE, TileFreq.FEW),
                new KeyProb<TileType>(TileType.FLOWER, TileFreq.SOME),
                new KeyProb<TileType>(TileType.LOTUS_LEAF, TileFreq.FEW),
              }));

              ChestAndKeySpawn(stuff, size, TileType.CHEST);

              if (UnityEngine.Random.value < itemProb)
                RandomReplaceOne(stuff, size, TileType.BOOSTER_LOG);

            }),

            new Stage("bunny_king_land", 50, FREQ.RARE, FREQ.NONE, 0.5f, 1f, StageEvent.BunnyGiant, (stuff, size) =>
            {
              RandomGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
              {
                new KeyProb<TileType>(TileType.FLOOR, TileFreq.COVER),
                new KeyProb<TileType>(TileType.TREE, TileFreq.LOTS),
                new KeyProb<TileType>(TileType.FLOWER, TileFreq.SOME),
              }));

              ChestAndKeySpawn(stuff, size, TileType.CHEST);

              if (UnityEngine.Random.value < itemProb)
                RandomReplaceOne(stuff, size, TileType.BOOSTER_AXE);

            }),

            new Stage("nail_land", 20, FREQ.MANY, FREQ.NONE, 0.5f, 1f, StageEvent.None, (stuff, size) => 
            {
              FillGen(stuff, size, TileType.FLOOR);

              // FLOOR appears in this lattice table as well, so some lattice cells may stay FLOOR
              // while the rest become nail boards or trunks.
              DotGridGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
              {
                  new KeyProb<TileType>(TileType.NAIL_BOARD, TileFreq.LOTS),
                  new KeyProb<TileType>(TileType.TRUNK, TileFreq.LOTS),
                  new KeyProb<TileType>(TileType.FLOOR, TileFreq.SOME),
              }));

              ChestAndKeySpawn(stuff, size, TileType.CHEST);
            }),

            new Stage("trunk_land", 20, FREQ.LOTS, FREQ.NONE, 0.5f, 1f, StageEvent.None, (stuff, size) => 
            {
              FillGen(stuff, size, TileType.FLOOR);

              DotGridGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
              {
                  new KeyProb<TileType>(TileType.TRUNK, TileFreq.SOME),
                  new KeyProb<TileType>(TileType.FLOOR, TileFreq.SOME),
              }));

              // Three separate IslandGen calls each grow a ten-cell patch from their own random
              // start. Every cell in a patch gets its own draw from the flower table, and patches
              // can overlap, with the later one winning on shared cells.
              IslandGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
              {
                  new KeyProb<TileType>(TileType.FLOWER, TileFreq.COVER),
                  new KeyProb<TileType>(TileType.SHOOTER_FLOWER, TileFreq.LOTS),
              }));

              IslandGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
              {
                  new KeyProb<TileType>(TileType.FLOWER, TileFreq.COVER),
                  new KeyProb<TileType>(TileType.SHOOTER_FLOWER, TileFreq.LOTS),
              }));

              IslandGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
              {
                  new KeyProb<TileType>(TileType.FLOWER, TileFreq.COVER),
                  new KeyProb<TileType>(TileType.SHOOTER_FLOWER, TileFreq.LOTS),
              }));

                  ChestAndKeySpawn(stuff, size, TileType.CHEST);
            }),

            new Stage("meh_land", 20, FREQ.SOME, FREQ.FEW, 0.5f, 1f, StageEvent.None, (stuff, size) => 
            {
              FillGen(stuff, size, TileType.FLOOR);
              SparseGen(stuff, size, TileType.HOLE, 2, 4, 2, 5);
              // The island table includes FLOOR, so an island can leave FLOOR cells inside itself.
              // Any island cell overwrites the HOLE trail laid just before it.
              IslandGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
              {
                  new KeyProb<TileType>(TileType.FLOOR, TileFreq.SOME),
                  new KeyProb<TileType>(TileType.FLOWER, TileFreq.COVER),
                  new KeyProb<TileType>(TileType.SHOOTER_FLOWER, TileFreq.LOTS),
              }));

              IslandGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
              {
                  new KeyProb<TileType>(TileType.FLOOR, TileFreq.SOME),
                  new KeyProb<TileType>(TileType.FLOWER, TileFreq.COVER),
                  new KeyProb<TileType>(TileType.SHOOTER_FLOWER, TileFreq.LOTS),
              }));

              IslandGen(stuff, size, KeyProb<TileType>.ToAdditive(new List<KeyProb<TileType>>
              {
                  new KeyProb<TileType>(TileType.FLOOR, TileFreq.SOME),
                  new KeyProb<TileType>(TileType.FLOWER, TileFreq.COVER),
                  new KeyProb<TileType>(TileType.SHOOTER_FLOWER, TileFreq.LOTS),
              }));

              ChestAndKeySpawn(stuff, size, TileType.CHEST);
            }),

            new Stage("swampy_eater_flowers", 30, FREQ.NONE, FREQ.NONE, 0.5f, 1f, StageEvent.None, (stuff, size) =>
            {
              // Order sets what survives here. The two TREE bridges and the shooter flowers go
              // onto the HOLE field first, and the three FLOOR bridges that follow overwrite any
              // of them on their paths.
              FillGen(stuff, size, TileType.HOLE);
              BridgeGen(stuff, size, TileType.TREE);
              BridgeGen(stuff, size, TileType.TREE);
              SparseGen(stuff, size, TileType.SHOOTER_FLOWER, 2, 4, 2, 5);
              BridgeGen(stuff, size, TileType.FLOOR);
              BridgeGen(stuff, size, TileType.FLOOR);
              BridgeGen(stuff, size, TileType.FLOOR);
              FillGen(stuff, new IntVec2(size.x, 2), TileType.FLOOR);

              ChestAndKeySpawn(stuff, size, TileType.CHEST);

              if (UnityEngine.Random.value < itemProb)
                RandomReplaceOne(stuff, size, TileType.BOOSTER_AXE);

            }),
        };


        /// <summary>
        /// Searches easyStage, then mediumStage, then hardStage in order and returns the first
        /// Stage whose name matches under string ==, which is an ordinal, case-sensitive
        /// comparison. A name that appears in more than one list resolves to the earliest list. It
        /// returns null when nothing matches, which includes the names of paddingStage and
        /// startingStage because they sit in no list.
        /// </summary>
        public static Stage FindStage(string name)
        {
            for (int i = 0; i < easyStage.Count; i++)
            {
                if (easyStage[i].name == name)
                    return easyStage[i];
            }

            for (int i = 0; i < mediumStage.Count; i++)
            {
                if (mediumStage[i].name == name)
                    return mediumStage[i];
            }

            for (int i = 0; i < hardStage.Count; i++)
            {
                if (hardStage[i].name == name)
                    return hardStage[i];
            }

            return null;

        }

        /// <summary>
        /// Offsets to the four edge-sharing neighbours, used by IslandGen. Diagonals are excluded,
        /// so islands grow only through shared edges.
        /// </summary>
        static IntVec2[] FourWay = { new IntVec2(1, 0), new IntVec2(-1, 0), new IntVec2(0, 1), new IntVec2(0, -1), };


        /// <summary>
        /// Overwrites a staggered lattice of cells with draws from tileTable and leaves every other
        /// cell as it was, so callers fill the grid first.
        /// </summary>
        public static void DotGridGen(Cell[,] stuff, IntVec2 size, List<KeyProb<TileType>> tileTable)
        {
            for (int y = 0; y < size.y; y++)
            {
                for (int x = 0; x < size.x; x++)
                {
                    // t flips column parity every two rows. Row 0 gets x = 0, 2, 4, row 2 gets x =
                    // 1, 3, 5, row 4 returns to even x, and rows 1 and 3 are skipped entirely by
                    // the y % 2 test.
                    int t = (y / 2) % 2;

                    if (y % 2 == 0 && (x + t) % 2 == 0)
                    {
                        // Random.value lies in [0, 1] and is passed with the table that ToAdditive
                        // built at the call site, so each lattice cell gets an independent draw.
                        TileType type = KeyProb<TileType>.FetchKeyByProb(tileTable, UnityEngine.Random.value);
                        stuff[x, y] = new Cell(type);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces every cell of the size.x by size.y area with a new Cell drawn independently
        /// from tileTable. It needs no prior fill and discards anything already there.
        /// </summary>
        public static void RandomGen(Cell[,] stuff, IntVec2 size, List<KeyProb<TileType>> tileTable)
        {
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    TileType type = KeyProb<TileType>.FetchKeyByProb(tileTable, UnityEngine.Random.value);
                    stuff[x, y] = new Cell(type);
                }
            }
        }

        /// <summary>
        /// Walks upward from row 0 at a random column and stamps one tile per step. Unity's integer
        /// Random.Range excludes its upper bound, so with the defaults each step rises 2, 3 or 4
        /// rows and moves 2 or 3 columns, with left or right chosen by a coin flip.
        /// </summary>
        static public void SparseGen(Cell[,] stuff, IntVec2 size, TileType type, int xMin = 2, int xMax = 4, int yMin = 2, int yMax = 5)
        {
            int x = UnityEngine.Random.Range(0, size.x);
            int y = 0;
            while (true)
            {
                int up = UnityEngine.Random.Range(yMin, yMax);
                int shift = UnityEngine.Random.value < 0.5f ? UnityEngine.Random.Range(xMin, xMax) : UnityEngine.Random.Range(xMin, xMax) * -1;

                // x + shift is reduced through Utils.PositiveMod by size.x rather than clamped, so
                // a negative shift near column 0 still yields a column index for the write below.
                x = Utils.PositiveMod(x + shift, size.x);
                // y advances before the first write, so row 0 itself is never painted by this
                // walk.
                y += up;

                // Example with size.y = 10 and steps of 3: the walk paints rows 3, 6 and 9, then
                // reaches 12, which fails this test and breaks the loop without a write.
                if (x < size.x && y < size.y)
                    stuff[x, y] = new Cell(type);

                if (y >= size.y)
                    break;
            }
        }

        /// <summary>
        /// Draws a short wandering run from a random start. count is drawn as 3 to 6 steps, and
        /// each step, with even odds, moves one column in a direction fixed for the whole run or
        /// one row up, then paints the cell it reached. The starting cell itself is not painted,
        /// and the start row is drawn from [0, size.y - 4).
        /// </summary>
        static public void FlowGen(Cell[,] stuff, IntVec2 size, TileType type, int length)
        {
            int x = UnityEngine.Random.Range(0, size.x);
            int y = UnityEngine.Random.Range(0, size.y - 4);
            int count = UnityEngine.Random.Range(3, 7);
            int dir = UnityEngine.Random.value < 0.5f ? 1 : -1;

            for (int i = 0; i < count; i++)
            {
                if (UnityEngine.Random.value < 0.5f)
                    x = Utils.PositiveMod(x + dir, size.x);
                else
                    y += 1;

                // Leaving through the last row ends the run early, so fewer than count tiles may
                // be written.
                if (y >= size.y)
                    break;

                if (x < size.x && y < size.y)
                    stuff[x, y] = new Cell(type);
            }
        }

        /// <summary>
        /// Works like SparseGen but tighter. Range(1, 3) gives a rise of 1 or 2 rows, and Range(1,
        /// 2) always returns 1, so every step moves exactly one column left or right. Each painted
        /// cell draws its own type from tileTable, and row 0 is skipped because y advances before
        /// the first write.
        /// </summary>
        static public void DenseGen(Cell[,] stuff, IntVec2 size, List<KeyProb<TileType>> tileTable)
        {
            int x = UnityEngine.Random.Range(0, size.x);
            int y = 0;
            while (true)
            {
                int up = UnityEngine.Random.Range(1, 3);
                int shift = UnityEngine.Random.value < 0.5f ? UnityEngine.Random.Range(1, 2) : UnityEngine.Random.Range(1, 2) * -1;

                x = Utils.PositiveMod(x + shift, size.x);
                y += up;

                // Checking the end before writing means the step that overshoots the last row
                // never reaches stuff.
                if (y >= size.y)
                    break;

                if (x < size.x && y < size.y)
                {
                    TileType type = KeyProb<TileType>.FetchKeyByProb(tileTable, UnityEngine.Random.value);
                    stuff[x, y] = new Cell(type);
                }
            }
        }

        /// <summary>
        /// Grows a patch outward from a random start. Each iteration paints the current cell from
        /// tileTable and records it in done. It then adds its four neighbours, passed through
        /// Utils.PositiveMod on both axes and skipped if already done, to candidates, and picks the
        /// next cell from all candidates gathered so far. Because candidates pile up from every
        /// painted cell, the patch spreads as a blob rather than a line.
        /// </summary>
        public static void IslandGen(Cell[,] stuff, IntVec2 size, List<KeyProb<TileType>> tileTable)
        {
            IntVec2 startingPoint = new IntVec2(UnityEngine.Random.Range(0, size.x), UnityEngine.Random.Range(0, size.y));

            HashSet<IntVec2> candidates = new HashSet<IntVec2>();
            HashSet<IntVec2> done = new HashSet<IntVec2>();

            // Sets the patch size: one cell is painted per iteration, ten in all.
            int loopMax = 10;

            IntVec2 picked = startingPoint;
            for (int i = 0; i < loopMax; i++)
            {
                TileType type = KeyProb<TileType>.FetchKeyByProb(tileTable, UnityEngine.Random.value);
                stuff[picked.x, picked.y] = new Cell(type);
                done.Add(picked);

                for (int j = 0; j < 4; j++)
                {
                    IntVec2 neighbour = picked + FourWay[j];
                    neighbour = new IntVec2(Utils.PositiveMod(neighbour.x, size.x), Utils.PositiveMod(neighbour.y, size.y));

                    if (!done.Contains(neighbour))
                        candidates.Add(neighbour);
                }

                // ElementAt enumerates the set to the drawn index, so the next cell is uniform
                // over all current candidates. Removing it keeps it from being offered again once
                // it is painted and added to done.
                picked = candidates.ElementAt(UnityEngine.Random.Range(0, candidates.Count));
                candidates.Remove(picked);
            }
        }

        /// <summary>
        /// Traces a path from a random column on row 0 to the last row, painting every cell it
        /// visits. On each step it either moves one column sideways or one row up. Sideways moves
        /// keep one direction for the rest of that row, chosen by a coin flip at the row's first
        /// sideways step, and an up move resets it.
        /// </summary>
        public static void BridgeGen(Cell[,] stuff, IntVec2 size, TileType type)
        {
            int x = UnityEngine.Random.Range(0, size.x);
            int y = 0;
            int nextScroll = 0;

            while (y < size.y)
            {
                stuff[x, y] = new Cell(type);

                // Starting a sideways run has chance 0.5 and continuing it has chance 0.3. After
                // the first sideways step, the chance of two more in the same row is 0.3 × 0.3 =
                // 0.09, so runs stay short.
                float dirProb = nextScroll == 0 ? 0.5f : 0.3f;
                if (UnityEngine.Random.value < dirProb)
                {
                    // Once a direction is set the walk never reverses within that row, so it
                    // cannot step back onto cells it just painted.
                    if (nextScroll == 1 || nextScroll == -1)
                        x = Utils.PositiveMod(x + nextScroll, size.x);
                    else
                    {
                        nextScroll = UnityEngine.Random.value < 0.5f ? 1 : -1;
                        x = Utils.PositiveMod(x + nextScroll, size.x);
                    }
                }
                else
                {
                    // Rows are climbed one at a time and the cell at each new row is painted on
                    // the next pass, so the path touches every row before y reaches size.y and the
                    // loop ends.
                    y += 1;
                    nextScroll = 0;
                }
            }
        }

        /// <summary>
        /// Samples random cells, with repeats possible, up to size.x × size.y times, and turns the
        /// first FLOOR cell found into tileType before stopping. Null cells and any other tile are
        /// skipped. If no FLOOR cell turns up within that budget, the grid is left unchanged and
        /// nothing reports it. Example: a 10 by 26 area allows 260 draws.
        /// </summary>
        public static void RandomReplaceOne(Cell[,] stuff, IntVec2 size, TileType tileType)
        {
            int tryMax = size.x * size.y;

            while (tryMax > 0)
            {
                tryMax--; // не вешай

                int x = UnityEngine.Random.Range(0, size.x);
                int y = UnityEngine.Random.Range(0, size.y);

                var cell = stuff[x, y];
                if (cell != null && cell.tileType == TileType.FLOOR)
                {
                    stuff[x, y] = new Cell(tileType);
                    break;
                }
            }
        }

        /// <summary>
        /// Paints two overlapping rectangles from tileTable. Each side is 3 or 4 cells long
        /// (Range(3, 5)). The first rectangle is anchored at a random pivot, and the second is
        /// shifted from it by 2 on each axis, since Range(2, 3) yields 2, with a sign from
        /// Utils.RandomSignInt. Example: pivot (5, 5) with offset (2, -2) anchors the second
        /// rectangle at (7, 3).
        /// </summary>
        public static void JiggerRectGen(Cell[,] stuff, IntVec2 size, List<KeyProb<TileType>> tileTable)
        {
            IntVec2 rectMin = new IntVec2(3, 3);
            IntVec2 rectMax = new IntVec2(5, 5);

            IntVec2 r1 = new IntVec2(UnityEngine.Random.Range(rectMin.x, rectMax.x), UnityEngine.Random.Range(rectMin.y, rectMax.y));
            IntVec2 r2 = new IntVec2(UnityEngine.Random.Range(rectMin.x, rectMax.x), UnityEngine.Random.Range(rectMin.y, rectMax.y));
            IntVec2 pivot = new IntVec2(UnityEngine.Random.Range(0, size.x), UnityEngine.Random.Range(0, size.y));

            for (int x = 0; x < r1.x; x++)
            {
                for (int y = 0; y < r1.y; y++)
                {
                    // Each position goes through IntVec2.PositiveMod(size) before indexing, so
                    // rectangles anchored near the far edges still produce indices to write.
                    IntVec2 paint = (pivot + new IntVec2(x, y)).PositiveMod(size);
                    TileType type = KeyProb<TileType>.FetchKeyByProb(tileTable, UnityEngine.Random.value);
                    stuff[paint.x, paint.y] = new Cell(type);
                }
            }

            IntVec2 offset = new IntVec2(UnityEngine.Random.Range(2, 3) * Utils.RandomSignInt(), UnityEngine.Random.Range(2, 3) * Utils.RandomSignInt());
            for (int x = 0; x < r2.x; x++)
            {
                for (int y = 0; y < r2.y; y++)
                {
                    IntVec2 paint = (pivot + offset + new IntVec2(x, y)).PositiveMod(size);
                    TileType type = KeyProb<TileType>.FetchKeyByProb(tileTable, UnityEngine.Random.value);
                    stuff[paint.x, paint.y] = new Cell(type);
                }
            }
        }

        /// <summary>
        /// Overwrites every cell of the given area with a new Cell of one type. The area comes from
        /// size rather than the array bounds, so callers can fill a strip, and stuff must be at
        /// least that large.
        /// </summary>
        public static void FillGen(Cell[,] stuff, IntVec2 size, TileType type)
        {
            for (int y = 0; y < size.y; y++)
            {
                for (int x = 0; x < size.x; x++)
                {
                    stuff[x, y] = new Cell(type);
                }
            }
        }

        /// <summary>
        /// Makes two independent rolls: a chest with chance 0.25 and a key with chance 0.125, each
        /// placed through RandomReplaceOne onto a FLOOR cell. Both, one or neither may appear. The
        /// key cannot replace a chest placed just before, because only FLOOR cells are chosen.
        /// </summary>
        public static void ChestAndKeySpawn(Cell[,] stuff, IntVec2 size, TileType type)
        {
            if (UnityEngine.Random.value < 0.25f)
                RandomReplaceOne(stuff, size, TileType.CHEST);

            if (UnityEngine.Random.value < 0.125f)
                RandomReplaceOne(stuff, size, TileType.KEY);
        }
    }
}
