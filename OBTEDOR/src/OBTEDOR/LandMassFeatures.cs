/*
 * Defines the value types for features placed on a land mass, each anchored to one or two
 * GridLocations. Every type pairs a BinaryReader constructor with a saveData method that writes
 * the same fields in the same order as 32-bit ints, with enums cast to int, and returns the byte
 * count written. Changing the field order on one side without the other shifts every later read in
 * the stream. HazardEmitter can derive its direction and distance from two end points, and
 * TreasureChest exposes its coins or power-up only when its prize kind matches.
 */
using UnityEngine;
using System.IO;

namespace OBTEDOR
{
	/// <summary>
	/// A power-up at a grid cell; its stream form is 12 bytes: location row, location column, then
	/// power.
	/// </summary>
	public struct PowerUp
	{
		public GridLocation location;
		public PowerUpType power;

		/// <summary>
		/// The bool is ignored; this builds the placeholder power-up at (-1, -1) with
		/// PowerUpType.None.
		/// </summary>
		public PowerUp(bool empty) {
			location.column = -1;
			location.row = -1;
			power = PowerUpType.None;
		}
		public PowerUp(int column, int row, PowerUpType p = PowerUpType.None) {
			location.column = column;
			location.row = row;
			power = p;
		}
		public PowerUp(ref BinaryReader reader) {
			location = new GridLocation(ref reader);
			power = (PowerUpType)reader.ReadInt32();
		}
		public void setPower(PowerUpType p) {
			power = p;
		}
		public int saveData(ref BinaryWriter writer) {
			int bytesWritten = 0;
			bytesWritten += location.saveData(ref writer);
			int temp = (int)power;
			writer.Write(temp);
			bytesWritten += 4;
			
			return bytesWritten;
		}
	}
	/// <summary>
	/// An emitter at a cell that emits in one direction over a number of cells; stream form is 16
	/// bytes: row, column, direction, distance.
	/// </summary>
	public struct HazardEmitter
	{
		public GridLocation location;
		public Direction emitDirection;
		public int emitDistance;

		/// <summary>
		/// Starts pointing down with distance zero.
		/// </summary>
		public HazardEmitter(GridLocation aLocation) {
			location = aLocation;
			emitDirection = Direction.Direction_Down;
			emitDistance = 0;
		}
		public HazardEmitter(int column, int row, Direction dir, int distance) {
			location.column = column;
			location.row = row;
			emitDirection = dir;
			emitDistance = distance;
		}
		/// <summary>
		/// Derives direction and distance from a start cell and an end cell on the same column or
		/// row; the code treats a smaller end row as Up. Example: (5, 10) to (5, 4) gives Up with
		/// distance 6; (2, 3) to (7, 3) gives Right with distance 5.
		/// </summary>
		public HazardEmitter(int column, int row, int endColumn, int endRow) {
			location.column = column;
			location.row = row;
			// These defaults remain when the end point equals the start or shares neither the
			// column nor the row, so such pairs yield Up with distance 0.
			emitDirection = Direction.Direction_Up; emitDistance = 0;
			
			if(column == endColumn) {
				if(row > endRow) {
					emitDirection = Direction.Direction_Up;
					emitDistance = (row - endRow);
				} else if(row < endRow) {
					emitDirection = Direction.Direction_Down;
					emitDistance = (endRow - row);
				}
			} else if(row == endRow) {
				if(column < endColumn) {
					emitDirection = Direction.Direction_Right;
					emitDistance = (endColumn - column);
				} else if(column > endColumn) {
					emitDirection = Direction.Direction_Left;
					emitDistance = (column - endColumn);
				}
			}
		}

		public HazardEmitter(ref BinaryReader reader) {
			location = new GridLocation(ref reader);
			emitDirection = (Direction)reader.ReadInt32();
			emitDistance = reader.ReadInt32();
		}
		public int saveData(ref BinaryWriter writer) {
			int bytesWritten = 0;
			bytesWritten += location.saveData(ref writer);
			
			int temp = (int)emitDirection;
			writer.Write(temp);
			bytesWritten += 4;
			
			writer.Write(emitDistance);
			bytesWritten += 4;
			
			return bytesWritten;
		}

