/*
 * Declares the integer-coded vocabulary of the model: Tile numbers for terrain, hazard, climbing,
 * wall, tunnel and placeable-object cells, small enums for sheets, locks, blocks and treasure
 * prizes, and the storage interfaces that hand out BinaryReader and BinaryWriter objects and
 * delete files. Several enums line up with runs of Tile values, so a property can be read off a
 * tile by subtracting the first tile of its run.
 */
using UnityEngine;

namespace OBTEDOR {
	/// <summary>
	/// Each member without an explicit value is one more than the member before it. Inserting or
	/// reordering a member therefore renumbers everything after it up to the next explicit value.
	/// For example, Ground_Top is 1 and Ground_Horizontal_OverlapBoth lands on 28, which is why
	/// Fire_Top restarts at 29. Numbers that no member takes, such as 132 to 134 and 181 to 190,
	/// have no name, and casting them to Tile yields an unnamed value.
	/// </summary>
	public enum Tile { 
		UNKNOWN = 0,
		Ground_Top=1, Ground_TopLeft, Ground_TopRight, Ground_TopLeft_OverlapRight, Ground_TopRight_OverlapLeft,
		Ground_Center, Ground_Right, Ground_Left, Ground_Bottom,
		Ground_Top_OverlapLeft, Ground_Top_OverlapRight, Ground_TopCap, Ground_Vertical,
		Ground_Horizontal_OverlapLeft, Ground_Horizontal_OverlapRight, Ground_BottomCap, Ground_Top_OverlapBoth,
		Ground_LeftCap, Ground_Horizontal, Ground_RightCap, Ground_Point,
		Platform_Left, Platform_Middle, Platform_Right, Platform_Point,
		Ground_BottomLeft, Ground_BottomRight, Ground_Horizontal_OverlapBoth,

		/// <summary>
		/// These two ground codes sit at 125 and 126, beside the hidden-wall overlap codes 122 to
		/// 124, rather than in the 1 to 28 ground run.
		/// </summary>
		Ground_RightCap_OverlapLeft = 125, Ground_LeftCap_OverlapRight = 126,

		Fire_Top=29, Fire_TopLeft, Fire_TopRight,
		Fire_Center, Fire_Right, Fire_Left, Fire_Bottom,
		Fire_TopCap, Fire_Vertical, Fire_BottomCap, Fire_LeftCap,
		Fire_Horizontal, Fire_RightCap, Fire_BottomLeft, Fire_BottomRight,
		Fire_Point,

		Ladder_Top=45, Ladder_Center, Ladder_Bottom, Ladder_Point,
		MonkeyBar_Left, MonkeyBar_Center, MonkeyBar_Right,
		Spike_WallBelow, Spike_WallAbove, Spike_WallRight, Spike_WallLeft, Spike_Point,
		Spike_Top, Spike_TopLeft, Spike_TopRight,
		/// <summary>
		/// Spike_Center restarts at 62 after Spike_TopRight at 59, and the explicit values through
		/// Spike_BottomLeft=78 leave 60, 61, 66, 67, 70, 71, 73 and 77 unnamed.
		/// </summary>
		Spike_Center=62, Spike_Right, Spike_Left, Spike_Bottom,
		Spike_TopCap=68, Spike_Vertical, Spike_BottomCap = 72, Spike_LeftCap=74,
		Spike_Horizontal, Spike_RightCap, Spike_BottomLeft=78, Spike_BottomRight,
		VineWall_Top=80, VineWall_TopLeft, VineWall_TopRight,
		VineWall_Center, VineWall_Right, VineWall_Left, VineWall_Bottom,
		VineWall_TopCap, VineWall_Vertical, VineWall_BottomCap, VineWall_LeftCap,
		VineWall_Horizontal, VineWall_RightCap, VineWall_BottomLeft, VineWall_BottomRight,

		HiddenWall_Top=95, HiddenWall_TopLeft, HiddenWall_TopRight,
		HiddenWall_TopLeft_OverlapRight, HiddenWall_TopRight_OverlapLeft, HiddenWall_Center,
		HiddenWall_Right, HiddenWall_Left, HiddenWall_Bottom,
		HiddenWall_Top_OverlapLeft, HiddenWall_Top_OverlapRight, HiddenWall_TopCap, HiddenWall_Vertical,
		HiddenWall_Horizontal_OverlapLeft, HiddenWall_Horizontal_OverlapRight, HiddenWall_BottomCap, HiddenWall_Top_OverlapBoth,
		HiddenWall_LeftCap, HiddenWall_Horizontal, HiddenWall_RightCap, HiddenWall_Point,
		HiddenWall_BottomLeft, HiddenWall_BottomRight,

