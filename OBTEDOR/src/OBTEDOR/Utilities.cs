/*
 * Collects static predicates that sort Tile values into families such as hidden wall, ground,
 * platform, ladder, spike, fire and monkey bar, plus a GUID string helper, and defines
 * WorldPortalID, a sheet and portal pair with value equality, hashing and binary save and load.
 * The families overlap: the four Platform SpikeBelow tiles count as platform, platform spike,
 * spike, spike-or-platform and ground-or-platform-with-top. Each predicate returns false for any
 * tile it does not list.
 */
using UnityEngine;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System;

namespace OBTEDOR
{
	public class Utilities
	{
		// LandMass Resource Constants
		public const int LandMass_numberOfHeaderBytes = 12;
		public const int MovingLandMass_numberOfHeaderBytes = 4;

		public Utilities()
		{
		}

		/// <summary>
		/// True for the 26 HiddenWall shapes, which carry the same shape names as the 26 Ground
		/// shapes in Tile_IsGround.
		/// </summary>
		public static bool Tile_IsHidden(Tile tile) {
			bool ret = false;
			switch(tile) {
			case Tile.HiddenWall_Top:
			case Tile.HiddenWall_TopLeft:
			case Tile.HiddenWall_TopRight:
			case Tile.HiddenWall_TopLeft_OverlapRight:
			case Tile.HiddenWall_TopRight_OverlapLeft:
			case Tile.HiddenWall_Center:
			case Tile.HiddenWall_Right:
			case Tile.HiddenWall_Left:
			case Tile.HiddenWall_Bottom:
			case Tile.HiddenWall_Top_OverlapLeft:
			case Tile.HiddenWall_Top_OverlapRight:
			case Tile.HiddenWall_TopCap:
			case Tile.HiddenWall_Vertical:
			case Tile.HiddenWall_Horizontal_OverlapLeft:
			case Tile.HiddenWall_Horizontal_OverlapRight:
			case Tile.HiddenWall_BottomCap:
			case Tile.HiddenWall_Top_OverlapBoth:
			case Tile.HiddenWall_LeftCap:
			case Tile.HiddenWall_Horizontal:
			case Tile.HiddenWall_RightCap:
			case Tile.HiddenWall_Point:
			case Tile.HiddenWall_BottomLeft:
			case Tile.HiddenWall_BottomRight:
			case Tile.HiddenWall_Horizontal_OverlapBoth:
			case Tile.HiddenWall_RightCap_OverlapLeft:
			case Tile.HiddenWall_LeftCap_OverlapRight:
				ret = true;
				break;
			default:
				ret = false;
				break;
			}
			return ret;
		}

		/// <summary>
		/// Only the four SpikeBelow platform tiles; each is also matched by Tile_IsPlatform and
		/// Tile_IsSpike.
		/// </summary>
		public static bool Tile_IsPlatformSpike(Tile tile) {
			bool ret = false;
			switch(tile) {
			case Tile.Platform_Left_SpikeBelow:
			case Tile.Platform_Middle_SpikeBelow:
			case Tile.Platform_Right_SpikeBelow:
			case Tile.Platform_Point_SpikeBelow:
				ret = true;
				break;
			default:
				break;
			}
			return ret;
		}

		/// <summary>
		/// The four plain platform tiles and their four SpikeBelow variants, so a platform with
		/// spikes below still reads as a platform.
		/// </summary>
		public static bool Tile_IsPlatform(Tile tile) {
			bool ret = false;
			switch(tile) {
			case Tile.Platform_Left:
			case Tile.Platform_Middle:
			case Tile.Platform_Right:
			case Tile.Platform_Point:
			case Tile.Platform_Left_SpikeBelow:
			case Tile.Platform_Middle_SpikeBelow:
			case Tile.Platform_Right_SpikeBelow:
			case Tile.Platform_Point_SpikeBelow:
				ret = true;
				break;
			default:
				break;
			}
			return ret;
		}

		/// <summary>
		/// The 26 Ground shapes; HiddenWall tiles of the same shape return false here.
		/// </summary>
		public static bool Tile_IsGround(Tile tile) {
			bool ret = false;
			switch(tile) {
			case Tile.Ground_Top:
			case Tile.Ground_TopLeft:
			case Tile.Ground_TopRight:
			case Tile.Ground_TopLeft_OverlapRight:
			case Tile.Ground_TopRight_OverlapLeft:
			case Tile.Ground_Center:
			case Tile.Ground_Right:
			case Tile.Ground_Left:
			case Tile.Ground_Bottom:
			case Tile.Ground_Top_OverlapLeft:
			case Tile.Ground_Top_OverlapRight:
			case Tile.Ground_TopCap:
			case Tile.Ground_Vertical:
			case Tile.Ground_Horizontal_OverlapLeft:
			case Tile.Ground_Horizontal_OverlapRight:
			case Tile.Ground_BottomCap:
			case Tile.Ground_Top_OverlapBoth:
			case Tile.Ground_LeftCap:
			case Tile.Ground_Horizontal:
			case Tile.Ground_RightCap:
			case Tile.Ground_Point:
			case Tile.Ground_BottomLeft:
			case Tile.Ground_BottomRight:
			case Tile.Ground_Horizontal_OverlapBoth:
			case Tile.Ground_RightCap_OverlapLeft:
			case Tile.Ground_LeftCap_OverlapRight:
				ret = true;
				break;
			default:
				break;
			}
			return ret;
		}