		/// <summary>
		/// Unboxes obj without a type check, so null or a different type throws; fields compare the
		/// same way as operator ==.
		/// </summary>
		public override bool Equals (object obj)
		{
			HazardEmitter other = (HazardEmitter)obj;
			return location == other.location &&
				emitDirection == other.emitDirection &&
					emitDistance == other.emitDistance;
		}
		public static bool operator ==(HazardEmitter left, HazardEmitter right) {
			return left.location == right.location &&
				left.emitDirection == right.emitDirection &&
					left.emitDistance == right.emitDistance;
		}
		public static bool operator !=(HazardEmitter left, HazardEmitter right) {
			return left.location != right.location ||
				left.emitDirection != right.emitDirection ||
					left.emitDistance != right.emitDistance;
		}

	}
	/// <summary>
	/// A rectangle from topLeft to bottomRight with one emit direction and a minimum and maximum
	/// distance; stream form is 28 bytes: two locations, then direction, min and max.
	/// </summary>
	public struct LandSpike
	{
		public GridLocation topLeft;
		public GridLocation bottomRight;
		public Direction emitDirection;
		public int emitMinDistance;
		public int emitMaxDistance;

		/// <summary>
		/// Arguments are left, top, right, bottom: the columns and rows of the two corners, not two
		/// points.
		/// </summary>
		public LandSpike(int left, int top, int right, int bottom, Direction direction, int minDistance, int maxDistance) {
			topLeft.column = left;
			topLeft.row = top;
			bottomRight.column = right;
			bottomRight.row = bottom;

			emitDirection = direction;
			emitMinDistance = minDistance;
			emitMaxDistance = maxDistance;
		}
		
		public LandSpike(ref BinaryReader reader) {
			topLeft = new GridLocation(ref reader);
			bottomRight = new GridLocation(ref reader);
			
			emitDirection = (Direction)reader.ReadInt32();
			emitMinDistance = reader.ReadInt32();
			emitMaxDistance = reader.ReadInt32();
		}
		public int saveData(ref BinaryWriter writer) {
			int bytesWritten = 0;
			bytesWritten += topLeft.saveData(ref writer);
			bytesWritten += bottomRight.saveData(ref writer);
			
			int temp = (int)emitDirection;
			writer.Write(temp);
			bytesWritten += 4;
			
			writer.Write(emitMinDistance);
			bytesWritten += 4;
			
			writer.Write(emitMaxDistance);
			bytesWritten += 4;
			
			return bytesWritten;
		}
	}
	/// <summary>
	/// Stream form is 12 bytes: location, then the hero as an int; hero defaults to HeroType.NONE.
	/// </summary>
	public struct HeroPickupItem
	{
		// each hero has a physical location on the board stored as a GridLocation
		public GridLocation location;
		public HeroType hero;

		public HeroPickupItem(int column, int row, HeroType aHero = HeroType.NONE) {
			location.column = column;
			location.row = row;
			hero = aHero;
		}

		public HeroPickupItem(ref BinaryReader reader) {
			location = new GridLocation(ref reader);
			hero = (HeroType)reader.ReadInt32();
		}
		public int saveData(ref BinaryWriter writer) {
			int bytesWritten = 0;
			
			bytesWritten += location.saveData(ref writer);
			
			int temp = (int)hero;
			writer.Write(temp);
			bytesWritten += 4;
			
			return bytesWritten;
		}
	}
	/// <summary>
	/// prize_ decides which stored value the accessors expose: numberOfCoins() answers only for
	/// Coins and powerup() only for PowerUp, otherwise giving 0 or PowerUpType.None. saveData
	/// writes all four fields whatever the prize, 24 bytes in all, so the reader constructor
	/// restores any kind.
	/// </summary>
	public struct TreasureChest
	{
		public GridLocation location;
		public LockState locked;
		private TreasurePrizeType prize_;
		private int numberOfCoins_;
		
		private PowerUpType powerup_;
		
