/*
 * Holds a rectangular tile grid together with lists of placed objects, and moves it to and from a
 * binary stream. The reading constructor and saveData walk the same fixed sequence of fields, so
 * they must change together. Tiles live in one row-major array indexed as column + row * columns_,
 * and the accessors and the platform-placement routine all share that formula. updateFromLandMass
 * merges freshly built data into an existing map, keeping old objects where the new data has one
 * at the same cell and sorting keys and block groups by what was there before. Because this is a
 * struct whose tile array and lists are reference types, copies of a LandMass share those objects.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

namespace OBTEDOR
{
    /// <summary>
    /// Assigning a LandMass copies its field values, but the tile array and every list are
    /// references, so two copies see each other's list and tile changes; only reassigning a field
    /// (as updateFromLandMass and free do) affects one copy alone.
    /// </summary>
    public struct LandMass
    {
        /// <summary>
        /// Grid height. The stream stores rows before columns, while the first constructor and
        /// size() take columns first.
        /// </summary>
        private int rows_;
        private int columns_;
        /// <summary>
        /// Row-major cells: the tile at (column, row) sits at column + row * columns_, and the
        /// length is rows_ * columns_. Example: with 10 columns, cell (3, 2) is index 23.
        /// </summary>
        private Tile[] tiles;

        /// <summary>
        /// Single optional placements with a present flag and a location. superCoin is also kept or
        /// cleared by the treasure-chest step of updateFromLandMass, and Print labels it the big
        /// coin.
        /// </summary>
        public OptionalItem wavingSnail;
        public OptionalItem superCoin;
        
        /// <summary>
        /// Compare checks element values only for coins and fallingBlocks among the plain cell
        /// lists; for checkpoints, both key lists and pushBlocks it compares only their counts.
        /// </summary>
        public List<GridLocation> checkpoints;
        /// <summary>
        /// Cells only. updateFromLandMass may move a cell from one key list to the other so that it
        /// keeps the kind it had before the merge.
        /// </summary>
        public List<GridLocation> minorKeys;
        public List<GridLocation> majorKeys;
        public List<GridLocation> coins;
        public List<PowerUp> powerups;
        public List<Portal> portals;
        public List<HazardEmitter> fireballEmitters;
        public List<HazardEmitter> fireSpikeEmitters;
        /// <summary>
        /// Each inner list is one group of cells, stored as a group count followed, per group, by
        /// its own count and locations. updateFromLandMass rebuilds all four grouped lists from the
        /// new data's exploding-block groups alone.
        /// </summary>
        public List<List<GridLocation>> explodingBlocks;
        public List<List<GridLocation>> switchableBlocks;
        public List<List<GridLocation>> minorLockedBlocks;
        public List<List<GridLocation>> majorLockedBlocks;
        public List<GridLocation> fallingBlocks;
        public List<GridLocation> pushBlocks;
        /// <summary>
        /// heroPickupItems, treasureChests and powerups are matched by cell in updateFromLandMass,
        /// so an existing entry survives a merge when the new data has one at the same column and
        /// row.
        /// </summary>
        public List<HeroPickupItem> heroPickupItems;
        public List<TreasureChest> treasureChests;
        public List<Treadmill> treadmills;
        public List<SpringLauncher> springLaunchers;
        /// <summary>
        /// Matched by location in updateFromLandMass; an old button can also be restored there from
        /// a cell of a new exploding-block group.
        /// </summary>
        public List<SwitchButton> switchButtons;
        public List<Enemy> enemies;
        public List<LandSpike> landSpikes;

        /// <summary>
        /// Builds a blank map: every cell gets defaultTile and every list starts empty. The
        /// arguments are columns then rows, the reverse of the stream order. A zero in either gives
        /// a zero-length tile array, for which isEmpty reports true.
        /// </summary>
        public LandMass(int columns, int rows, Tile defaultTile = Tile.Empty)
        {
            columns_ = columns;
            rows_ = rows; 
            tiles = new Tile[columns_*rows_];
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    // The same column + row * width indexing used by every other tile access in
                    // this struct.
                    tiles[j + i * columns] = defaultTile;
                }
            }
            
            wavingSnail = new OptionalItem();
            superCoin = new OptionalItem();
            landSpikes = new List<LandSpike>();
            checkpoints = new List<GridLocation>();
            minorKeys = new List<GridLocation>();
            majorKeys = new List<GridLocation>();
            coins = new List<GridLocation>();
            powerups = new List<PowerUp>();
            portals = new List<Portal>();
            fireballEmitters = new List<HazardEmitter>();
            fireSpikeEmitters = new List<HazardEmitter>();
            explodingBlocks = new List<List<GridLocation>>();
            switchableBlocks = new List<List<GridLocation>>();
            minorLockedBlocks = new List<List<GridLocation>>();
            majorLockedBlocks = new List<List<GridLocation>>();
            fallingBlocks = new List<GridLocation>();
            pushBlocks = new List<GridLocation>();
            heroPickupItems = new List<HeroPickupItem>();
            treasureChests = new List<TreasureChest>();
            treadmills = new List<Treadmill>();
            springLaunchers = new List<SpringLauncher>();
            switchButtons = new List<SwitchButton>();
            enemies = new List<Enemy>();
        }
        

        /// <summary>
        /// Reads one LandMass in exactly the order saveData writes it, plus one extra block when
        /// version is 3. The reader is left just past the consumed bytes, so the caller can read
        /// the next item straight away. A stream that ends early makes ReadInt32 throw
        /// EndOfStreamException, and a negative list count makes the List capacity constructor
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public LandMass(ref BinaryReader reader, int version) 
        {
            rows_ = reader.ReadInt32();
            columns_ = reader.ReadInt32();
            // Tile values are in the stream only when the product is positive, mirroring saveData;
            // for a 0 x N grid no tile integers are read and the next value is the snail.
            if(rows_ * columns_ > 0)
            {
                tiles = new Tile[rows_ * columns_];
                for (int i = 0; i < rows_; i++)
                {
                    for (int j = 0; j < columns_; j++)
                    {
                        // Each cell is a 4-byte integer cast straight to Tile with no range check,
                        // so unknown or negative values come through unchanged;
                        // SetNegativeTilesToEmpty can clear the negative ones afterwards.
                        tiles[j + i * columns_] = (Tile)reader.ReadInt32();
                    }
                }
            }
            else
            {
                tiles = new Tile[0];
            }
            
            // Snail first, then super coin. Both are the same type and read the same way, so
            // swapping these two lines would silently exchange the items.
            wavingSnail = new OptionalItem(ref reader);
            superCoin = new OptionalItem(ref reader);
    
            // Each list from here on is a count followed by that many entries, and the count also
            // sets the list's starting capacity.
            int count = reader.ReadInt32();
            checkpoints = new List<GridLocation>(count);
            for (int i = 0; i < count; i++)
            {
                GridLocation checkpoint = new GridLocation(ref reader);
                checkpoints.Add(checkpoint);
            }
            
            count = reader.ReadInt32();
            minorKeys = new List<GridLocation>(count);
            for (int i = 0; i < count; i++)
            {
                GridLocation key = new GridLocation(ref reader);
                minorKeys.Add(key);
            }
            
            count = reader.ReadInt32();
            majorKeys = new List<GridLocation>(count);
            for (int i = 0; i < count; i++)
            {
                GridLocation key = new GridLocation(ref reader);
                majorKeys.Add(key);
            }

            count = reader.ReadInt32();
            coins = new List<GridLocation>(count);
            for (int i = 0; i < count; i++)
            {
                GridLocation coin = new GridLocation(ref reader);
                coins.Add(coin);
            }

            count = reader.ReadInt32();
            powerups = new List<PowerUp>(count);
            for (int i = 0; i < count; i++)
            {
                PowerUp powerup = new PowerUp(ref reader);
                powerups.Add(powerup);
            }

            count = reader.ReadInt32();
            portals = new List<Portal>(count);
            for (int i = 0; i < count; i++)
            {
                Portal portal = new Portal(ref reader);
                portals.Add(portal);
            }

            count = reader.ReadInt32();
            fireballEmitters = new List<HazardEmitter>(count);
            for (int i = 0; i < count; i++)
            {
                HazardEmitter fireballEmitter = new HazardEmitter(ref reader);
                fireballEmitters.Add(fireballEmitter);
            }

            count = reader.ReadInt32();
            fireSpikeEmitters = new List<HazardEmitter>(count);
            for (int i = 0; i < count; i++)
            {
                HazardEmitter fireSpikeEmitter = new HazardEmitter(ref reader);
                fireSpikeEmitters.Add(fireSpikeEmitter);
            }

            // Only data with version exactly 3 carries the extra block, and it sits between
            // fire-spike emitters and exploding blocks, so this check has to stay at this point in
            // the sequence.
            if (version == 3)
            {
                // version 3 data holds bullet cannons, which are read and skipped
                count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    HazardEmitter bulletCannon = new HazardEmitter(ref reader);
                }
            }

            // Grouped lists nest the same pattern: an outer group count, then for each group an
            // inner count and its locations. Exploding blocks come here, while switchable and both
            // locked kinds come later, after treadmills.
            count = reader.ReadInt32();
            explodingBlocks = new List<List<GridLocation>>(count);
            for (int i = 0; i < count; i++)
            {
                int groupCount = reader.ReadInt32();
                List<GridLocation> group = new List<GridLocation>(groupCount);
                for (int j = 0; j < groupCount; j++)
                {
                    GridLocation loc = new GridLocation(ref reader);
                    group.Add(loc);
                }
                explodingBlocks.Add(group);
            }

            count = reader.ReadInt32();
            fallingBlocks = new List<GridLocation>(count);
            for (int i = 0; i < count; i++)
            {
                GridLocation loc = new GridLocation(ref reader);
                fallingBlocks.Add(loc);
            }

            count = reader.ReadInt32();
            pushBlocks = new List<GridLocation>(count);
            for (int i = 0; i < count; i++)
            {
                GridLocation loc = new GridLocation(ref reader);
                pushBlocks.Add(loc);
            }

            count = reader.ReadInt32();
            heroPickupItems = new List<HeroPickupItem>(count);
            for (int i = 0; i < count; i++)
            {
                HeroPickupItem heroItem = new HeroPickupItem(ref reader);
                heroPickupItems.Add(heroItem);
            }

            count = reader.ReadInt32();
            treasureChests = new List<TreasureChest>(count);
            for (int i = 0; i < count; i++)
            {
                TreasureChest chest = new TreasureChest(ref reader);
                treasureChests.Add(chest);
            }

            count = reader.ReadInt32();
            treadmills = new List<Treadmill>(count);
            for (int i = 0; i < count; i++)
            {
                Treadmill treadmill = new Treadmill(ref reader);
                treadmills.Add(treadmill);
            }

            // Switchable, minor-locked and major-locked groups follow one another in this order,
            // all in the nested layout.
            count = reader.ReadInt32();
            switchableBlocks = new List<List<GridLocation>>(count);
            for (int i = 0; i < count; i++)
            {
                int groupCount = reader.ReadInt32();
                List<GridLocation> group = new List<GridLocation>(groupCount);
                for (int j = 0; j < groupCount; j++)
                {
                    GridLocation loc = new GridLocation(ref reader);
                    group.Add(loc);
                }
                switchableBlocks.Add(group);
            }

            count = reader.ReadInt32();
            minorLockedBlocks = new List<List<GridLocation>>(count);
            for (int i = 0; i < count; i++)
            {
                int groupCount = reader.ReadInt32();
                List<GridLocation> group = new List<GridLocation>(groupCount);
                for (int j = 0; j < groupCount; j++)
                {
                    GridLocation loc = new GridLocation(ref reader);
                    group.Add(loc);
                }
                minorLockedBlocks.Add(group);
            }

            count = reader.ReadInt32();
            majorLockedBlocks = new List<List<GridLocation>>(count);
            for (int i = 0; i < count; i++)
            {
                int groupCount = reader.ReadInt32();
                List<GridLocation> group = new List<GridLocation>(groupCount);
                for (int j = 0; j < groupCount; j++)
                {
                    GridLocation loc = new GridLocation(ref reader);
                    group.Add(loc);
                }
                majorLockedBlocks.Add(group);
            }

            count = reader.ReadInt32();
            springLaunchers = new List<SpringLauncher>(count);
            for (int i = 0; i < count; i++)
            {
                SpringLauncher springLauncher = new SpringLauncher(ref reader);
                springLaunchers.Add(springLauncher);
            }

            count = reader.ReadInt32();
            switchButtons = new List<SwitchButton>(count);
            for (int i = 0; i < count; i++)
            {
                SwitchButton switchButton = new SwitchButton(ref reader);
                switchButtons.Add(switchButton);
            }

            count = reader.ReadInt32();
            enemies = new List<Enemy>(count);
            for (int i = 0; i < count; i++)
            {
                Enemy enemy = new Enemy(ref reader);
                enemies.Add(enemy);
            }

            // Land spikes are the last block; after this the reader sits just past this LandMass.
            count = reader.ReadInt32();
            landSpikes = new List<LandSpike>(count);
            for (int i = 0; i < count; i++)
            {
                LandSpike landSpike = new LandSpike(ref reader);
                landSpikes.Add(landSpike);
            }
        }
        
        /// <summary>
        /// Columns first, matching the first constructor's argument order.
        /// </summary>
        public GridSize size()
        {
            return new GridSize(columns_, rows_);
        }

        /// <summary>
        /// Stops at the first tile that is not Tile.Empty. Only tiles are looked at, so a grid of
        /// empty tiles counts as empty even with enemies or coins in the lists, and a 0 x 0 grid
        /// returns true.
        /// </summary>
        public bool isEmpty()
        {
            for (int i = 0; i < this.rows_; i++)
            {
                for (int j = 0; j < this.columns_; j++)
                {
                    if (this.tiles[j + i * this.columns_] != Tile.Empty)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Counts cells holding any of the sixteen Fire_ tile kinds listed below; Empty and every
        /// other tile add nothing. Example: a 3 x 1 row of Fire_Left, Fire_Horizontal, Empty gives
        /// 2.
        /// </summary>
        public int lavaCount()
        {
            int count = 0;
            for (int i = 0; i < this.rows_; i++)
            {
                for (int j = 0; j < this.columns_; j++)
                {
                    // Same row-major index formula as the accessors; any tile not named in a case
                    // falls out of the switch without counting.
                    switch (this.tiles[j + i * this.columns_])
                    {
                        case (Tile.Empty):
                            {
                                break;
                            }
                        case (Tile.Fire_Top):
                            {
                                count++;
                                break;
                            }
                        case (Tile.Fire_TopLeft):
                            {
                                count++;
                                break;
                            }
                        case (Tile.Fire_TopRight):
                            {
                                count++;
                                break;
                            }
                        case (Tile.Fire_Center):
                            {
                                count++;
                                break;
                            }
                        case (Tile.Fire_Right):
                            {
                                count++;
                                break;
                            }
                        case (Tile.Fire_Left):
                            {
                                count++;
                                break;
                            }
                        case (Tile.Fire_Bottom):
                            {
                                count++;
                                break;
                            }
                        case (Tile.Fire_TopCap):
                            {
                                count++;
                                break;
                            }
                        case (Tile.Fire_Vertical):
                            {
                                count++;
                                break;
                            }
                        case (Tile.Fire_BottomCap):
                            {
                                count++;
                                break;
                            }
                        case (Tile.Fire_LeftCap):
                            {
                                count++;
                                break;
                            }
                        case (Tile.Fire_Horizontal):
                            {
                                count++;
                                break;
                            }
                        case (Tile.Fire_RightCap):
                            {
                                count++;
                                break;
                            }
                        case (Tile.Fire_BottomLeft):
                            {
                                count++;
                                break;
                            }
                        case (Tile.Fire_BottomRight):
                            {
                                count++;
                                break;
                            }
                        case (Tile.Fire_Point):
                            {
                                count++;
                                break;
                            }
                    }
                }
            }
            return count;
        }
        
        
        /// <summary>
        /// Merges freshly built data into this map. Tiles and several lists are taken over
        /// outright, while keys, power-ups, switch buttons, block groups, hero pickup items and
        /// treasure chests are rebuilt so that what sat at a cell before keeps its kind or
        /// settings. The steps depend on their order: the switch-button step removes cells from
        /// newLand's exploding-block groups before those groups are sorted into kinds. Since
        /// LandMass is a struct, this changes only the instance it is called on, so call it on a
        /// variable or field rather than a temporary copy.
        /// </summary>
        public void updateFromLandMass(LandMass newLand)
        {
            // These lists and the tile array are shared by reference with newLand afterwards, not
            // copied. rows_, columns_ and enemies are not taken from newLand, so the adopted tile
            // array is indexed with this map's own dimensions.
            checkpoints = newLand.checkpoints;
            coins = newLand.coins;
            fallingBlocks = newLand.fallingBlocks;
            fireballEmitters = newLand.fireballEmitters;
            fireSpikeEmitters = newLand.fireSpikeEmitters;
            landSpikes = newLand.landSpikes;
            portals = newLand.portals;
            pushBlocks = newLand.pushBlocks;
            springLaunchers = newLand.springLaunchers;
            tiles = newLand.tiles;
            treadmills = newLand.treadmills;
            wavingSnail = newLand.wavingSnail;
            
            {
                // Keys keep their old kind by cell: a new minor key at a cell where this map had a
                // major key stays major, and the reverse. Example: old majorKeys holds (4, 2) and
                // newLand lists (4, 2) as minor, so (4, 2) ends in majorKeys. A cell with no old
                // key of the other kind keeps the kind newLand gave it.
                List<GridLocation> newMinorKeys = new List<GridLocation>();
                List<GridLocation> newMajorKeys = new List<GridLocation>();
                foreach(GridLocation loc in newLand.minorKeys)
                {
                    if(majorKeys.Contains(loc))
                    {
                        newMajorKeys.Add(loc);
                    }
                    else
                    {
                        newMinorKeys.Add(loc);
                    }
                }
                foreach(GridLocation loc in newLand.majorKeys)
                {
                    if(minorKeys.Contains(loc))
                    {
                        newMinorKeys.Add(loc);
                    }
                    else
                    {
                        newMajorKeys.Add(loc);
                    }
                }
                // Assigned only after both loops, because both loops read the old minorKeys and
                // majorKeys.
                minorKeys = newMinorKeys;
                majorKeys = newMajorKeys;
            }

            {
                // Indexes the current power-ups by column, then row, so each new one can be
                // matched to an old one at the same cell. If two old power-ups share a cell, the
                // later one in the list wins.
                var map = new Dictionary<int, Dictionary<int, PowerUp>>();
                foreach (PowerUp powerUp in powerups)
                {
                    if (!map.ContainsKey(powerUp.location.column))
                    {
                        map[powerUp.location.column] = new Dictionary<int, PowerUp>();
                    }
                    // Example: a power-up at column 3, row 7 is stored under map[3][7].
                    map[powerUp.location.column][powerUp.location.row] = powerUp;
                }

                List<PowerUp> newPowerups = new List<PowerUp>();
                // The result follows newLand's order and count: a cell with an old power-up keeps
                // the old one and its power, other cells take the new one, and old power-ups at
                // cells absent from newLand are dropped.
                foreach (PowerUp newPowerUp in newLand.powerups)
                {
                    Dictionary<int, PowerUp> dictionary = null;
                    PowerUp oldPowerup;
                    // Both lookups must succeed; a known column with no entry for this row still
                    // counts as a miss.
                    if(map.TryGetValue(newPowerUp.location.column, out dictionary) && dictionary.TryGetValue(newPowerUp.location.row, out oldPowerup))
                    {
                        newPowerups.Add(oldPowerup);
                    }
                    else
                    {
                        newPowerups.Add(newPowerUp);
                    }
                }
                powerups = newPowerups;
            }

            {
                // First pass: each new button is replaced by the old button at the same location
                // when there is one, otherwise the new one is kept.
                List<SwitchButton> newSwitchButtons = new List<SwitchButton>();
                foreach (SwitchButton newButton in newLand.switchButtons)
                {
                    SwitchButton button = switchButtons.Find((SwitchButton b) => {return newButton.location == b.location;});
                    // List.Find returns the default value when nothing matches, so a hit is
                    // recognised by the returned location equalling the searched one rather than
                    // by a null test.
                    if (button.location == newButton.location)
                    {
                        newSwitchButtons.Add(button);
                    }
                    else
                    {
                        newSwitchButtons.Add(newButton);
                    }
                }
                // Second pass: an old button at a cell that no kept button covers survives only if
                // some exploding-block group of newLand contains that cell; the cell is then
                // removed from the first such group and the old button re-added. Old buttons found
                // in no group are dropped.
                foreach (SwitchButton oldButton in switchButtons)
                {
                    SwitchButton button = newSwitchButtons.Find((SwitchButton b) => {return oldButton.location == b.location;});
                    if (button.location != oldButton.location)
                    {
                        // old, but not new. This can happen if old was an exploding block and the new map has it present but not in reverse.
                        for(int i = 0; i < newLand.explodingBlocks.Count; i++)
                        {
                            if(newLand.explodingBlocks[i].Contains(oldButton.location))
                            {
                                List<GridLocation> oldLocs = newLand.explodingBlocks[i];
                                // Remove changes the list object itself, which newLand shares with
                                // its caller; it also means the exploding-block step below no
                                // longer sees this cell. Storing it back at the same index puts
                                // back the same reference.
                                oldLocs.Remove(oldButton.location);
                                newLand.explodingBlocks[i] = oldLocs;
                                
                                newSwitchButtons.Add(oldButton);
                                // Stops at the first group holding the cell, so the button is
                                // added once.
                                break;
                            }
                        }
                    }
                }
                switchButtons = newSwitchButtons;
            }

            {
                // Every grouped kind is rebuilt from newLand.explodingBlocks alone; newLand's own
                // switchable and locked groups are not read. A new group takes the kind of an old
                // group it overlaps under GridLocation.ListsContainOneOrAnother, tried in the
                // order switchable, minor-locked, major-locked; with no such overlap it stays
                // exploding.
                var newExplodingBlocks = new List<List<GridLocation>>();
                var newSwitchables = new List<List<GridLocation>>();
                var newMinors = new List<List<GridLocation>>();
                var newMajors = new List<List<GridLocation>>();
                foreach (List<GridLocation> group in newLand.explodingBlocks)
                {
                    // Empty groups, including any emptied by the switch-button step, are dropped.
                    if (group.Count > 0)
                    {
                        // The lambda reads the old switchableBlocks, which is why the four fields
                        // are replaced only after the loop. Example: a new group overlapping both
                        // an old switchable group and an old minor-locked group becomes
                        // switchable, since switchable is tried first.
                        List<GridLocation> overlap = switchableBlocks.Find((List<GridLocation> list) => {return GridLocation.ListsContainOneOrAnother(group, list);});
                        if (overlap != null)
                        {
                            newSwitchables.Add(group);
                        }
                        else
                        {
                            overlap = minorLockedBlocks.Find((List<GridLocation> list) => {return GridLocation.ListsContainOneOrAnother(group, list);});
                            if (overlap != null)
                            {
                                newMinors.Add(group);
                            }
                            else
                            {
                                overlap = majorLockedBlocks.Find((List<GridLocation> list) => {return GridLocation.ListsContainOneOrAnother(group, list);});
                                if (overlap != null)
                                {
                                    newMajors.Add(group);
                                }
                                else
                                {
                                    newExplodingBlocks.Add(group);
                                }
                            }
                        }
                    }
                }
                explodingBlocks = newExplodingBlocks;
                switchableBlocks = newSwitchables;
                minorLockedBlocks = newMinors;
                majorLockedBlocks = newMajors;
            }

            {
                // Same cell matching as for power-ups: an old pickup item at a cell that also has
                // one in newLand is kept, and everything else follows newLand.
                var map = new Dictionary<int, Dictionary<int, HeroPickupItem>>();
                foreach (HeroPickupItem item in heroPickupItems)
                {
                    if (!map.ContainsKey(item.location.column))
                    {
                        map[item.location.column] = new Dictionary<int, HeroPickupItem>();
                    }
                    map[item.location.column][item.location.row] = item;
                }

                List<HeroPickupItem> newItems = new List<HeroPickupItem>();
                foreach (HeroPickupItem newItem in newLand.heroPickupItems)
                {
                    Dictionary<int, HeroPickupItem> dictionary = null;
                    HeroPickupItem oldItem;
                    if(map.TryGetValue(newItem.location.column, out dictionary) && dictionary.TryGetValue(newItem.location.row, out oldItem))
                    {
                        newItems.Add(oldItem);
                    }
                    else
                    {
                        newItems.Add(newItem);
                    }
                }
                heroPickupItems = newItems;
            }

            {
                // Set when a new chest lands on the super coin's cell; if none does, the super
                // coin is cleared at the end of this step.
                bool overlappedByBig = false;
                
                List<TreasureChest> newChests = new List<TreasureChest>();
                // Old chests indexed by column, then row, as for power-ups.
                var map = new Dictionary<int, Dictionary<int, TreasureChest>>();
                foreach (TreasureChest item in treasureChests)
                {
                    if (!map.ContainsKey(item.location.column))
                    {
                        map[item.location.column] = new Dictionary<int, TreasureChest>();
                    }
                    map[item.location.column][item.location.row] = item;
                }

                foreach (TreasureChest newChest in newLand.treasureChests)
                {
                    Dictionary<int, TreasureChest> dictionary = null;
                    TreasureChest oldChest;
                    // An old chest at the same cell wins over the new one.
                    if(map.TryGetValue(newChest.location.column, out dictionary) && dictionary.TryGetValue(newChest.location.row, out oldChest))
                    {
                        newChests.Add(oldChest);
                    }
                    else if(superCoin.present == Present.PRESENT && superCoin.location == newChest.location)
                    {
                        // A new chest on the cell of a present super coin is not added as a chest;
                        // the super coin stays present there instead. The old-chest lookup runs
                        // first, so a cell that also had an old chest keeps that chest and does
                        // not set the flag.
                        overlappedByBig = true;
                        superCoin.present = Present.PRESENT;
                        superCoin.location = newChest.location;
                    }
                    else
                    {
                        newChests.Add(newChest);
                    }
                }
                treasureChests = newChests;
                if(!overlappedByBig)
                {
                    // Reached whenever no new chest matched the super coin's cell, including when
                    // newLand has no chests at all, so merging chest-free data always leaves the
                    // super coin not present.
                    superCoin.present = Present.NOT_PRESENT;
                }
            }
        }

        /// <summary>
        /// Returns Tile.UNKNOWN for any column or row outside the grid instead of throwing.
        /// Example: on a 10 x 5 grid, (10, 0) and (0, -1) give UNKNOWN, while (3, 2) reads index
        /// 23.
        /// </summary>
        public Tile TileAtColumnRow(int column, int row)
        {
            Tile tile = Tile.UNKNOWN;
            if( column >= 0 && column < columns_ &&
                row >= 0 && row < rows_ )
            {
                tile = tiles[column + row * columns_];
            }
            return tile;
        }

        /// <summary>
        /// Writes outside the grid are ignored with no error or result, and unlike
        /// AddPlatformTileAtColumnRow no spike tiles around the cell are adjusted.
        /// </summary>
        public void SetTileAtColumnRow(Tile tile, int column, int row)
        {
            if( column >= 0 && column < columns_ &&
                row >= 0 && row < rows_ )
            {
                tiles[column + row * columns_] = tile;
            }
        }
        
        // Places a platform tile; on a spike tile the spiked variant is used, and spikes in the row above are split.
        public void AddPlatformTileAtColumnRow(Tile tile, int column, int row)
        {
            // An out-of-range position does nothing at all, including no changes to the spikes
            // around it.
            if( column >= 0 && column < columns_ &&
                row >= 0 && row < rows_ )
            {
                // The test reads the cell's current tile, before it is overwritten.
                if(Utilities.Tile_IsSpike(tiles[column + row * columns_]))
                {
                    // Placing on a spike cell uses the spiked run, 106 values above the given
                    // tile: Platform_Left becomes Platform_Left_SpikeBelow.
                    tiles[column + row * columns_] = (Tile)((int)tile + Tile.Platform_Left_SpikeBelow - Tile.Platform_Left);
                }
                else
                {
                    tiles[column + row * columns_] = tile;
                }

                // Only a placement below the top row touches the row above; at row 0 the tile is
                // just set.
                if(row > 0)
                {
                    Tile above = tiles[column + (row - 1) * columns_];
                    bool validSpike = true;
                    bool splitLeft = false, splitRight = false, splitBottom = false;
                    // Decides which neighbours of the spike cell above must change: each flag
                    // names a side whose neighbour loses its edge toward that cell once it becomes
                    // Spike_WallBelow. Point, Top and TopCap have no such neighbours and are only
                    // replaced.
                    switch(above)
                    {
                        case (Tile.Spike_Point):
                        case (Tile.Spike_Top):
                        case (Tile.Spike_TopCap):{ break;}

                        case (Tile.Spike_TopLeft):
                        case (Tile.Spike_LeftCap):{ splitRight = true; break;}
                        case (Tile.Spike_Left):{ splitRight = true; splitBottom = true; break;}
                            
                        case (Tile.Spike_Center):
                        case (Tile.Spike_Bottom):{ splitBottom = true; splitLeft = true; splitRight = true; break;}
                            
                        case (Tile.Spike_TopRight):
                        case (Tile.Spike_RightCap):{ splitLeft = true; break;}
                        case (Tile.Spike_Right):{ splitLeft = true; splitBottom = true; break;}
                            
                        case (Tile.Spike_BottomCap):
                        case (Tile.Spike_Vertical):{ splitBottom = true; break;}
                            
                        // Example: under the middle of a LeftCap, Horizontal, RightCap row, the
                        // middle turns to Spike_WallBelow, the LeftCap on its left becomes
                        // Spike_Point and the RightCap on its right becomes Spike_Point.
                        case (Tile.Spike_Horizontal):{ splitLeft = true; splitRight = true; break;}
                            
                        case (Tile.Spike_BottomLeft):{ splitRight = true; splitBottom = true; break;}
                            
                        case (Tile.Spike_BottomRight):{ splitLeft = true; splitBottom = true; break;}
                            
                        // Any other tile above, including Spike_WallBelow itself and non-spike
                        // tiles, leaves that row unchanged, so a second platform under the same
                        // cell does not split again.
                        default: {validSpike = false; break;}
                    }

                    if(validSpike)
                    {
                        // top spikes cannot be removed. (legacy bug). We add "WallBelow" as a top spike instead.
                        tiles[column + (row - 1) * columns_] = Tile.Spike_WallBelow;
                        
                        if(splitLeft)
                        {
                            // The neighbour at column - 1 of the spike row is rewritten to its
                            // shape without a right-hand partner; for example Spike_Top becomes
                            // Spike_TopRight and Spike_Horizontal becomes Spike_RightCap.
                            int splitColumn = column - 1;
                            int splitRow = row - 1;
                            Tile newTile = Tile.Empty;
                            switch(tiles[splitColumn + splitRow * columns_])
                            {
                                case (Tile.Spike_Top):{ newTile = Tile.Spike_TopRight; break;}
                                case (Tile.Spike_TopLeft):{ newTile = Tile.Spike_TopCap; break;}
                                case (Tile.Spike_Left):{ newTile = Tile.Spike_Vertical; break;}
                                case (Tile.Spike_LeftCap):{ newTile = Tile.Spike_Point; break;}
                                case (Tile.Spike_Bottom):{ newTile = Tile.Spike_BottomRight; break;}
                                case (Tile.Spike_Center):{ newTile = Tile.Spike_Right; break;}
                                case (Tile.Spike_Horizontal):{ newTile = Tile.Spike_RightCap; break;}
                                case (Tile.Spike_BottomLeft):{ newTile = Tile.Spike_BottomCap; break;}
                                // Cases with no new value, like unlisted tiles, leave newTile as
                                // Empty, which serves as the no-change marker, so this code never
                                // writes Empty into a neighbour.
                                case (Tile.Spike_RightCap):{break;}
                            }
                            if(newTile != Tile.Empty)
                            {
                                tiles[splitColumn + splitRow * columns_] = newTile;
                            }
                        }
                        
                        if(splitRight)
                        {
                            // Mirror of the left case at column + 1: for example Spike_Top becomes
                            // Spike_TopLeft and Spike_RightCap becomes Spike_Point.
                            int splitColumn = column + 1;
                            int splitRow = row - 1;
                            Tile newTile = Tile.Empty;
                            switch(tiles[splitColumn + splitRow * columns_])
                            {
                                case (Tile.Spike_Top):{ newTile = Tile.Spike_TopLeft; break;}
                                case (Tile.Spike_Bottom):{ newTile = Tile.Spike_BottomLeft; break;}
                                case (Tile.Spike_Center):{ newTile = Tile.Spike_Left; break;}
                                case (Tile.Spike_TopRight):{ newTile = Tile.Spike_TopCap; break;}
                                case (Tile.Spike_Right):{ newTile = Tile.Spike_Vertical; break;}
                                case (Tile.Spike_RightCap):{ newTile = Tile.Spike_Point; break;}
                                case (Tile.Spike_Horizontal):{ newTile = Tile.Spike_LeftCap; break;}
                                case (Tile.Spike_BottomRight):{ newTile = Tile.Spike_BottomCap; break;}
                                
                                case Tile.Spike_BottomLeft: break;
                            }
                            if(newTile != Tile.Empty)
                            {
                                tiles[splitColumn + splitRow * columns_] = newTile;
                            }
                        }
                        
                        if(splitBottom)
                        {
                            // The third neighbour is the same column at row - 2, one row further
                            // from the placed tile than the spike cell; for example Spike_Vertical
                            // there becomes Spike_BottomCap and Spike_Center becomes Spike_Bottom.
                            int splitColumn = column;
                            int splitRow = row - 2;
                            Tile newTile = Tile.Empty;
                            switch(tiles[splitColumn + splitRow * columns_])
                            {
                                case (Tile.Spike_Top):{ newTile = Tile.Spike_Horizontal; break;}
                                case (Tile.Spike_TopCap):{ newTile = Tile.Spike_Point; break;}
                                case (Tile.Spike_TopLeft):{ newTile = Tile.Spike_LeftCap; break;}
                                case (Tile.Spike_Left):{ newTile = Tile.Spike_BottomLeft; break;}
                                case (Tile.Spike_Center):{ newTile = Tile.Spike_Bottom; break;}
                                case (Tile.Spike_TopRight):{ newTile = Tile.Spike_RightCap; break;}
                                case (Tile.Spike_Right):{ newTile = Tile.Spike_BottomRight; break;}
                                case (Tile.Spike_Vertical):{ newTile = Tile.Spike_BottomCap; break;}
                            }
                            if(newTile != Tile.Empty)
                            {
                                tiles[splitColumn + splitRow * columns_] = newTile;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets every tile whose integer value is negative to Tile.Empty; all other values, known
        /// or not, are left alone.
        /// </summary>
        public void SetNegativeTilesToEmpty()
        {
            // i-- != 0 tests and then decrements, so the body sees i from count - 1 down to 0.
            // Example: 6 cells give 5, 4, 3, 2, 1, 0; with zero cells the body never runs.
            for (int i = columns_ * rows_; i-- != 0;)
            {
                if ((int)tiles[i] < 0)
                {
                    tiles[i] = Tile.Empty;
                }
            }
        }

        /// <summary>
        /// Drops this copy's references to the tile array and a set of lists, while other copies of
        /// the struct keep theirs. Afterwards, saveData and Compare on this copy, and isEmpty or
        /// lavaCount on a non-empty grid, throw NullReferenceException, so this should be the last
        /// call on the instance.
        /// </summary>
        public void free()
        {
            tiles = null;
            coins = null;
            powerups = null;
            portals = null;
            fireballEmitters = null;
            fireSpikeEmitters = null;
            explodingBlocks = null;
            switchableBlocks = null;
            minorLockedBlocks = null;
            majorLockedBlocks = null;
            fallingBlocks = null;
            enemies = null;
            landSpikes = null;
        }

        public void Print(ref StringWriter writer, string prefix)
        {
            // superCoin
            if(superCoin.present == Present.PRESENT)
            {
                writer.WriteLine(prefix + "big coin:   " + superCoin.location.column + ", " + superCoin.location.row);
            }
            else
            {
                writer.WriteLine (prefix + "big coin:   <none>");
            }
            
            // wavingSnail
            if (wavingSnail.present == Present.PRESENT)
            {
                writer.WriteLine (prefix + "snail:      " + wavingSnail.location.column + ", " + wavingSnail.location.row);
            } 
            else
            {
                writer.WriteLine (prefix + "snail:      <none>");
            }
        }

        /// <summary>
        /// Order-sensitive equality that returns at the first difference. Cheap checks come first:
        /// dimensions, both optional items, then every list's Count. Element values are then
        /// compared for coins, enemies, the four grouped block lists, falling blocks, both emitter
        /// lists, land spikes, portals, power-ups and finally every tile; the remaining lists are
        /// compared by count only. The same items in a different order compare unequal.
        /// </summary>
        public static bool Compare(LandMass land1, LandMass land2)
        {
            if (land1.columns_ != land2.columns_ || 
                land1.rows_ != land2.rows_ || 
                
                !OptionalItem.Compare(ref land1.superCoin, ref land2.superCoin) ||
                !OptionalItem.Compare(ref land1.wavingSnail, ref land2.wavingSnail) ||
                
                land1.checkpoints.Count != land2.checkpoints.Count ||
                land1.minorKeys.Count != land2.minorKeys.Count ||
                land1.majorKeys.Count != land2.majorKeys.Count ||
                land1.coins.Count != land2.coins.Count ||
                land1.powerups.Count != land2.powerups.Count ||
                land1.portals.Count != land2.portals.Count ||
                land1.fireballEmitters.Count != land2.fireballEmitters.Count ||
                land1.fireSpikeEmitters.Count != land2.fireSpikeEmitters.Count ||
                land1.explodingBlocks.Count != land2.explodingBlocks.Count ||
                land1.switchableBlocks.Count != land2.switchableBlocks.Count ||
                land1.minorLockedBlocks.Count != land2.minorLockedBlocks.Count ||
                land1.majorLockedBlocks.Count != land2.majorLockedBlocks.Count ||
                land1.fallingBlocks.Count != land2.fallingBlocks.Count ||
                land1.pushBlocks.Count != land2.pushBlocks.Count ||
                land1.heroPickupItems.Count != land2.heroPickupItems.Count ||
                land1.treasureChests.Count != land2.treasureChests.Count ||
                land1.treadmills.Count != land2.treadmills.Count ||
                land1.springLaunchers.Count != land2.springLaunchers.Count ||
                land1.switchButtons.Count != land2.switchButtons.Count ||
                land1.enemies.Count != land2.enemies.Count ||
                land1.landSpikes.Count != land2.landSpikes.Count)
                {
                    return false;
                }

            // Counts already match, so indexing land2 over land1's range stays in bounds.
            for (int i = 0; i < land1.coins.Count; i++)
            {
                if (land1.coins[i].column != land2.coins[i].column
                    || land1.coins[i].row != land2.coins[i].row)
                    return false;
            }
            
            // Enemies match on type and location only.
            for (int i = 0; i < land1.enemies.Count; i++)
            {
                if (land1.enemies[i].enemyType != land2.enemies[i].enemyType
                    || land1.enemies[i].location.column != land2.enemies[i].location.column
                    || land1.enemies[i].location.row != land2.enemies[i].location.row)
                    return false;
            }
            
            // Groups must match in order, in size and in the order of cells within each group.
            for (int i = 0; i < land1.explodingBlocks.Count; i++)
            {
                if (land1.explodingBlocks [i].Count != land2.explodingBlocks [i].Count)
                {
                    return false;
                }
                for (int j = 0; j < land1.explodingBlocks[i].Count; j++)
                {
                    if (land1.explodingBlocks [i] [j].column != land2.explodingBlocks [i] [j].column
                        || land1.explodingBlocks [i] [j].row != land2.explodingBlocks [i] [j].row)
                        return false;
                }
            }
            
            for (int i = 0; i < land1.switchableBlocks.Count; i++)
            {
                if (land1.switchableBlocks [i].Count != land2.switchableBlocks [i].Count)
                {
                    return false;
                }
                for (int j = 0; j < land1.switchableBlocks[i].Count; j++)
                {
                    if (land1.switchableBlocks [i] [j].column != land2.switchableBlocks [i] [j].column
                        || land1.switchableBlocks [i] [j].row != land2.switchableBlocks [i] [j].row)
                        return false;
                }
            }
            
            for (int i = 0; i < land1.minorLockedBlocks.Count; i++)
            {
                if (land1.minorLockedBlocks [i].Count != land2.minorLockedBlocks [i].Count)
                {
                    return false;
                }
                for (int j = 0; j < land1.minorLockedBlocks[i].Count; j++)
                {
                    if (land1.minorLockedBlocks [i] [j].column != land2.minorLockedBlocks [i] [j].column
                        || land1.minorLockedBlocks [i] [j].row != land2.minorLockedBlocks [i] [j].row)
                        return false;
                }
            }
            
            for (int i = 0; i < land1.majorLockedBlocks.Count; i++)
            {
                if (land1.majorLockedBlocks [i].Count != land2.majorLockedBlocks [i].Count)
                {
                    return false;
                }
                for (int j = 0; j < land1.majorLockedBlocks[i].Count; j++)
                {
                    if (land1.majorLockedBlocks [i] [j].column != land2.majorLockedBlocks [i] [j].column
                        || land1.majorLockedBlocks [i] [j].row != land2.majorLockedBlocks [i] [j].row)
                        return false;
                }
            }
            
            for (int i = 0; i < land1.fallingBlocks.Count; i++)
            {
                if (land1.fallingBlocks [i].column != land2.fallingBlocks [i].column
                    || land1.fallingBlocks [i].row != land2.fallingBlocks [i].row)
                    return false;
            }
            
            // Emitters match on direction, distance and location, for fireballs and fire spikes
            // alike.
            for (int i = 0; i < land1.fireballEmitters.Count; i++)
            {
                if (land1.fireballEmitters [i].emitDirection != land2.fireballEmitters [i].emitDirection
                    || land1.fireballEmitters [i].emitDistance != land2.fireballEmitters [i].emitDistance
                    || land1.fireballEmitters [i].location.column != land2.fireballEmitters [i].location.column
                    || land1.fireballEmitters [i].location.row != land2.fireballEmitters [i].location.row)
                    return false;
            }
            
            for (int i = 0; i < land1.fireSpikeEmitters.Count; i++)
            {
                if (land1.fireSpikeEmitters [i].emitDirection != land2.fireSpikeEmitters [i].emitDirection
                    || land1.fireSpikeEmitters [i].emitDistance != land2.fireSpikeEmitters [i].emitDistance
                    || land1.fireSpikeEmitters [i].location.column != land2.fireSpikeEmitters [i].location.column
                    || land1.fireSpikeEmitters [i].location.row != land2.fireSpikeEmitters [i].location.row)
                    return false;
            }
            
            // Land spikes match on both corners, the direction and both distances.
            for (int i = 0; i < land1.landSpikes.Count; i++)
            {
                if (land1.landSpikes [i].topLeft.column != land2.landSpikes [i].topLeft.column
                    || land1.landSpikes [i].topLeft.row != land2.landSpikes [i].topLeft.row
                    || land1.landSpikes [i].bottomRight.column != land2.landSpikes [i].bottomRight.column
                    || land1.landSpikes [i].bottomRight.row != land2.landSpikes [i].bottomRight.row
                    || land1.landSpikes [i].emitDirection != land2.landSpikes [i].emitDirection
                    || land1.landSpikes [i].emitMinDistance != land2.landSpikes [i].emitMinDistance
                    || land1.landSpikes [i].emitMaxDistance != land2.landSpikes [i].emitMaxDistance)
                    return false;
            }
            
            // Portals match on id, location and locked flag.
            for (int i = 0; i < land1.portals.Count; i++)
            {
                if (land1.portals [i].portalID != land2.portals [i].portalID
                    || land1.portals [i].location.column != land2.portals [i].location.column
                    || land1.portals [i].location.row != land2.portals [i].location.row
                    || land1.portals [i].locked != land2.portals [i].locked)
                    return false;
            }
            
            for (int i = 0; i < land1.powerups.Count; i++)
            {
                if (land1.powerups [i].power != land2.powerups [i].power
                    || land1.powerups [i].location.column != land2.powerups [i].location.column
                    || land1.powerups [i].location.row != land2.powerups [i].location.row)
                    return false;
            }
            
            // Dimensions already match, so one index formula fits both grids; the tiles are
            // compared last.
            for (int j = 0; j < land1.rows_; j++)
            {
                for (int i = 0; i < land1.columns_; i++)
                {
                    if (land1.tiles [i + j * land1.columns_] != land2.tiles [i + j * land2.columns_])
                        return false;
                }
            }

            return true;
        }
        
        // returns the number of bytes written
        public int saveData(ref BinaryWriter writer)
        {
            // Byte count of everything written: 4 bytes per integer plus whatever each element's
            // own saveData returns. Example: for a 10 x 5 grid, the two dimensions and the tiles
            // alone add 8 + 4 * 50 = 208.
            int size = 0;
            
            // Rows before columns, the order the reading constructor expects.
            writer.Write (rows_);
            size += 4;
            
            writer.Write (columns_);
            size += 4;

            // Same positive-product guard as the reader, so an empty grid writes no tile values.
            if(rows_ * columns_ > 0)
            {
                for (int row = 0; row < this.rows_; row++) 
                {
                    for (int column = 0; column < this.columns_; column++)
                    {
                        int tile = (int)this.tiles[column + row * this.columns_];
                        writer.Write (tile);
                    }
                }
                size += 4 * rows_ * columns_;
            }

            size += wavingSnail.saveData(ref writer);
            size += superCoin.saveData(ref writer);

            // From here each list is written as its count and then each element, in the reader's
            // order; reordering a block here without changing the reader breaks loading. No
            // bullet-cannon block is written, so this data must be read with a version other than
            // 3.
            int tempCount = checkpoints.Count;
            writer.Write (tempCount);
            size += 4;
            foreach (GridLocation checkpoint in checkpoints)
            {
                size += checkpoint.saveData(ref writer);
            }
            
            tempCount = minorKeys.Count;
            writer.Write (tempCount);
            size += 4;
            foreach (GridLocation minorGoalKey in minorKeys)
            {
                size += minorGoalKey.saveData(ref writer);
            }
            
            tempCount = majorKeys.Count;
            writer.Write (tempCount);
            size += 4;
            foreach (GridLocation majorGoalKey in majorKeys)
            {
                size += majorGoalKey.saveData(ref writer);
            }
            
            tempCount = coins.Count;
            writer.Write (tempCount);
            size += 4;
            foreach (GridLocation coin in coins)
            {
                size += coin.saveData(ref writer);
            }

            tempCount = powerups.Count;
            writer.Write (tempCount);
            size += 4;
            foreach (PowerUp power in powerups)
            {
                size += power.saveData(ref writer);
            }

            tempCount = portals.Count;
            writer.Write (tempCount);
            size += 4;
            foreach (Portal portal in portals)
            {
                size += portal.saveData(ref writer);
            }

            tempCount = fireballEmitters.Count;
            writer.Write (tempCount);
            size += 4;
            foreach (HazardEmitter fireballEmitter in fireballEmitters)
            {
                size += fireballEmitter.saveData(ref writer);
            }

            tempCount = fireSpikeEmitters.Count;
            writer.Write (tempCount);
            size += 4;
            foreach (HazardEmitter fireSpikeEmitter in fireSpikeEmitters)
            {
                size += fireSpikeEmitter.saveData(ref writer);
            }

            // Grouped lists write an outer count, then each group's count and cells.
            tempCount = explodingBlocks.Count;
            writer.Write(tempCount);
            size += 4;
            {
                for(int i = 0; i < explodingBlocks.Count; i++)
                {
                    tempCount = explodingBlocks[i].Count;
                    writer.Write(tempCount);
                    size += 4;
                    foreach(GridLocation loc in explodingBlocks[i])
                    {
                        size += loc.saveData(ref writer);
                    }
                }
            }

            tempCount = fallingBlocks.Count;
            writer.Write(tempCount);
            size += 4;
            foreach(GridLocation loc in fallingBlocks)
            {
                size += loc.saveData(ref writer);
            }

            tempCount = pushBlocks.Count;
            writer.Write(tempCount);
            size += 4;
            foreach(GridLocation loc in pushBlocks)
            {
                size += loc.saveData(ref writer);
            }

            tempCount = heroPickupItems.Count;
            writer.Write(tempCount);
            size += 4;
            foreach(HeroPickupItem item in heroPickupItems)
            {
                size += item.saveData(ref writer);
            }

            tempCount = treasureChests.Count;
            writer.Write(tempCount);
            size += 4;
            foreach(TreasureChest chest in treasureChests)
            {
                size += chest.saveData(ref writer);
            }

            tempCount = treadmills.Count;
            writer.Write(tempCount);
            size += 4;
            foreach(Treadmill tm in treadmills)
            {
                size += tm.saveData(ref writer);
            }

            tempCount = switchableBlocks.Count;
            writer.Write(tempCount);
            size += 4;
            foreach(List<GridLocation> group in switchableBlocks)
            {
                tempCount = group.Count;
                writer.Write(tempCount);
                size += 4;
                foreach(GridLocation loc in group)
                {
                    size += loc.saveData(ref writer);
                }
            }

            tempCount = minorLockedBlocks.Count;
            writer.Write(tempCount);
            size += 4;
            foreach(List<GridLocation> group in minorLockedBlocks)
            {
                tempCount = group.Count;
                writer.Write(tempCount);
                size += 4;
                foreach(GridLocation loc in group)
                {
                    size += loc.saveData(ref writer);
                }
            }

            tempCount = majorLockedBlocks.Count;
            writer.Write(tempCount);
            size += 4;
            foreach(List<GridLocation> group in majorLockedBlocks)
            {
                tempCount = group.Count;
                writer.Write(tempCount);
                size += 4;
                foreach(GridLocation loc in group)
                {
                    size += loc.saveData(ref writer);
                }
            }

            tempCount = springLaunchers.Count;
            writer.Write(tempCount);
            size += 4;
            foreach(SpringLauncher sl in springLaunchers)
            {
                size += sl.saveData(ref writer);
            }

            tempCount = switchButtons.Count;
            writer.Write(tempCount);
            size += 4;
            foreach(SwitchButton sb in switchButtons)
            {
                size += sb.saveData(ref writer);
            }

            tempCount = enemies.Count;
            writer.Write(tempCount);
            size += 4;
            foreach(Enemy enemy in enemies)
            {
                size += enemy.saveData(ref writer);
            }

            // Land spikes are written last, matching the reader's final block.
            tempCount = landSpikes.Count;
            writer.Write(tempCount);
            size += 4;
            foreach(LandSpike landSpike in landSpikes)
            {
                size += landSpike.saveData(ref writer);
            }
    
            // The total covers only what this method wrote, not anything earlier in the stream.
            return size;
        }
    }
}