		Tunnel_Left = 118, Tunnel_Center, Tunnel_Right, Tunnel_Point,
		/// <summary>
		/// The explicit 122 follows Tunnel_Point at 121, and the next two members take 123 and 124,
		/// just below the ground overlap codes at 125.
		/// </summary>
		HiddenWall_Horizontal_OverlapBoth = 122, HiddenWall_RightCap_OverlapLeft ,HiddenWall_LeftCap_OverlapRight,

		Empty=127,

		Platform_Left_SpikeBelow=128, Platform_Middle_SpikeBelow, Platform_Right_SpikeBelow, Platform_Point_SpikeBelow,

		/// <summary>
		/// Counting up from 135, the carets take 151 to 154, the chest tiles 147 to 149 and the
		/// spring launchers end at 179, so the explicit Treadmill_Left_Middle=180 continues the
		/// count without a jump.
		/// </summary>
		DesignBuilder_Checkpoint=135, DesignBuilder_EndingPoint, DesignBuilder_WavingSnail,
		DesignBuilder_MinorKey, DesignBuilder_MajorKey, DesignBuilder_Coin,
		DesignBuilder_ExplodingBlock, DesignBuilder_MinorLockableBlock,
		DesignBuilder_MajorLockableBlock, DesignBuilder_SwitchableBlock, DesignBuilder_SwitchButton,
		DesignBuilder_FallingBlock, DesignBuilder_TreasureChest_Unlocked,
		DesignBuilder_TreasureChest_MinorLocked, DesignBuilder_TreasureChest_MajorLocked,
		DesignBuilder_Portal, DesignBuilder_CaretUp, DesignBuilder_CaretDown,
		DesignBuilder_CaretLeft, DesignBuilder_CaretRight,
		DesignBuilder_SuperCoin,
		DesignBuilder_Enemy_None, DesignBuilder_Skeleton, DesignBuilder_Worm, DesignBuilder_BananaGuard,
		DesignBuilder_CandyCornBat, DesignBuilder_Gunter, DesignBuilder_CupCake, DesignBuilder_OhDamnLemonGrab, DesignBuilder_BigSkeleton,
		DesignBuilder_SnowballBat, DesignBuilder_BugBat,
		DesignBuilder_GiantGunterBoss, DesignBuilder_BossHudson, DesignBuilder_BossMagicMan, DesignBuilder_BossDoodleWizard, DesignBuilder_Hive,
		DesignBuilder_DoodleEnemy1, DesignBuilder_DoodleEnemy2, DesignBuilder_NightoDemon1, DesignBuilder_NightoDemon2,
		DesignBuilder_SpringLauncher_Up, DesignBuilder_SpringLauncher_Down,
		DesignBuilder_SpringLauncher_Left, DesignBuilder_SpringLauncher_Right,
		DesignBuilder_Treadmill_Left_Middle = 180, DesignBuilder_Treadmill_Right_Middle = 191,

		/// <summary>
		/// From 192, the Hero, Powerup and Character groups of eight, seven and eight members take
		/// 192 to 199, 200 to 206 and 207 to 214. Treadmill caps then take 215 to 218 and fireballs
		/// 219 to 222.
		/// </summary>
		DesignBuilder_Hero_NONE=192, DesignBuilder_Hero_Finn, DesignBuilder_Hero_Jake,
		DesignBuilder_Hero_Marceline, DesignBuilder_Hero_IceKing, DesignBuilder_Hero_FlamePrincess,
		DesignBuilder_Hero_BMO, DesignBuilder_Hero_Fiona,
		DesignBuilder_Powerup_None, DesignBuilder_Powerup_Health, DesignBuilder_Powerup_JetPack, DesignBuilder_Powerup_Robot,
		DesignBuilder_Powerup_Armor, DesignBuilder_Powerup_Bombs, DesignBuilder_Powerup_Gun,
		DesignBuilder_Character_None, DesignBuilder_Character_Finn, DesignBuilder_Character_Jake, DesignBuilder_Character_Marcelene,
		DesignBuilder_Character_IceKing, DesignBuilder_Character_FlamePrincess, DesignBuilder_Character_BMO, DesignBuilder_Character_FionaCake,
		DesignBuilder_Treadmill_Left_LeftCap, DesignBuilder_Treadmill_Left_RightCap,
		DesignBuilder_Treadmill_Right_LeftCap, DesignBuilder_Treadmill_Right_RightCap,
		DesignBuilder_FireballUp, DesignBuilder_FireballDown, DesignBuilder_FireballLeft, DesignBuilder_FireballRight,