		public TreasureChest(int column, int row, LockState lockState, int someCoins) {
			location.column = column;
			location.row = row;
			locked = lockState;
			prize_ = TreasurePrizeType.Coins;
			numberOfCoins_ = someCoins;
			powerup_ = PowerUpType.None;
		}
		public TreasureChest(int column, int row, LockState lockState, PowerUpType aPowerup) {
			location.column = column;
			location.row = row;
			locked = lockState;
			prize_ = TreasurePrizeType.PowerUp;
			powerup_ = aPowerup;
			numberOfCoins_ = 0;
		}
		/// <summary>
		/// Stores any prize kind with zero coins and no power-up, so passing Coins here makes
		/// numberOfCoins() return 0.
		/// </summary>
		public TreasureChest(int column, int row, LockState lockState, TreasurePrizeType prize) {
			location.column = column;
			location.row = row;
			locked = lockState;
			prize_ = prize;
			numberOfCoins_ = 0;
			powerup_ = PowerUpType.None;
		}
		public TreasureChest(ref BinaryReader reader) {
			location = new GridLocation(ref reader);
			locked = (LockState)reader.ReadInt32();
			prize_ = (TreasurePrizeType)reader.ReadInt32();
			numberOfCoins_ = reader.ReadInt32();
			powerup_ = (PowerUpType)reader.ReadInt32();
		}
		public TreasurePrizeType prize() {
			return prize_;
		}
		public int numberOfCoins() {
			if(prize_ == TreasurePrizeType.Coins) {
				return numberOfCoins_;
			} else {
				return 0;
			}
		}
		public PowerUpType powerup() {
			if(prize_ == TreasurePrizeType.PowerUp) {
				return powerup_;
			} else {
				return PowerUpType.None;
			}
		}
		public bool containsSuperCoin() {
			return prize_ == TreasurePrizeType.SuperCoin;
		}
		public int saveData(ref BinaryWriter writer) {
			int bytesWritten = 0;

			// save location (2 ints)
			bytesWritten += location.saveData(ref writer);

			int temp = (int)locked;
			writer.Write(temp);
			bytesWritten += 4;
			temp = (int)prize_;
			writer.Write(temp);
			bytesWritten += 4;
			writer.Write(numberOfCoins_);
			bytesWritten += 4;
			temp = (int)powerup_;
			writer.Write(temp);
			bytesWritten += 4;
			
			return bytesWritten;
		}
		
	}
	/// <summary>
	/// A tread starting at location and running width cells in one direction; stream form is 16
	/// bytes: row, column, width, direction.
	/// </summary>
	public struct Treadmill
	{
		public GridLocation location;
		public int width;
		public Direction direction;

		public Treadmill(ref BinaryReader reader) {
			location = new GridLocation(ref reader);
			width = reader.ReadInt32();
			direction = (Direction)reader.ReadInt32();
		}
		/// <summary>
		/// treadLength is stored as width.
		/// </summary>
		public Treadmill(int left, int row, int treadLength, Direction treadDirection) {
			location = new GridLocation(left, row);
			width = treadLength;
			direction = treadDirection;
		}
		public int saveData(ref BinaryWriter writer) {
			int bytesWritten = 0;
			bytesWritten += location.saveData(ref writer);

			writer.Write(width);
			bytesWritten += 4;
			int temp = (int)direction;
			writer.Write(temp);
			bytesWritten += 4;
			
			return bytesWritten;
		}
	}

	/// <summary>
	/// Links a button cell to a target cell; stream form is 20 bytes: button location, target
	/// location, then press type.
	/// </summary>
	public struct SwitchButton
	{
		public GridLocation location;
		public GridLocation targetLocation;

		// how to press the button
		public SwitchButtonPressType buttonPressType;

		public SwitchButton(ref BinaryReader reader) {
			location = new GridLocation(ref reader);
			targetLocation = new GridLocation(ref reader);
			buttonPressType = (SwitchButtonPressType)reader.ReadInt32();
		}
		/// <summary>
		/// Press type defaults to Touch.
		/// </summary>
		public SwitchButton(int column, int row,
		                    int targetColumn, int targetRow,
		                    SwitchButtonPressType buttonType = SwitchButtonPressType.Touch) {
			location = new GridLocation(column, row);
			targetLocation = new GridLocation(targetColumn, targetRow);
			buttonPressType = buttonType;
		}
		public int saveData(ref BinaryWriter writer) {
			int bytesWritten = 0;
			
			bytesWritten += location.saveData(ref writer);
			bytesWritten += targetLocation.saveData(ref writer);
			
			int temp = (int)buttonPressType;
			writer.Write(temp);
			bytesWritten += 4;

			return bytesWritten;
		}

	}

	/// <summary>
	/// Stream form is 16 bytes: location, direction, distance, read back in that order by the
	/// reader constructor.
	/// </summary>
	public struct SpringLauncher
	{
		public GridLocation location;
		public Direction direction;
		public int distance;
		
		public SpringLauncher(int column, int row, Direction dir, int aDistance) {
			location.column = column;
			location.row = row;
			direction = dir;
			distance = aDistance;
		}

		public SpringLauncher(ref BinaryReader reader) {
			location = new GridLocation(ref reader);
			direction = (Direction)reader.ReadInt32();
			distance = reader.ReadInt32();
		}
		
		public int saveData(ref BinaryWriter writer) {
			int bytesWritten = 0;
			bytesWritten += location.saveData(ref writer);
			
			int temp = (int)direction;
			writer.Write(temp);
			bytesWritten += 4;
			
			writer.Write(distance);
			bytesWritten += 4;
			
			return bytesWritten;
		}
	}
}
