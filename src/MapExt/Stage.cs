/*
 * Stage holds the settings for one stage of a level: its name and length, bee and scorpion
 * intervals, a friend probability, a speed factor, a random event and a callback that fills a grid
 * of Cell objects given an IntVec2. TileFreq and FREQ are two sets of named float constants, and
 * Cell wraps a single TileType.
 */
using Stores;
using System;
using UnityEngine;

namespace MapExt
{
    class TileFreq
    {
        /// <summary>
        /// NONE has no initializer, so it is the float default 0. The other values fall from COVER
        /// at 1 down to VERY_RARE at 0.001. None of these fields is readonly.
        /// </summary>
        public static float NONE;
        public static float COVER = 1f;
        public static float TONS = 0.4f;
        public static float LOTS = 0.2f;
        public static float MANY = 0.1f;
        public static float SOME = 0.05f;
        public static float FEW = 0.02f;
        public static float RARE = 0.005f;
        public static float VERY_RARE = 0.001f;
    }

    class FREQ
    {
        /// <summary>
        /// NONE is 0 here too, but this scale runs the other way: RARE is the largest value at 3
        /// and LOTS the smallest at 0.25.
        /// </summary>
        public static float NONE;
        public static float RARE = 3f;
        public static float FEW = 1.5f;
        public static float SOME = 1f;
        public static float MANY = 0.5f;
        public static float LOTS = 0.25f;
    }

    public class Cell
    {
        public Cell(TileType tileType)
        {
            this.tileType = tileType;
        }
        public TileType tileType;
    }

    public class Stage
    {
        public string name;
        public int length;
        public StageEvent randomEvent;
        /// <summary>
        /// Properties with private setters are fixed after construction. name, length and
        /// randomEvent are public fields that any caller can reassign.
        /// </summary>
        public float beeInterval { get; private set; }
        public float scorpionInterval { get; private set; }
        public Action<Cell[,], IntVec2> genFunc { get; private set; }
        public float friendProb { get; private set; }
        public float speedFactor { get; private set; }
        

        public Stage(string name, int len, float bee, float scorpion, float friend, float speedFactor, StageEvent sevent, Action<Cell[,], IntVec2> genFunc)
        {
            this.name = name;
            this.length = len;
            this.beeInterval = bee;
            this.scorpionInterval = scorpion;
            this.friendProb = friend;
            this.speedFactor = speedFactor;
            this.randomEvent = sevent;
            this.genFunc = genFunc;
        }

        public Stage Clone()
        {
            // Clone passes every stored value back through the constructor. Reassigning the
            // clone's public fields afterwards does not change the original's fields.
            return new Stage(name, length, beeInterval, scorpionInterval, friendProb, speedFactor, randomEvent, genFunc);
        }
    }
}