		/// <summary>
		/// MovingPlatform is the only negative code, so it falls outside every range above.
		/// </summary>
		MovingPlatform = -1,
	}

    public enum TreasurePrizeType {
            NONE = 0, Coins = 1, SuperCoin = 2, PowerUp = 3, MinorKey = 4, MajorKey = 5
    }

    /// <summary>
    /// Reading a sheet takes only its UUID string, while writing and deleting take the Sheet
    /// object; every method also receives the World the file belongs to.
    /// </summary>
    public interface WorldSaveProxy
    {
        System.IO.BinaryReader readerForWorld(World theWorld);
        System.IO.BinaryReader readerForWorldSheet(World theWorld, string sheetUUID);

        System.IO.BinaryWriter writerForWorld(World theWorld);
        System.IO.BinaryWriter writerForWorldSheet(World theWorld, Sheet theSheet);

        bool deleteWorldFile(World theWorld);
        bool deleteWorldSheetFile(World theWorld, Sheet theSheet);
    }

    /// <summary>
    /// How a sheet's glyphs are drawn. UNKNOWN is 0, so an unset mode reads as UNKNOWN.
    /// </summary>
    public enum SheetMode { UNKNOWN = 0, Stamp = 1, Glyph = 2 }

    public enum SheetType { }

    /// <summary>
    /// Stored as Int32; numbered in the order of the caret tiles.
    /// </summary>
    public enum Direction { Direction_Up = 0, Direction_Down = 1, Direction_Left = 2, Direction_Right = 3 }

    /// <summary>
    /// Stored as Int32; numbered in the order of the DesignBuilder_Powerup_* tiles.
    /// </summary>
    public enum PowerUpType { None = 0, Health = 1, JetPack = 2, Robot = 3, Armor = 4, Bombs = 5, Gun = 6 }

    /// <summary>
    /// Stored as Int32; numbered in the order of the DesignBuilder_Hero_* tiles.
    /// </summary>
    public enum HeroType { NONE = 0, Jake = 2 }

    /// <summary>
    /// Members follow the order of the tiles DesignBuilder_TreasureChest_Unlocked, _MinorLocked and
    /// _MajorLocked, so tile 148 minus 147 gives LockedMinor.
    /// </summary>
    public enum LockState { Unlocked = 0, LockedMinor = 1, LockedMajor = 2 }

    public enum SwitchButtonPressType { Touch = 0 }

    /// <summary>
    /// NOT_PRESENT is 0, so a default OptionalItem is absent.
    /// </summary>
    public enum Present { NOT_PRESENT = 0, PRESENT = 1 }

    public enum EnemyType { Enemy_None = 0 }

    /// <summary>
    /// The order differs from the block tiles (ExplodingBlock 141, MinorLockableBlock 142,
    /// MajorLockableBlock 143, SwitchableBlock 144), so a BlockType cannot be found by subtracting
    /// a base tile. For example, Switchable is 2, while its tile is the fourth in that run.
    /// </summary>
    public enum BlockType { UnknownBlockType = 0, Exploding = 1, Switchable = 2, LockedMinor = 3, LockedMajor = 4 }

    /// <summary>
    /// Storage backend for the glyph world and its glyph sheets; OBTEDORProject implements it.
    /// </summary>
    public interface GlyphWorldSaveProxy
    {
        /// <summary>
        /// The glyph world reader takes no argument, and glyph sheets are read by integer sheetID
        /// but written and deleted through the GlyphSheet object.
        /// </summary>
        System.IO.BinaryReader readerForGlyphWorld();
        System.IO.BinaryReader readerForGlyphSheet(int sheetID);
        System.IO.BinaryWriter writerForGlyphWorld(GlyphWorld theWorld);
        System.IO.BinaryWriter writerForGlyphSheet(GlyphSheet theSheet);
        bool deleteGlyphSheetFile(GlyphSheet theSheet);
    }

    /// <summary>
    /// Where a Sheet saves itself; World implements it.
    /// </summary>
    public interface SheetSaveProxy
    {
        System.IO.BinaryWriter writerForSheet(Sheet theSheet);
    }
}
