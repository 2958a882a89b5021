/*
 * Holds a rectangular grid of int-encoded blocks in one row-major array, where the cell at
 * (column, row) is at index column + row * columns. Each value carries a glyph code in bits 4–11
 * and four edge flags in the low nibble. A grid is built blank, copied, sized, or read from a
 * BinaryReader: one byte of rows, one byte of columns, then one Int32 per block. saveData writes
 * the same layout back. Edits from drawBlock and the stamp-mode methods all funnel into
 * stampInsideBlockAt, addEdgeAt, removeEdgeAt and setBlockAt, and most of these also update the
 * matching flag on the neighbour across the edge, so a shared edge is recorded in both cells.
 */
namespace OBTEDOR {
    using System.IO;
    using System.Text;
    using UnityEngine;

    /*
    The blocks are represented by these int values. In addition to the glyph block, the outline is stored in the same value (thanks to edges being shared between glyphBlocks).
    0x00 = blank
    0000 xxxx = outline information
    xxxx xxxx 0000 = block values
    */
    public class GlyphGrid {

        /// <summary>
        /// Mask for the glyph code in bits 4–11. Code compares value &amp; BLOCK_INSIDE against
        /// codes such as 0xff0, 0xfc0 or 0x10, so edge flags never affect those matches.
        /// </summary>
        private const int BLOCK_INSIDE = 0xff0;
        /// <summary>
        /// Mask for the four edge flags in the low nibble.
        /// </summary>
        private const int BLOCK_OUTSIDE = 0x0f;
        /// <summary>
        /// Same value as BLOCK_OUTSIDE, so (value &amp; BLOCK_OUTSIDE) == BLOCK_OUTLINED asks
        /// whether all four edges are set. For example, 0x1f passes and 0x17 does not.
        /// </summary>
        private const int BLOCK_OUTLINED = 0x0f;

        /// <summary>
        /// Each edge flag is a single bit, so flags combine with | and are tested with &amp;.
        /// removeEdgeAt relies on BLOCK_LEFT being 1 when it clears that flag by decrementing.
        /// </summary>
        private const int BLOCK_LEFT = 0x01;
        private const int BLOCK_RIGHT = 0x02;
        private const int BLOCK_TOP = 0x04;
        private const int BLOCK_BOTTOM = 0x08;

        /// <summary>
        /// Set to -1 by the reader constructor when reading fails or the stored size is zero,
        /// which isInvalid reports.
        /// </summary>
        private int _rows;          // number of rows in the grid
        private int _columns;       // number of columns in the grid
        /// <summary>
        /// Length is always _columns * _rows for a usable grid. The reader constructor leaves it
        /// null when reading fails.
        /// </summary>
        private int[] _blocks;      // encoded information for each block in the grid

        /// <summary>
        /// Produces a 1x1 grid whose single cell is blank (0), so every method has at least one
        /// cell to index.
        /// </summary>
        public GlyphGrid () {
            _blocks = new int[1];
            if (_blocks != null) {
                _blocks[0] = 0;
                _columns = 1;
                _rows = 1;
            } else {
                _columns = 0;
                _rows = 0;
            }
        }

        /// <summary>
        /// Copies the cells one element at a time into a new array, so later edits on either grid
        /// do not affect the other. stampMode_drawBlockAt relies on this to try a full-block stamp
        /// without touching the live grid.
        /// </summary>
        public GlyphGrid (GlyphGrid from) {
            _blocks = new int[from._columns * from._rows];
            if (_blocks != null) {
                for (int i = 0; i < (from._columns * from._rows); i++) {
                    _blocks[i] = from._blocks[i];
                }
                _columns = from._columns;
                _rows = from._rows;
            } else {
                _columns = 0;
                _rows = 0;
            }
        }

        /// <summary>
        /// Creates a grid of the given size with every cell set to 0, meaning no glyph and no
        /// edges.
        /// </summary>
        public GlyphGrid (int columns, int rows) {
            _blocks = new int[columns * rows];
            if (_blocks != null) {
                for (int i = 0; i < (columns * rows); i++) {
                    _blocks[i] = 0;
                }
                _columns = columns;
                _rows = rows;
            } else {
                _columns = 0;
                _rows = 0;
            }
        }

        /// <summary>
        /// Reads one glyph from the reader's current position and leaves the reader just after it.
        /// Calling this repeatedly on the same reader therefore walks through consecutive glyphs.
        /// For example, the bytes 02 03 followed by six little-endian Int32 values give 2 rows by 3
        /// columns, which is 26 bytes, the same figure length() reports.
        /// </summary>
        public GlyphGrid (ref BinaryReader reader) {
            Debug.Log("GlyphGrid(reader): " + reader);

            try {
                int rows;
                try {
                    // Only this first read treats end of stream as the normal end of a sequence of
                    // glyphs. End of stream later on, in the middle of a glyph, is caught by the
                    // outer handler instead.
                    rows = reader.ReadByte();
                }
                catch (EndOfStreamException) {
                    Debug.Log("   Done with this file, no more glyphs to read");
                    _columns = -1;
                    _rows = -1;
                    _blocks = null;
                    return;
                }
                Debug.Log("   rows: " + rows);

                // Columns come after rows, in the same order saveData writes them. Each size is a
                // byte, so it lies between 0 and 255.
                int columns = reader.ReadByte();
                Debug.Log("   columns: " + columns);

                int arrayLength = columns * rows;
                // A zero in either size gives no array and -1 sizes, never a valid empty grid. For
                // example, 0 rows by 5 columns is rejected.
                if (arrayLength > 0) {
                    _blocks = new int[arrayLength];
                } else {
                    Debug.Log("   zero length given in the file");
                    _blocks = null;
                }
                Debug.Log("   _blocks: " + _blocks);

                if (_blocks != null) {
                    for (int i = 0; i < arrayLength; i++) {
                        // Blocks are read in row-major order, matching the index column + row *
                        // _columns used everywhere else.
                        _blocks[i] = reader.ReadInt32();
                    }
                    _columns = columns;
                    _rows = rows;
                } else {
                    _columns = -1;
                    _rows = -1;
                }
            }
            catch (System.Exception ex) {
                Debug.Log("   EXCEPTION: " + ex.ToString());
                _columns = -1;
                _rows = -1;
                _blocks = null;
            }
            Debug.Log("GlyphGrid created with " + _columns + " columns and " + _rows + " rows");
        }

        /// <summary>
        /// Returns true only when every stored value is 0. A cell holding only edge flags therefore
        /// makes the grid non-blank. For an invalid grid the loops never run, so the result is
        /// true.
        /// </summary>
        public bool isBlank() {
            for (int r = 0; r < _rows; r++) {
                for (int c = 0; c < _columns; c++) {
                    if (_blocks[c + r * _columns] != 0) {
                        return false;
                    }
                }
            }
            return true;
        }

        public static GlyphGrid gridFromString (string rawString) {
            // The bytes parsed are whatever Encoding.Default produces for the string, and that
            // encoding depends on the runtime. They are then read exactly as if they came from a
            // file.
            Stream stream = new MemoryStream(Encoding.Default.GetBytes(rawString));
            BinaryReader reader = new BinaryReader(stream);
            return new GlyphGrid(ref reader);
        }