		/// <summary>
		/// Four ladder pieces: bottom, center, point and top.
		/// </summary>
		public static bool Tile_IsLadder(Tile tile) {
			if(tile == Tile.Ladder_Bottom ||
			   tile == Tile.Ladder_Center ||
			   tile == Tile.Ladder_Point ||
			   tile == Tile.Ladder_Top) {
				return true;
			} else return false;
		}

		/// <summary>
		/// Of the 26 shapes in Tile_IsGround, 18 match; Center, Left, Right, Bottom, Vertical,
		/// BottomCap, BottomLeft and BottomRight do not, so Ground_Center is false while Ground_Top
		/// is true. All eight platform tiles match, SpikeBelow ones included.
		/// </summary>
		public static bool Tile_IsGroundOrPlatformWithTop(Tile tile) {
			bool ret = false;
			switch(tile) {
			case Tile.Ground_Top:
			case Tile.Ground_TopLeft:
			case Tile.Ground_TopRight:
			case Tile.Ground_TopLeft_OverlapRight:
			case Tile.Ground_TopRight_OverlapLeft:
			case Tile.Ground_Top_OverlapLeft:
			case Tile.Ground_Top_OverlapRight:
			case Tile.Ground_TopCap:
			case Tile.Ground_Horizontal_OverlapLeft:
			case Tile.Ground_Horizontal_OverlapRight:
			case Tile.Ground_Top_OverlapBoth:
			case Tile.Ground_LeftCap:
			case Tile.Ground_Horizontal:
			case Tile.Ground_RightCap:
			case Tile.Ground_Point:
			case Tile.Platform_Left:
			case Tile.Platform_Middle:
			case Tile.Platform_Right:
			case Tile.Platform_Point:
			case Tile.Ground_Horizontal_OverlapBoth:
			case Tile.Ground_RightCap_OverlapLeft:
			case Tile.Ground_LeftCap_OverlapRight:
			case Tile.Platform_Left_SpikeBelow:
			case Tile.Platform_Middle_SpikeBelow:
			case Tile.Platform_Right_SpikeBelow:
			case Tile.Platform_Point_SpikeBelow:
				ret = true;
				break;
			default:
				break;
			}
			return ret;
		}

		/// <summary>
		/// The 20 Spike shapes, four Wall variants among them, plus the four Platform SpikeBelow
		/// tiles; plain platforms return false.
		/// </summary>
		public static bool Tile_IsSpike(Tile tile) {
			if(tile == Tile.Spike_WallBelow ||
			   tile == Tile.Spike_WallAbove ||
			   tile == Tile.Spike_WallRight ||
			   tile == Tile.Spike_WallLeft ||
			   tile == Tile.Spike_Point ||
			   tile == Tile.Spike_Top ||
			   tile == Tile.Spike_TopLeft ||
			   tile == Tile.Spike_TopRight ||
			   tile == Tile.Spike_Center ||
			   tile == Tile.Spike_Right ||
			   tile == Tile.Spike_Left ||
			   tile == Tile.Spike_Bottom ||
			   tile == Tile.Spike_TopCap ||
			   tile == Tile.Spike_Vertical ||
			   tile == Tile.Spike_BottomCap ||
			   tile == Tile.Spike_LeftCap ||
			   tile == Tile.Spike_Horizontal ||
			   tile == Tile.Spike_RightCap ||
			   tile == Tile.Spike_BottomLeft ||
			   tile == Tile.Spike_BottomRight ||

			   tile == Tile.Platform_Left_SpikeBelow ||
			   tile == Tile.Platform_Middle_SpikeBelow ||
			   tile == Tile.Platform_Point_SpikeBelow ||
			   tile == Tile.Platform_Right_SpikeBelow) {
				return true;
			} else return false;
		}

