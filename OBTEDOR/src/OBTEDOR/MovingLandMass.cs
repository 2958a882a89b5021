/*
 * Reads and writes a moving land mass as four integers (row, column, direction, distance) followed
 * by its nested land mass, in a fixed binary order that the constructor and saveData must keep
 * matching.
 */
using System.IO;

namespace OBTEDOR
{
    /// <summary>
    /// Represents a land mass which moves across the map.
    /// </summary>
    public struct MovingLandMass
    {
        public int row, column;
        public Direction movementDirection;
        public int movementDistance;
        public LandMass landMass;

        /// <summary>
        /// Fields are read in the same order saveData writes them, and version is used only by the
        /// nested land mass.
        /// </summary>
        public MovingLandMass (ref BinaryReader reader, int version)
        {
            row = reader.ReadInt32 ();
            column = reader.ReadInt32 ();
            movementDirection = (Direction)reader.ReadInt32 ();
            movementDistance = reader.ReadInt32 ();
            landMass = new LandMass (ref reader, version);
        }

        public void free ()
        {
            landMass.free ();
        }

        public int saveData (ref BinaryWriter writer)
        {
            int bytesWritten = 0, tmp;

            writer.Write (row);
            writer.Write (column);
            tmp = (int)movementDirection;
            writer.Write (tmp);
            writer.Write (movementDistance);
            // Four 32-bit integers of 4 bytes each make 16 bytes.
            bytesWritten += 16;

            bytesWritten += landMass.saveData (ref writer);

            return bytesWritten;
        }
    }
}