        /// <summary>
        /// Wraps the byte array in a stream and parses one glyph from its start. Any bytes after
        /// that glyph are ignored.
        /// </summary>
        public static GlyphGrid gridFromBytes (byte[] rawBytes) {
            Stream stream = new MemoryStream(rawBytes);
            BinaryReader reader = new BinaryReader(stream);
            return new GlyphGrid(ref reader);
        }

        // useful for clean-up after loading a series of stamp sheets; a grid that could not be
        // read has -1 for its sizes
        public bool isInvalid () {
            // Also true for a grid made with zero columns or rows through the sized constructor,
            // not only for one that failed to load.
            return _columns <= 0 || _rows <= 0;
        }

        public int columns () {
            return _columns;
        }

        public int rows () {
            return _rows;
        }

        /// <summary>
        /// Gives the number of bytes saveData writes: 2 header bytes plus 4 per block. For example,
        /// a 3x2 grid gives 2 + 3 * 2 * 4 = 26.
        /// </summary>
        public ulong length () {
            return (uint) (2 + _columns * _rows * 4); // 4 bytes per _block
        }

        /// <summary>
        /// Writes rows, then columns, then each block as an Int32, so the output can be read back
        /// by the reader constructor. Sizes are cast to byte, so only 0–255 survive the round trip.
        /// Any exception gives false, and the bytes already written stay in the writer.
        /// </summary>
        public bool saveData(ref BinaryWriter writer) {
            bool success = true;
            try {
                writer.Write((byte) _rows);
                writer.Write((byte) _columns);
                for (int i = 0; i < _blocks.Length; i++) {
                    writer.Write(_blocks[i]);
                }
            }
            catch {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Out-of-range coordinates return 0, so the neighbour tests elsewhere can read past the
        /// grid border without their own bounds checks. With adjustEdges, border flags are ORed
        /// into the returned copy only and the stored value is unchanged. For example, in a 3x2
        /// grid, cell (2,0) gains RIGHT | TOP, which is 0x06.
        /// </summary>
        public int blockAt (int column, int row, bool adjustEdges=false) {
            int mark = 0;
            if (column >= 0 && column < _columns &&
                row >= 0 && row < _rows) {
                mark = _blocks[column + row * _columns];
                // this is less relevant for drawing the full glyph now that edges are shared between blocks...
                if (adjustEdges) {
                    if (column == 0) {      // left-most column?
                        mark |= BLOCK_LEFT;
                    }
                    if (column == _columns - 1) { // right-most column?
                        mark |= BLOCK_RIGHT;
                    }
                    if (row == 0) {         // top row?
                        mark |= BLOCK_TOP;
                    }
                    if (row == _rows - 1) { // bottom row?
                        mark |= BLOCK_BOTTOM;
                    }
                }
            }
            return mark;
        }

        /// <summary>
        /// Overwrites the whole value and returns true only when the cell is in range and the value
        /// actually differs. It does not mirror edge flags onto neighbours; callers that need that
        /// do it themselves.
        /// </summary>
        public bool setBlockAt (int column, int row, int value) {
            if (column >= 0 && column < _columns &&
                row >= 0 && row < _rows &&
                _blocks[column + row * _columns] != value) {
                _blocks[column + row * _columns] = value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts, from 0 to 4, how many of the four sides of a cell are closed off. A side counts
        /// when it is the grid border or when the neighbour there holds a full (0xff0) or ground
        /// (0xfc0) glyph. A total of 4 means the cell is enclosed on every side. Edge flags on
        /// neighbours are not considered here.
        /// </summary>
        private int CountNumberOfNeighborsToWorryAbout (int column, int row) {
            int numberOfNeighborsToWorryAbout = 0;
            if (column > 0) {       // unoccluded left?
                int neighborBlock = blockAt(column - 1, row);
                // The mask drops edge bits, so an outlined full or ground neighbour still matches
                // its case.
                switch (neighborBlock & (BLOCK_INSIDE)) {
                    case 0xff0:         // limited and full
                        numberOfNeighborsToWorryAbout++;
                        break;
                    case 0xfc0:     // stressed
                        numberOfNeighborsToWorryAbout++;
                        break;
                    default:
                        // own but open
                        break;
                }
            } else {
                // A missing neighbour at the grid border counts the same as a blocking one.
                numberOfNeighborsToWorryAbout++;
            }

            if (column < columns() - 1) {     // unoccluded right?
                int neighborBlock = blockAt(column + 1, row);
                switch (neighborBlock & (BLOCK_INSIDE)) {
                    case 0xff0:         // limited and full
                        numberOfNeighborsToWorryAbout++;
                        break;
                    case 0xfc0:     // stressed
                        numberOfNeighborsToWorryAbout++;
                        break;
                    default:
                        // own but open
                        break;
                }
            } else {
                numberOfNeighborsToWorryAbout++;
            }

            if (row > 0) {         // unoccluded top
                int neighborBlock = blockAt(column, row - 1);
                switch (neighborBlock & (BLOCK_INSIDE)) {
                    case 0xff0:         // limited and full
                        numberOfNeighborsToWorryAbout++;
                        break;
                    case 0xfc0:     // stressed
                        numberOfNeighborsToWorryAbout++;
                        break;
                    default:
                        // own but open
                        break;
                }
            } else {
                numberOfNeighborsToWorryAbout++;
            }

            if (row < rows() - 1) {         // unoccluded bottom
                int neighborBlock = blockAt(column, row + 1);
                switch (neighborBlock & (BLOCK_INSIDE)) {
                    case 0xff0:         // limited and full
                        numberOfNeighborsToWorryAbout++;
                        break;
                    case 0xfc0:     // stressed
                        numberOfNeighborsToWorryAbout++;
                        break;
                    default:
                        // own but open
                        break;
                }
            } else {
                numberOfNeighborsToWorryAbout++;
            }

            return numberOfNeighborsToWorryAbout;
        }

        // assumes we want to merge unambiguous blocks (ends/bars, isolateds) and shapes with holes
        public bool CheckNeighborsForAmbiguousOutlinedGlyphs (int column, int row) {
            bool needToReDraw = false;
            int mark;

            // For the upper-left neighbour, the cell cleared is the one to its right, (column,
            // row-1).
            mark = blockAt(column - 1, row - 1);
            if ((mark & BLOCK_INSIDE) == 0x90 ||
                (mark & BLOCK_INSIDE) == 0xe0) {
                int numberOfNeighborsToWorryAbout = CountNumberOfNeighborsToWorryAbout(column - 1, row - 1);

                if (numberOfNeighborsToWorryAbout == 4) {
                    needToReDraw |= stampInsideBlockAt(column,
                                                       row - 1,
                                                       0);
                }
            }
            // For the neighbour above, the cell above it is cleared when row-1 > 0 guarantees that
            // cell exists. Otherwise the cell to its left is cleared, or the one to its right at
            // column 0.
            mark = blockAt(column, row - 1);
            if ((mark & BLOCK_INSIDE) == 0x90 ||
                (mark & BLOCK_INSIDE) == 0xe0) {
                int numberOfNeighborsToWorryAbout = CountNumberOfNeighborsToWorryAbout(column, row - 1);

                if (numberOfNeighborsToWorryAbout == 4) {
                    if (row - 1 > 0) {
                        needToReDraw |= stampInsideBlockAt(column,
                                                           row - 2,
                                                           0);
                    } else if (column > 0) {
                        needToReDraw |= stampInsideBlockAt(column - 1,
                                                           row - 1,
                                                           0);
                    } else {
                        needToReDraw |= stampInsideBlockAt(column + 1,
                                                           row - 1,
                                                           0);
                    }
                }
            }
            // For the upper-right neighbour, the cell cleared is the one to its left, (column,
            // row-1).
            mark = blockAt(column + 1, row - 1);
            if ((mark & BLOCK_INSIDE) == 0x90 ||
                (mark & BLOCK_INSIDE) == 0xe0) {
                int numberOfNeighborsToWorryAbout = CountNumberOfNeighborsToWorryAbout(column + 1, row - 1);

                if (numberOfNeighborsToWorryAbout == 4) {
                    needToReDraw |= stampInsideBlockAt(column,
                                                       row - 1,
                                                       0);
                }
            }
            // For the left neighbour, the cell above it is cleared when there is a row above.
            // Otherwise the cell further left is cleared, or the one below it when column-1 is 0.
            mark = blockAt(column - 1, row);
            if ((mark & BLOCK_INSIDE) == 0x90 ||
                (mark & BLOCK_INSIDE) == 0xe0) {
                int numberOfNeighborsToWorryAbout = CountNumberOfNeighborsToWorryAbout(column - 1, row);

                if (numberOfNeighborsToWorryAbout == 4) {
                    if (row > 0) {
                        needToReDraw |= stampInsideBlockAt(column - 1,
                                                           row - 1,
                                                           0);
                    } else if (column - 1 > 0) {
                        needToReDraw |= stampInsideBlockAt(column - 2,
                                                           row,
                                                           0);
                    } else {
                        needToReDraw |= stampInsideBlockAt(column - 1,
                                                           row + 1,
                                                           0);
                    }
                }
            }
            // For the right neighbour, the cell above it is cleared when there is a row above.
            // Otherwise the cell further right is cleared while it stays inside the grid, or the
            // one below it.
            mark = blockAt(column + 1, row);
            if ((mark & BLOCK_INSIDE) == 0x90 ||
                (mark & BLOCK_INSIDE) == 0xe0) {
                int numberOfNeighborsToWorryAbout = CountNumberOfNeighborsToWorryAbout(column + 1, row);

                if (numberOfNeighborsToWorryAbout == 4) {
                    if (row > 0) {
                        needToReDraw |= stampInsideBlockAt(column + 1,
                                                           row - 1,
                                                           0);
                    } else if (column + 1 < _columns - 1) {
                        needToReDraw |= stampInsideBlockAt(column + 2,
                                                           row,
                                                           0);
                    } else {
                        needToReDraw |= stampInsideBlockAt(column + 1,
                                                           row + 1,
                                                           0);
                    }
                }
            }
            // For the lower-left neighbour, the cell cleared is the one above it, (column-1, row).
            mark = blockAt(column - 1, row + 1);
            if ((mark & BLOCK_INSIDE) == 0x90 ||
                (mark & BLOCK_INSIDE) == 0xe0) {
                int numberOfNeighborsToWorryAbout = CountNumberOfNeighborsToWorryAbout(column - 1, row + 1);

                if (numberOfNeighborsToWorryAbout == 4) {
                    needToReDraw |= stampInsideBlockAt(column - 1,
                                                       row,
                                                       0);
                }
            }
            // For the neighbour below, the cell above it is (column, row) itself, so only its left
            // or right side is chosen. Left is used unless the neighbour is in column 0.
            mark = blockAt(column, row + 1);
            if ((mark & BLOCK_INSIDE) == 0x90 ||
                (mark & BLOCK_INSIDE) == 0xe0) {
                int numberOfNeighborsToWorryAbout = CountNumberOfNeighborsToWorryAbout(column, row + 1);

                if (numberOfNeighborsToWorryAbout == 4) {
                    if (column > 0) {
                        needToReDraw |= stampInsideBlockAt(column - 1,
                                                           row + 1,
                                                           0);
                    } else {
                        needToReDraw |= stampInsideBlockAt(column + 1,
                                                           row + 1,
                                                           0);
                    }
                }
            }
            // For the lower-right neighbour, the cell cleared is the one above it, (column+1,
            // row).
            mark = blockAt(column + 1, row + 1);
            if ((mark & BLOCK_INSIDE) == 0x90 ||
                (mark & BLOCK_INSIDE) == 0xe0) {
                int numberOfNeighborsToWorryAbout = CountNumberOfNeighborsToWorryAbout(column + 1, row + 1);

                if (numberOfNeighborsToWorryAbout == 4) {
                    needToReDraw |= stampInsideBlockAt(column + 1,
                                                       row,
                                                       0);
                }
            }

            return needToReDraw;
        }

        /// <summary>
        /// Applies one stamp-mode mark at (column, row). It dispatches on the exact mark value:
        /// 0xfb0 bar, 0xfa0 box, 0xfc0 ground, 0xff0 full block, 0x10 dot, or any other glyph with
        /// or without a full outline. Each branch also fixes up nearby cells. Returns whether the
        /// grid changed, except that a refused full block at the top-left corner returns false.
        /// </summary>
        public bool stampMode_drawBlockAt (int column, int row, int mark) {
            bool visibleChange = false;
            // Zero and negative marks do nothing here; stamp-mode erasing goes through
            // stampMode_EraseBlockAt.
            if (mark <= 0) {
                return visibleChange;
            }

            if (column >= 0 && column < _columns &&
                row >= 0 && row < _rows) {
                // first, is it a bar of outlined blocks?
                if (mark == 0xfb0) {
                    // if somewhere in the middle, draw bar at edge, but only in the first block
                    if (row > 0) {
                        // Stamps two outlined dots in the same column, using this cell and the one
                        // above, or this cell and the one below when on the top row. For a grid
                        // with a single row, the row+1 stamp falls outside the grid and is
                        // ignored, leaving one dot.
                        visibleChange |= stampInsideBlockAt(column, row - 1, 0x10);
                        visibleChange |= addEdgeAt(column, row - 1, BLOCK_OUTLINED);
                        visibleChange |= stampInsideBlockAt(column, row, 0x10);
                        visibleChange |= addEdgeAt(column, row, BLOCK_OUTLINED);
                    } else {
                        visibleChange |= stampInsideBlockAt(column, row, 0x10);
                        visibleChange |= addEdgeAt(column, row, BLOCK_OUTLINED);
                        visibleChange |= stampInsideBlockAt(column, row + 1, 0x10);
                        visibleChange |= addEdgeAt(column, row + 1, BLOCK_OUTLINED);
                    }
                } else if (mark == 0xfa0) {
                    // if somewhere in the middle, draw box at edge, but only in the first block
                    if (column < _columns - 2) {
                        if (row > 0) {
                            visibleChange |= stampInsideBlockAt(column, row, 0x10);
                            visibleChange |= addEdgeAt(column, row, BLOCK_OUTLINED);
                            visibleChange |= stampInsideBlockAt(column, row - 1, 0x10);
                            visibleChange |= addEdgeAt(column, row - 1, BLOCK_OUTLINED);
                            visibleChange |= stampInsideBlockAt(column + 1, row, 0x10);
                            visibleChange |= addEdgeAt(column + 1, row, BLOCK_OUTLINED);
                            visibleChange |= stampInsideBlockAt(column + 1, row - 1, 0x10);
                            visibleChange |= addEdgeAt(column + 1, row - 1, BLOCK_OUTLINED);
                        } else {
                            visibleChange |= stampInsideBlockAt(column, row, 0x10);
                            visibleChange |= addEdgeAt(column, row, BLOCK_OUTLINED);
                            visibleChange |= stampInsideBlockAt(column, row + 1, 0x10);
                            visibleChange |= addEdgeAt(column, row + 1, BLOCK_OUTLINED);
                            visibleChange |= stampInsideBlockAt(column + 1, row, 0x10);
                            visibleChange |= addEdgeAt(column + 1, row, BLOCK_OUTLINED);
                            visibleChange |= stampInsideBlockAt(column + 1, row + 1, 0x10);
                            visibleChange |= addEdgeAt(column + 1, row + 1, BLOCK_OUTLINED);
                        }
                    } else {
                        if (row > 0) {
                            visibleChange |= stampInsideBlockAt(column, row, 0x10);
                            visibleChange |= addEdgeAt(column, row, BLOCK_OUTLINED);
                            visibleChange |= stampInsideBlockAt(column, row - 1, 0x10);
                            visibleChange |= addEdgeAt(column, row - 1, BLOCK_OUTLINED);
                            visibleChange |= stampInsideBlockAt(column - 1, row, 0x10);
                            visibleChange |= addEdgeAt(column - 1, row, BLOCK_OUTLINED);
                            visibleChange |= stampInsideBlockAt(column - 1, row - 1, 0x10);
                            visibleChange |= addEdgeAt(column - 1, row - 1, BLOCK_OUTLINED);
                        } else {
                            visibleChange |= stampInsideBlockAt(column, row, 0x10);
                            visibleChange |= addEdgeAt(column, row, BLOCK_OUTLINED);
                            visibleChange |= stampInsideBlockAt(column, row + 1, 0x10);
                            visibleChange |= addEdgeAt(column, row + 1, BLOCK_OUTLINED);
                            visibleChange |= stampInsideBlockAt(column - 1, row, 0x10);
                            visibleChange |= addEdgeAt(column - 1, row, BLOCK_OUTLINED);
                            visibleChange |= stampInsideBlockAt(column - 1, row + 1, 0x10);
                            visibleChange |= addEdgeAt(column - 1, row + 1, BLOCK_OUTLINED);
                        }
                    }
                } else if (mark == 0xfc0) {      // ground block
                                                 // do the block
                    visibleChange |= stampInsideBlockAt(column, row, 0xfc0);

                    // fix up the neighbors
                    if (visibleChange) {
                        // The result of this call is not added to visibleChange.
                        CheckNeighborsForAmbiguousOutlinedGlyphs(column, row);

                        // check for a neighboring ground block
                        bool isGndPlane = false;
                        // Checks the four direct neighbours for ground first. Reads outside the
                        // grid return 0 and never match.
                        int mode = blockAt(column - 1, row);
                        if ((mode & BLOCK_INSIDE) == 0xfc0) {
                            isGndPlane = true;
                        } else {
                            mode = blockAt(column + 1, row);
                            if ((mode & BLOCK_INSIDE) == 0xfc0) {
                                isGndPlane = true;
                            } else {
                                mode = blockAt(column, row - 1);
                                if ((mode & BLOCK_INSIDE) == 0xfc0) {
                                    isGndPlane = true;
                                } else {
                                    mode = blockAt(column, row + 1);
                                    if ((mode & BLOCK_INSIDE) == 0xfc0) {
                                        isGndPlane = true;
                                    }
                                }
                            }
                        }
                        if (!isGndPlane) {
                            bool isGndColumn = false;
                            if (!isGndColumn) {
                                // Scans left along the row for a ground block, passing over blanks
                                // and other glyphs. It stops at the first full block, so ground
                                // beyond a full block does not count. For example, scanning left
                                // from the new cell across [§][ ][G] meets G before §, and the
                                // scan finds nothing.
                                for (int c = column - 1; c >= 0; c--) {
                                    int modeValue = blockAt(c, row) & BLOCK_INSIDE;

                                    if (modeValue == 0xfc0) {      // ground block
                                        isGndColumn = true;
                                        break;
                                    } else if (modeValue == 0x0ff0) { // full block, so stop
                                        break;
                                    }
                                }
                            }
                            if (!isGndColumn) {
                                // Scans right along the same row, with the same stop-at-full-block
                                // rule.
                                for (int c = column + 1; c < _columns; c++) {
                                    int modeValue = blockAt(c, row) & BLOCK_INSIDE;

                                    if (modeValue == 0xfc0) {      // ground block
                                        isGndColumn = true;
                                        break;
                                    } else if (modeValue == 0x0ff0) { // full block, so stop
                                        break;
                                    }
                                }
                            }
                            if (!isGndColumn) {
                                // Scans up the column.
                                for (int r = row - 1; r >= 0; r--) {
                                    int modeValue = blockAt(column, r) & BLOCK_INSIDE;

                                    if (modeValue == 0xfc0) {      // ground block
                                        isGndColumn = true;
                                        break;
                                    } else if (modeValue == 0x0ff0) { // full block, so stop
                                        break;
                                    }
                                }
                            }
                            if (!isGndColumn) {
                                // Scans down the column.
                                for (int r = row + 1; r < _rows; r++) {
                                    int modeValue = blockAt(column, r) & BLOCK_INSIDE;

                                    if (modeValue == 0xfc0) {      // ground block
                                        isGndColumn = true;
                                        break;
                                    } else if (modeValue == 0x0ff0) { // full block, so stop
                                        break;
                                    }
                                }
                            }
                            if (!isGndColumn) {
                                // No reachable ground was found, so a second ground block is
                                // stamped next to this one. It goes below unless on the bottom
                                // row, then to the right when in column 0, otherwise above. Each
                                // added block gets its own neighbour fix-up.
                                if (row < _rows - 1) {
                                    visibleChange |= stampInsideBlockAt(column, row + 1, 0xfc0);
                                    CheckNeighborsForAmbiguousOutlinedGlyphs(column, row + 1);
                                } else if (column == 0) {
                                    visibleChange |= stampInsideBlockAt(column + 1, row, 0xfc0);
                                    CheckNeighborsForAmbiguousOutlinedGlyphs(column + 1, row);
                                } else {
                                    visibleChange |= stampInsideBlockAt(column, row - 1, 0xfc0);
                                    CheckNeighborsForAmbiguousOutlinedGlyphs(column, row - 1);
                                }
                            }
                        }
                    }
                } else if (mark == 0xff0) {     // full block
                                                // if leftmost and topmost, stop and check what's there before continuing
                    if (column == 0 && row == 0) {
                        // create a fresh canvas with one block
                        GlyphGrid newGrid = new GlyphGrid(this);
                        newGrid.stampInsideBlockAt(column, row, 0xff0);
                        newGrid.CheckNeighborsForAmbiguousOutlinedGlyphs(column, row);
                        bool wouldBeGround = OBTEDORProcessing.topLeftCornerOfStampModeSheetWouldBeGround(newGrid);

                        if (!wouldBeGround) {
                            return false;
                        }
                    }

                    // Stamps the full block and then clears enclosed 0x90/0xe0 glyphs around it,
                    // since a new full block can close the last open side of a neighbour.
                    visibleChange |= stampInsideBlockAt(column, row, 0xff0);
                    CheckNeighborsForAmbiguousOutlinedGlyphs(column, row);
                } else if (mark == 0x10) {      // dot
                                                // set dot
                    visibleChange |= stampInsideBlockAt(column, row, 0x10);
                    visibleChange |= addEdgeAt(column, row, BLOCK_OUTLINED);

                    // fix shared edges
                    // clear above
                    if ((blockAt(column, row - 1) & BLOCK_INSIDE) == 0x10) {
                        visibleChange |= stampInsideBlockAt(column, row - 1, 0);
                        visibleChange |= removeEdgeAt(column, row - 1, BLOCK_BOTTOM);

                        int neighborMode = blockAt(column - 1, row - 1);
                        // The old dot's other edges are removed, each together with the
                        // neighbour's mirrored flag. An edge is kept when the cell across it is
                        // fully outlined, because that edge is also that cell's border.
                        if ((neighborMode & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                            visibleChange |= removeEdgeAt(column, row - 1, BLOCK_LEFT);
                        }
                        neighborMode = blockAt(column + 1, row - 1);
                        if ((neighborMode & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                            visibleChange |= removeEdgeAt(column, row - 1, BLOCK_RIGHT);
                        }
                        neighborMode = blockAt(column, row - 2);
                        if ((neighborMode & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                            visibleChange |= removeEdgeAt(column, row - 1, BLOCK_TOP);
                        }
                    }

                    // clear below
                    if ((blockAt(column, row + 1) & BLOCK_INSIDE) == 0x10) {
                        visibleChange |= stampInsideBlockAt(column, row + 1, 0);
                        visibleChange |= removeEdgeAt(column, row + 1, BLOCK_TOP);

                        int neighborMode = blockAt(column - 1, row + 1);
                        if ((neighborMode & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                            visibleChange |= removeEdgeAt(column, row + 1, BLOCK_LEFT);
                        }
                        neighborMode = blockAt(column + 1, row + 1);
                        if ((neighborMode & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                            visibleChange |= removeEdgeAt(column, row + 1, BLOCK_RIGHT);
                        }
                        neighborMode = blockAt(column, row + 2);
                        if ((neighborMode & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                            visibleChange |= removeEdgeAt(column, row + 1, BLOCK_BOTTOM);
                        }
                    }
                } else {        // any other mode
                                // check for a frame draw

                    int px = mark & BLOCK_OUTSIDE;
                    if (px == BLOCK_OUTLINED) {               // frame draw
                        // The mark is masked to its glyph bits because stampInsideBlockAt leaves a
                        // cell unchanged when given edge bits alongside a glyph other than 0x10.
                        visibleChange |= stampInsideBlockAt(column, row, mark & BLOCK_INSIDE);
                        visibleChange |= addEdgeAt(column, row, BLOCK_OUTLINED);

                        // clear glyph block if it's hanging out all alone
                        int glyphBlock = mark & BLOCK_INSIDE;
                        // A 0x90 or 0xe0 glyph stamped with an outline is tested for enclosure
                        // using the same rule as CountNumberOfNeighborsToWorryAbout, written out
                        // inline.
                        if (glyphBlock == 0x90 || glyphBlock == 0xe0) {
                            int numberOfNeighborsToWorryAbout = 0;
                            if (column > 0) {       // unoccluded left?
                                int neighborBlock = blockAt(column - 1, row);
                                switch (neighborBlock & (BLOCK_INSIDE)) {
                                    case 0xff0:         // limited and full
                                        numberOfNeighborsToWorryAbout++;
                                        break;
                                    case 0xfc0:     // stressed
                                        numberOfNeighborsToWorryAbout++;
                                        break;
                                    default:
                                        // own but open
                                        break;
                                }
                            } else {
                                numberOfNeighborsToWorryAbout++;
                            }

                            if (column < columns() - 1) {     // unoccluded right?
                                int neighborBlock = blockAt(column + 1, row);
                                switch (neighborBlock & (BLOCK_INSIDE)) {
                                    case 0xff0:         // limited and full
                                        numberOfNeighborsToWorryAbout++;
                                        break;
                                    case 0xfc0:     // stressed
                                        numberOfNeighborsToWorryAbout++;
                                        break;
                                    default:
                                        // own but open
                                        break;
                                }
                            } else {
                                numberOfNeighborsToWorryAbout++;
                            }

                            if (row > 0) {         // unoccluded top
                                int neighborBlock = blockAt(column, row - 1);
                                switch (neighborBlock & (BLOCK_INSIDE)) {
                                    case 0xff0:         // limited and full
                                        numberOfNeighborsToWorryAbout++;
                                        break;
                                    case 0xfc0:     // stressed
                                        numberOfNeighborsToWorryAbout++;
                                        break;
                                    default:
                                        // own but open
                                        break;
                                }
                            } else {
                                numberOfNeighborsToWorryAbout++;
                            }

                            if (row < rows() - 1) {         // unoccluded bottom
                                int neighborBlock = blockAt(column, row + 1);
                                switch (neighborBlock & (BLOCK_INSIDE)) {
                                    case 0xff0:         // limited and full
                                        numberOfNeighborsToWorryAbout++;
                                        break;
                                    case 0xfc0:     // stressed
                                        numberOfNeighborsToWorryAbout++;
                                        break;
                                    default:
                                        // own but open
                                        break;
                                }
                            } else {
                                numberOfNeighborsToWorryAbout++;
                            }

                            // When all four sides are closed, one neighbour's glyph is cleared
                            // while its edge flags are kept. The choice is the cell above, else
                            // the cell to the left, else the cell to the right.
                            if (numberOfNeighborsToWorryAbout == 4) {
                                // first try above, then left, then right
                                if (row > 0) {
                                    visibleChange |= stampInsideBlockAt(column, row - 1, 0);
                                } else if (column > 0) {
                                    visibleChange |= stampInsideBlockAt(column - 1, row, 0);
                                } else {
                                    visibleChange |= stampInsideBlockAt(column + 1, row, 0);
                                }
                            } // if no neighbors to worry about
                        }
                    } else {        // plain glyph block
                        // A mark with some but not all edge bits leaves the cell unchanged here,
                        // unless its glyph bits are 0x10. In that case it becomes a full dot.
                        visibleChange |= stampInsideBlockAt(column, row, mark);

                        // Unlike CountNumberOfNeighborsToWorryAbout, this count also treats an
                        // open neighbour as closed when that neighbour carries the edge flag
                        // facing this cell. The test applies to every glyph, not only 0x90 and
                        // 0xe0.
                        int numberOfNeighborsToWorryAbout = 0;
                        if (column > 0) {       // unoccluded left?
                            int neighborBlock = blockAt(column - 1, row);
                            switch (neighborBlock & (BLOCK_INSIDE)) {
                                case 0xff0:         // limited and full
                                    numberOfNeighborsToWorryAbout++;
                                    break;
                                case 0xfc0:     // stressed
                                    numberOfNeighborsToWorryAbout++;
                                    break;
                                default:
                                    // open, unless walled off
                                    if ((neighborBlock & BLOCK_RIGHT) == BLOCK_RIGHT) {
                                        numberOfNeighborsToWorryAbout++;
                                    }
                                    break;
                            }
                        } else {
                            numberOfNeighborsToWorryAbout++;
                        }

                        if (column < columns() - 1) {     // unoccluded right?
                            int neighborBlock = blockAt(column + 1, row);
                            switch (neighborBlock & (BLOCK_INSIDE)) {
                                case 0xff0:         // limited and full
                                    numberOfNeighborsToWorryAbout++;
                                    break;
                                case 0xfc0:     // stressed
                                    numberOfNeighborsToWorryAbout++;
                                    break;
                                default:
                                    // open, unless walled off
                                    if ((neighborBlock & BLOCK_LEFT) == BLOCK_LEFT) {
                                        numberOfNeighborsToWorryAbout++;
                                    }
                                    break;
                            }
                        } else {
                            numberOfNeighborsToWorryAbout++;
                        }

                        if (row > 0) {         // unoccluded top
                            int neighborBlock = blockAt(column, row - 1);
                            switch (neighborBlock & (BLOCK_INSIDE)) {
                                case 0xff0:         // limited and full
                                    numberOfNeighborsToWorryAbout++;
                                    break;
                                case 0xfc0:     // stressed
                                    numberOfNeighborsToWorryAbout++;
                                    break;
                                default:
                                    // open, unless walled off
                                    if ((neighborBlock & BLOCK_BOTTOM) == BLOCK_BOTTOM) {
                                        numberOfNeighborsToWorryAbout++;
                                    }
                                    break;
                            }
                        } else {
                            numberOfNeighborsToWorryAbout++;
                        }

                        if (row < rows() - 1) {         // unoccluded bottom
                            int neighborBlock = blockAt(column, row + 1);
                            switch (neighborBlock & (BLOCK_INSIDE)) {
                                case 0xff0:         // limited and full
                                    numberOfNeighborsToWorryAbout++;
                                    break;
                                case 0xfc0:     // stressed
                                    numberOfNeighborsToWorryAbout++;
                                    break;
                                default:
                                    // open, unless walled off
                                    if ((neighborBlock & BLOCK_TOP) == BLOCK_TOP) {
                                        numberOfNeighborsToWorryAbout++;
                                    }
                                    break;
                            }
                        } else {
                            numberOfNeighborsToWorryAbout++;
                        }

                        // The enclosure test runs even when the stamp changed nothing. For
                        // example, a glyph at (0,0) with a full block to its right and a
                        // TOP-flagged cell below counts 4, so (1,0) is cleared by the branch that
                        // handles the right side.
                        if (numberOfNeighborsToWorryAbout == 4) {
                            // first try above, then left, then right
                            if (row > 0) {      // clear top
                                // The neighbour above loses its glyph and its BOTTOM edge, and the
                                // recursive removal also drops this cell's TOP flag. Its other
                                // edges are removed unless the cell across each one is fully
                                // outlined.
                                visibleChange |= stampInsideBlockAt(column, row - 1, 0);
                                visibleChange |= removeEdgeAt(column, row - 1, BLOCK_BOTTOM);

                                int neighborMode = blockAt(column - 1, row - 1);

                                if ((neighborMode & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                                    visibleChange |= removeEdgeAt(column, row - 1, BLOCK_LEFT);
                                }

                                neighborMode = blockAt(column + 1, row - 1);
                                if ((neighborMode & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                                    visibleChange |= removeEdgeAt(column, row - 1, BLOCK_RIGHT);
                                }

                                neighborMode = blockAt(column, row - 2);
                                if ((neighborMode & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                                    visibleChange |= removeEdgeAt(column, row - 1, BLOCK_TOP);
                                }
                            } else if (column > 0) {         // clear left
                                // Same clean-up for the left neighbour, starting from the edge it
                                // shares with this cell.
                                visibleChange |= stampInsideBlockAt(column - 1, row, 0);
                                visibleChange |= removeEdgeAt(column - 1, row, BLOCK_RIGHT);

                                int neighborMode = blockAt(column - 2, row);
                                if ((neighborMode & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                                    visibleChange |= removeEdgeAt(column - 1, row, BLOCK_LEFT);
                                }

                                neighborMode = blockAt(column - 1, row + 1);
                                if ((neighborMode & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                                    visibleChange |= removeEdgeAt(column - 1, row, BLOCK_BOTTOM);
                                }

                                neighborMode = blockAt(column - 1, row - 1);
                                if ((neighborMode & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                                    visibleChange |= removeEdgeAt(column - 1, row, BLOCK_TOP);
                                }
                            } else {        // just clear column to the right
                                // Same clean-up for the right neighbour; this branch is reached
                                // only in row 0, column 0.
                                visibleChange |= stampInsideBlockAt(column + 1, row, 0);
                                visibleChange |= removeEdgeAt(column + 1, row, BLOCK_LEFT);

                                int neighborMode = blockAt(column + 2, row);
                                if ((neighborMode & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                                    visibleChange |= removeEdgeAt(column + 1, row, BLOCK_RIGHT);
                                }

                                neighborMode = blockAt(column + 1, row + 1);
                                if ((neighborMode & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                                    visibleChange |= removeEdgeAt(column + 1, row, BLOCK_BOTTOM);
                                }

                                neighborMode = blockAt(column + 1, row - 1);
                                if ((neighborMode & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                                    visibleChange |= removeEdgeAt(column + 1, row, BLOCK_TOP);
                                }
                            }
                        } // if no neighbors to worry about
                    } // if a frame block
                }
            }
            return visibleChange;
        }

        // splice in the sourceBlock into the targetBlock substituting when (mode > 0) to add an inside gylph, (mode == 0) to remove a glyph, and (mode < 0) to remove a particlar glyphblock from the target block if found. Otherwise it's a no-op.
        public bool drawBlock (int column, int row, int mark) {
            // Returns false, changing nothing, for out-of-range cells and for positive marks that
            // mix edge bits with a glyph other than 0x10.
            bool visibleChange = false;
            if (column >= 0 && column < _columns &&
                row >= 0 && row < _rows) {
                if (mark > 0) {
                    // A mark made only of glyph bits replaces the glyph and keeps the cell's
                    // edges. For example, 0xff0 on a cell holding 0x95 gives 0xff5.
                    if ((mark & BLOCK_INSIDE) == mark) {       // draw a glyph block (replace the bits)
                        visibleChange |= stampInsideBlockAt(column, row, mark);
                    } else if ((mark & BLOCK_OUTSIDE) == mark) { // draw frame bits (leave old glyph)
                        visibleChange |= addEdgeAt(column, row, mark);
                    } else if ((mark & BLOCK_INSIDE) == 0x10) {        // draw full outline block
                        visibleChange |= stampInsideBlockAt(column, row, 0x10);
                        visibleChange |= addEdgeAt(column, row, BLOCK_OUTLINED);
                    }
                } else if (mark < 0) {      // draw empty block or border
                    // Negative marks name what to remove. For example, -0x05 removes the LEFT and
                    // TOP edges together with their mirrored neighbour flags.
                    int removeMark = -mark;

                    // first: can I remove an edge?
                    if ((removeMark & BLOCK_INSIDE) == removeMark) {       // remove an inside glyph block?
                        // A glyph is erased only when the cell's current glyph is exactly the one
                        // named. Any other glyph is left in place.
                        if ((_blocks[column + row * _columns] & BLOCK_INSIDE) == removeMark) { // okay, erase the glyph block
                            visibleChange |= stampInsideBlockAt(column, row, 0);
                        }
                    } else if ((removeMark & BLOCK_OUTSIDE) == removeMark) { // erase frame bits (leave old glyph)
                        visibleChange |= removeEdgeAt(column, row, removeMark);

                    } else if ((removeMark & BLOCK_INSIDE) == 0x10) {         // remove outline block (leave glyph as background)
                        // Any glyph present causes the whole cell, edges included, to be zeroed.
                        // The neighbours' facing flags are then stripped without further
                        // recursion; calls for cells outside the grid do nothing.
                        if ((_blocks[column + row * _columns] & BLOCK_INSIDE) != 0x0) {
                            _blocks[column + row * _columns] = 0;
                            removeEdgeAt(column, row + 1, BLOCK_TOP, false);
                            removeEdgeAt(column, row - 1, BLOCK_BOTTOM, false);
                            removeEdgeAt(column + 1, row, BLOCK_LEFT, false);
                            removeEdgeAt(column - 1, row, BLOCK_RIGHT, false);
                            visibleChange = true;
                        }
                    }
                } else {                    // erase block
                    // Here mark is 0, so the cell is cleared outright and the four neighbours lose
                    // the flags that faced it.
                    if (_blocks[column + row * _columns] != 0) {
                        _blocks[column + row * _columns] = mark;
                        removeEdgeAt(column, row + 1, BLOCK_TOP, false);
                        removeEdgeAt(column, row - 1, BLOCK_BOTTOM, false);
                        removeEdgeAt(column + 1, row, BLOCK_LEFT, false);
                        removeEdgeAt(column - 1, row, BLOCK_RIGHT, false);
                        visibleChange = true;
                    }
                }
            }

            return visibleChange;
        }

        /// <summary>
        /// Erases a cell in stamp mode. It drops the glyph and keeps only the edges still needed by
        /// fully outlined neighbours. Callers must range-check first, since the array is indexed
        /// directly. For example, a cell holding 0x95, with a blank left neighbour holding 0x02 and
        /// a top neighbour holding 0x1f, ends as 0x04, and the left neighbour becomes 0x00.
        /// </summary>
        private bool doStampModeEraseAt (int column, int row) {
            bool hadVisibleChange = false;

            int currentMark = _blocks[column + row * _columns];
            // Only edge bits survive from here on, so the glyph is gone whatever happens to the
            // edges.
            currentMark &= (BLOCK_OUTLINED);
            if ((currentMark & BLOCK_LEFT) == BLOCK_LEFT) {
                int neighborBlock = blockAt(column - 1, row);
                if ((neighborBlock & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                    // XOR flips the neighbour's facing flag. When that flag is set, as it is when
                    // edges are mirrored, the flip clears it, and the shared edge is then dropped
                    // from this cell too.
                    neighborBlock ^= BLOCK_RIGHT;
                    hadVisibleChange |= setBlockAt(column - 1, row, neighborBlock);
                    currentMark ^= BLOCK_LEFT;
                }
            }
            if ((currentMark & BLOCK_RIGHT) == BLOCK_RIGHT) {
                int neighborBlock = blockAt(column + 1, row);
                if ((neighborBlock & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                    neighborBlock ^= BLOCK_LEFT;
                    hadVisibleChange |= setBlockAt(column + 1, row, neighborBlock);
                    currentMark ^= BLOCK_RIGHT;
                }
            }
            if ((currentMark & BLOCK_TOP) == BLOCK_TOP) {
                int neighborBlock = blockAt(column, row - 1);
                if ((neighborBlock & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                    neighborBlock ^= BLOCK_BOTTOM;
                    hadVisibleChange |= setBlockAt(column, row - 1, neighborBlock);
                    currentMark ^= BLOCK_TOP;
                }
            }
            if ((currentMark & BLOCK_BOTTOM) == BLOCK_BOTTOM) {
                int neighborBlock = blockAt(column, row + 1);
                if ((neighborBlock & BLOCK_OUTSIDE) != BLOCK_OUTLINED) {
                    neighborBlock ^= BLOCK_TOP;
                    hadVisibleChange |= setBlockAt(column, row + 1, neighborBlock);
                    currentMark ^= BLOCK_BOTTOM;
                }
            }

            // how much is left?
            hadVisibleChange |= setBlockAt(column, row, currentMark);

            return hadVisibleChange;
        }
        /// <summary>
        /// A cell that is already 0 or outside the grid is left alone and reported as unchanged.
        /// </summary>
        public bool stampMode_EraseBlockAt (int column, int row) {
            bool hadVisibleChange = false;

            if (column >= 0 && column < _columns &&
                row >= 0 && row < _rows) {
                int currentMark = _blocks[column + row * _columns];
                if (currentMark != 0) {
                    hadVisibleChange = doStampModeEraseAt(column, row);
                }
            }
            return hadVisibleChange;
        }

        // (over)writes the inside block, or sets a fully outlined dot if the inside mark is 0x10 (dot); marks with outline bits are ignored
        public bool stampInsideBlockAt (int column, int row, int insideMark) {
            bool hadVisibleChange = false;
            if (column >= 0 && column < _columns &&
                row >= 0 && row < _rows) {

                // Any glyph value of 0x10 selects the dot case, whatever edge bits insideMark
                // carries.
                if ((insideMark & BLOCK_INSIDE) == 0x10) {     // dot
                    // A cell already holding 0x1f counts as unchanged, and its neighbours' flags
                    // are not touched again. Otherwise the cell gets 0x1f, replacing any glyph,
                    // and each neighbour gets the flag facing it. Only this cell's change is
                    // reported.
                    if (_blocks[column + row * _columns] != 0x1f) { // add a dot: set center block to foreground, add edges
                        _blocks[column + row * _columns] = 0x1f;
                        addEdgeAt(column, row + 1, BLOCK_TOP, false);
                        addEdgeAt(column, row - 1, BLOCK_BOTTOM, false);
                        addEdgeAt(column + 1, row, BLOCK_LEFT, false);
                        addEdgeAt(column - 1, row, BLOCK_RIGHT, false);
                        hadVisibleChange = true;
                    }
                } else {        // change center block independent of edges or remove glyph
                    if ((insideMark & BLOCK_OUTSIDE) == 0x00) {    // erase inner block
                                                            // leave the frame intact
                        hadVisibleChange |= setBlockAt(column, row, ((_blocks[column + row * _columns]) & BLOCK_OUTSIDE) | insideMark);
                    }
                }
            }
            return hadVisibleChange;
        }

        // adds a block border at the inside of the given block edges (L, R, T, B) unless the block is faded out. If recursive is true, flick the reciprocal bit on the opposite block
        public bool addEdgeAt (int column, int row, int edgeMark, bool recursive = true) {
            bool b = false;
            // Proceeds only for an in-range cell and an edgeMark made purely of edge bits. It is
            // skipped, returning false, when the cell's edge bits already equal edgeMark exactly.
            if (column >= 0 && column < _columns &&
                row >= 0 && row < _rows &&
                (edgeMark & BLOCK_OUTSIDE) == edgeMark &&
                (_blocks[column + row * _columns] & BLOCK_OUTSIDE) != edgeMark) {

                _blocks[column + row * _columns] |= edgeMark;

                // Each requested flag is mirrored onto the cell across that edge. recursive is
                // false on those calls, which stops them mirroring back. Calls for cells outside
                // the grid are ignored. For example, adding 0x0f sets BOTTOM above, TOP below,
                // LEFT to the right and RIGHT to the left.
                if (recursive) {
                    if ((edgeMark & BLOCK_TOP) == BLOCK_TOP) {
                        // add top edge to block above
                        addEdgeAt(column, row - 1, BLOCK_BOTTOM, false);
                    }
                    if ((edgeMark & BLOCK_BOTTOM) == BLOCK_BOTTOM) {
                        // add bottom edge to block below
                        addEdgeAt(column, row + 1, BLOCK_TOP, false);
                    }
                    if ((edgeMark & BLOCK_RIGHT) == BLOCK_RIGHT) {
                        // add left edge to block on the right
                        addEdgeAt(column + 1, row, BLOCK_LEFT, false);
                    }
                    if ((edgeMark & BLOCK_LEFT) == BLOCK_LEFT) {
                        // add right edge to block on the left
                        addEdgeAt(column - 1, row, BLOCK_RIGHT, false);
                    }
                }

                b = true;
            }
            return b;
        }

        // removes a block border at the inside of the given block edges (R, L, B, T) unless the block is faded out. If recursive is true, remove the reciprocal bit on the opposite block if it was previously set.
        public bool removeEdgeAt (int column, int row, int edgeMark, bool recursive = true) {
            bool b = false;
            if (column >= 0 && column < _columns &&
                row >= 0 && row < _rows &&
                (edgeMark & BLOCK_OUTSIDE) == edgeMark) {

                // The value is read once. Each branch clears a different bit, so that single
                // snapshot remains accurate for the remaining tests.
                int mark = _blocks[column + row * _columns];

                // do top, bottom, right, left to watch reciprocal bits first
                if ((edgeMark & BLOCK_TOP) == BLOCK_TOP &&
                    (mark & BLOCK_TOP) == BLOCK_TOP) {
                    // Subtracting the flag clears it because the branch has already confirmed the
                    // bit is set. The mirrored call then removes the neighbour's matching flag if
                    // that flag is present.
                    _blocks[column + row * _columns] -= BLOCK_TOP;
                    if (recursive) {
                        removeEdgeAt(column, row - 1, BLOCK_BOTTOM, false);
                    }
                    b = true;
                }
                if ((edgeMark & BLOCK_BOTTOM) == BLOCK_BOTTOM &&
                    (mark & BLOCK_BOTTOM) == BLOCK_BOTTOM) {

                    _blocks[column + row * _columns] -= BLOCK_BOTTOM;
                    if (recursive) {
                        removeEdgeAt(column, row + 1, BLOCK_TOP, false);
                    }
                    b = true;
                }
                if ((edgeMark & BLOCK_RIGHT) == BLOCK_RIGHT &&
                    (mark & BLOCK_RIGHT) == BLOCK_RIGHT) {
                    _blocks[column + row * _columns] -= BLOCK_RIGHT;
                    if (recursive) {
                        removeEdgeAt(column + 1, row, BLOCK_LEFT, false);
                    }
                    b = true;
                }
                if ((edgeMark & BLOCK_LEFT) == BLOCK_LEFT &&
                    (mark & BLOCK_LEFT) == BLOCK_LEFT) {

                    // The decrement subtracts 1, which is BLOCK_LEFT's value.
                    _blocks[column + row * _columns]--;
                    if (recursive) {
                        removeEdgeAt(column - 1, row, BLOCK_RIGHT, false);
                    }
                    b = true;
                }
            }
            // Returns true if at least one requested flag was present and removed. Flags that were
            // not set are skipped.
            return b;
        }

        /// <summary>
        /// Renders the grid as text for logging. Each row takes three lines: top edges, then a line
        /// with the row number and each cell drawn as left wall, glyph character and right wall,
        /// then bottom edges. Every cell is three characters wide, so the three lines stay aligned,
        /// and a column-number footer closes the output.
        /// </summary>
        public override string ToString () {
            StringWriter temp = new StringWriter();
            for (int row = 0; row < _rows; row++) {
                temp.Write("  : ");
                for (int column = 0; column < _columns; column++) {
                    int blockValue = _blocks[column + row * _columns];

                    // draw above?
                    if ((blockValue & BLOCK_TOP) == BLOCK_TOP) {
                        temp.Write(" - ");
                    } else {
                        temp.Write("   ");
                    }
                }
                temp.Write("\n");
                // Pads single-digit row numbers with a space so that labels up to 99 line up.
                if (row < 10) {
                    temp.Write(" ");
                }
                temp.Write(row);
                temp.Write(": ");
                for (int column = 0; column < _columns; column++) {
                    int blockValue = _blocks[column + row * _columns];

                    // draw left wall?
                    if ((blockValue & BLOCK_LEFT) == BLOCK_LEFT) {
                        temp.Write("[");
                    } else {
                        temp.Write(" ");
                    }

                    // Maps each glyph code to one character. Codes not listed are shown as '?'.
                    int modeValue = blockValue & BLOCK_INSIDE;
                    if (modeValue == 0x0) {
                        temp.Write(" ");
                    } else if (modeValue == 0x10) {
                        temp.Write("%");
                    } else if (modeValue == 0x20) {
                        temp.Write("/");
                    } else if (modeValue == 0x30) {
                        temp.Write("\\");
                    } else if (modeValue == 0x40) {
                        temp.Write("X");
                    } else if (modeValue == 0x50) {
                        temp.Write("|");
                    } else if (modeValue == 0x60) {
                        temp.Write("#");
                    } else if (modeValue == 0x70) {
                        temp.Write("–");
                    } else if (modeValue == 0x80) {
                        temp.Write("=");
                    } else if (modeValue == 0x90) {
                        temp.Write("+");
                    } else if (modeValue == 0xa0) {
                        temp.Write("^");
                    } else if (modeValue == 0xb0) {
                        temp.Write("v");
                    } else if (modeValue == 0xc0) {
                        temp.Write("<");
                    } else if (modeValue == 0xd0) {
                        temp.Write(">");
                    } else if (modeValue == 0xe0) {
                        temp.Write("≠");
                    } else if (modeValue == 0x110) {
                        temp.Write("≥");
                    } else if (modeValue == 0x120) {
                        temp.Write("≤");
                    } else if (modeValue == 0xf0) {
                        temp.Write("»");
                    } else if (modeValue == 0x100) {
                        temp.Write("«");
                    } else if (modeValue == 0xff0) {
                        temp.Write("G");
                    } else if (modeValue == 0xfe0) {
                        temp.Write("P");
                    } else if (modeValue == 0xfd0) {
                        temp.Write("π");
                    } else if (modeValue == 0xfc0) {
                        temp.Write("§");
                    } else {
                        temp.Write("?");
                    }

                    // draw right wall?
                    if ((blockValue & BLOCK_RIGHT) == BLOCK_RIGHT) {
                        temp.Write("]");
                    } else {
                        temp.Write(" ");
                    }
                }
                temp.Write("\n");

                temp.Write("  : ");
                for (int column = 0; column < _columns; column++) {
                    int blockValue = _blocks[column + row * _columns];
                    // draw below?
                    if ((blockValue & BLOCK_BOTTOM) == BLOCK_BOTTOM) {
                        temp.Write(" _ ");
                    } else {
                        temp.Write("   ");
                    }
                }
                temp.Write("\n");
            }

            // The footer prints the full number at multiples of ten and only the last digit
            // elsewhere, keeping three characters per column. For example, column 12 prints " 2 "
            // and column 10 prints "10 ".
            temp.Write("  :  ");
            for (int column = 0; column < _columns; column++) {
                if (column % 10 == 0) {
                    temp.Write(column);
                } else {
                    temp.Write(" ");
                    temp.Write(column % 10);
                }
                temp.Write(" ");
            }
            temp.Write("\n");
            return temp.ToString();
        }
    }

}