		/// <summary>
		/// The 24 tiles of Tile_IsSpike plus the four plain platforms, 28 in all, so it equals
		/// Tile_IsSpike(tile) || Tile_IsPlatform(tile).
		/// </summary>
		public static bool Tile_IsSpikeOrPlatform(Tile tile) {
			if(tile == Tile.Spike_WallBelow ||
			   tile == Tile.Spike_WallAbove ||
			   tile == Tile.Spike_WallRight ||
			   tile == Tile.Spike_WallLeft ||
			   tile == Tile.Spike_Point ||
			   tile == Tile.Spike_Top ||
			   tile == Tile.Spike_TopLeft ||
			   tile == Tile.Spike_TopRight ||
			   tile == Tile.Spike_Center ||
			   tile == Tile.Spike_Right ||
			   tile == Tile.Spike_Left ||
			   tile == Tile.Spike_Bottom ||
			   tile == Tile.Spike_TopCap ||
			   tile == Tile.Spike_Vertical ||
			   tile == Tile.Spike_BottomCap ||
			   tile == Tile.Spike_LeftCap ||
			   tile == Tile.Spike_Horizontal ||
			   tile == Tile.Spike_RightCap ||
			   tile == Tile.Spike_BottomLeft ||
			   tile == Tile.Spike_BottomRight ||
			   tile == Tile.Platform_Left ||
			   tile == Tile.Platform_Middle ||
			   tile == Tile.Platform_Point ||
			   tile == Tile.Platform_Right ||
			   tile == Tile.Platform_Left_SpikeBelow ||
			   tile == Tile.Platform_Middle_SpikeBelow ||
			   tile == Tile.Platform_Point_SpikeBelow ||
			   tile == Tile.Platform_Right_SpikeBelow) {
				return true;
			} else return false;
		}

		/// <summary>
		/// Sixteen Fire shapes; unlike the spike test, no platform tile counts here.
		/// </summary>
		public static bool Tile_IsFireHazard(Tile tile) {
			if(tile == Tile.Fire_Top ||
			   tile == Tile.Fire_TopLeft ||
			   tile == Tile.Fire_TopRight ||
			   tile == Tile.Fire_Center ||
			   tile == Tile.Fire_Right ||
			   tile == Tile.Fire_Left ||
			   tile == Tile.Fire_Bottom ||
			   tile == Tile.Fire_TopCap ||
			   tile == Tile.Fire_Vertical ||
			   tile == Tile.Fire_BottomCap ||
			   tile == Tile.Fire_LeftCap ||
			   tile == Tile.Fire_Horizontal ||
			   tile == Tile.Fire_RightCap ||
			   tile == Tile.Fire_BottomLeft ||
			   tile == Tile.Fire_BottomRight ||
			   tile == Tile.Fire_Point) {
				return true;
			} else return false;
		}

		/// <summary>
		/// Three pieces: left, center and right.
		/// </summary>
		public static bool Tile_IsMonkeyBar(Tile tile) {
			if(tile == Tile.MonkeyBar_Left ||
			   tile == Tile.MonkeyBar_Center ||
                   tile == Tile.MonkeyBar_Right) {
				return true;
			} else return false;
		}

		/// <summary>
		/// Returns a new random GUID in its default 36-character hyphenated text form.
		/// </summary>
		public static string CreateUUID() {
			return System.Guid.NewGuid().ToString();
		}

		
	}
	/// <summary>
	/// Names a portal by sheet and portal number; stream form is 8 bytes, sheetID then portalID,
	/// the order the reader constructor reads.
	/// </summary>
	public struct WorldPortalID
	{
		public int sheetID;
		public int portalID;

		public WorldPortalID(int aSheetID, int aPortalID) {
			sheetID = aSheetID;
			portalID = aPortalID;
		}

		public WorldPortalID(ref BinaryReader reader) {
			sheetID = reader.ReadInt32();
			portalID = reader.ReadInt32();
		}
		
		public override string ToString ()
		{
			return string.Format("WorldPortalID ("+sheetID+", "+portalID+")");
		}		
		/// <summary>
		/// Unboxes obj directly, so null or a non-WorldPortalID argument throws instead of
		/// returning false.
		/// </summary>
		public override bool Equals (object obj)
		{
			WorldPortalID other = (WorldPortalID)obj;
			return sheetID == other.sheetID && portalID == other.portalID;
		}

		/// <summary>
		/// Equal IDs give equal hashes, as Equals needs. Example: (3, 17) gives 30017; IDs stay
		/// distinct while portalID is in 0 to 9999, whereas (0, 10000) and (1, 0) both give 10000.
		/// </summary>
		public override int GetHashCode ()
		{
			return (sheetID * 10000) + portalID;
		}

		public int saveData(ref BinaryWriter writer) {
			int bytesWritten = 0;
			
			writer.Write(sheetID);
			bytesWritten += 4;
			
			writer.Write(portalID);
			bytesWritten += 4;
			
			return bytesWritten;
		}

		/// <summary>
		/// Compares the same two fields as Equals, so == and Equals agree.
		/// </summary>
		public static bool operator ==(WorldPortalID left, WorldPortalID right) {
			return left.sheetID == right.sheetID && left.portalID == right.portalID;
		}
		public static bool operator !=(WorldPortalID left, WorldPortalID right) {
			return left.sheetID != right.sheetID || left.portalID != right.portalID;
		}
	}
}
