using System.Linq;
using System.IO;


namespace OBTEDOR
{
    /// <summary>
    /// The user's choices in the current world style, including the user's choice of a theme for
    /// each style component, plus their choice of variation within the theme for that style element.
    /// </summary>
    public struct DesignChoice
    {
        public uint theme, choice;

        public DesignChoice(uint aTheme, uint aChoice)
        {
            theme = aTheme;
            choice = aChoice;
        }

        /// <summary>
        /// Allows the user to pass in a BinaryReader, and this function will extract the next
        /// design choice from the byte data in the input stream.
        /// </summary>

        public DesignChoice(ref BinaryReader reader)
        {
            // Read order must match saveData: theme, then choice.
            theme = reader.ReadUInt32();
            choice = reader.ReadUInt32();
        }

        /// <summary>
        /// Allows the user to pass in a BinaryWriter, and this function will use it to encode this DesignChoice
        /// into the input stream as byte data. Also returns the size of the content written in bytes.
        /// </summary>
        public int saveData(ref BinaryWriter writer)
        {
            // Each field is a 4-byte uint, so a choice always takes 8 bytes.
            int bytes = 0;
            writer.Write(theme);
            bytes += 4;
            writer.Write(choice);
            bytes += 4;
            return bytes;
        }


        public override string ToString()
        {
            // Gives text such as [T:2, C:5].
            return "[T:" + theme + ", C:" + choice + "]";
        }
    }




    /// <summary>
    /// A container struct for all of the user's design choices, including theme choices and variations inside
    /// each theme, for all style elements in the game.
    /// </summary>
    public struct StyleChoices
    {
        /// <summary>
        /// Declaration order here does not set the save layout; the read constructor and saveData
        /// do.
        /// </summary>
        public DesignChoice backgroundTheme, landTheme, hazardTheme, goalTheme, itemsTheme, music, soundEffects;


        /// <summary>
        /// Allows the user to pass in a BinaryReader, and this function will extract the next
        /// set of style choices from the byte data in the input stream.
        /// </summary>

        public StyleChoices(ref BinaryReader reader)
        {
            // Fields are read in the same order saveData writes them; changing either order breaks
            // existing saves.
            backgroundTheme = new DesignChoice(ref reader);
            landTheme = new DesignChoice(ref reader);
            hazardTheme = new DesignChoice(ref reader);
            goalTheme = new DesignChoice(ref reader);
            itemsTheme = new DesignChoice(ref reader);
            music = new DesignChoice(ref reader);
            soundEffects = new DesignChoice(ref reader);
        }

        /// <summary>
        /// Allows the user to pass in a BinaryWriter, and this function will use it to encode this StyleChoices struct
        /// into the input stream as byte data. Also returns the size of the content written in bytes.
        /// </summary>
        public int saveData(ref BinaryWriter writer)
        {
            // Seven choices at 8 bytes each, so this always returns 56.
            int bytes = 0;

            bytes += backgroundTheme.saveData(ref writer);
            bytes += landTheme.saveData(ref writer);
            bytes += hazardTheme.saveData(ref writer);
            bytes += goalTheme.saveData(ref writer);
            bytes += itemsTheme.saveData(ref writer);
            bytes += music.saveData(ref writer);
            bytes += soundEffects.saveData(ref writer);

            return bytes;
        }


        public override string ToString()
        {
            return "[StyleChoices: bg: " + backgroundTheme + ", land: " + landTheme + ", hazard: " + hazardTheme + ", goal: " + goalTheme + ", items: " + itemsTheme + ", music: " + music + ", sfx: " + soundEffects + "]";
        }
    }



    /// <summary>
    /// A single optional item.
    /// </summary>
    public struct OptionalItem
    {
        public Present present;
        public GridLocation location;


        public OptionalItem(Present isPresent, GridLocation aLocation)
        {
            present = isPresent;
            location = aLocation;
        }

        /// <summary>
        /// Allows the user to pass in a BinaryReader, and this function will extract the next
        /// optional item from the byte data in the input stream.
        /// </summary>

        public OptionalItem(ref BinaryReader reader)
        {
            // Stored as a 32-bit int and cast without a range check, so an unknown value is kept
            // as it is.
            present = (Present)reader.ReadInt32();
            location = new GridLocation(ref reader);
        }

        /// <summary>
        /// Allows the user to pass any two OptionalItem together, and it returns true if they are
        /// equal or false if they are different.
        /// </summary>

        public static bool Compare(ref OptionalItem item1, ref OptionalItem item2)
        {
            if (item1.present != item2.present) return false;
            // Location only counts when the item is present; two absent items are equal wherever
            // they sit.
            if (item1.present == Present.PRESENT)
            {
                if (item1.location.column != item2.location.column)
                    return false;
                if (item1.location.row != item2.location.row)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Allows the user to pass in a BinaryWriter, and this function will use it to encode this OptionalItem
        /// into the input stream as byte data.  Also returns the size of the content written in bytes.
        /// </summary>

        public int saveData(ref BinaryWriter writer)
        {
            int bytes = 0;

            // Written in the order the reader expects: presence as an int, then the location.
            int pres = (int)present;
            writer.Write(pres);
            bytes += 4;
            bytes += location.saveData(ref writer);
            return bytes;
        }
    }




    /// <summary>
    /// Used to store a one-way Portal data: 2D location, portal ID, and if locked or not.
    /// </summary>
	public struct Portal
	{
        public GridLocation location;
        public int portalID;
        public LockState locked;

        /// <summary>
        /// A contructor that simply returns an empty Portal.
        /// </summary>
        public Portal(bool empty)
        {
            // The flag is ignored; -1 in row, column and ID marks an empty portal.
            location.column = -1;
            location.row = -1;
            portalID = -1;
            locked = LockState.Unlocked;
        }

        /// <summary>
        /// A contructor that accepts a portal ID, a 2D location, and a lock state.  Works
        /// the way you would expect it to.
        /// </summary>
        public Portal(int aPortalID, GridLocation aLocation, LockState lockState)
        {
            location = aLocation;
            portalID = aPortalID;
            locked = lockState;
        }

        /// <summary>
        /// Allows the user to pass in a BinaryReader, and this function will extract the next
        /// portal from the byte data in the input stream.
        /// </summary>

        public Portal(ref BinaryReader reader)
        {
            // Order must match saveData: location, ID, lock state.
            location = new GridLocation(ref reader);
            portalID = reader.ReadInt32();
            // Lock state is stored as a 32-bit int and cast back without a range check.
            locked = (LockState)reader.ReadInt32();
        }

        /// <summary>
        /// Allows the user to pass in a BinaryWriter, and this function will use it to encode this Portal
        /// into the input stream as byte data and returns the size of the content written in bytes.
        /// </summary>

        public int saveData(ref BinaryWriter writer)
        {
            // Total is the location's size plus 8 bytes for ID and lock state.
            int bytes = 0;

            bytes += location.saveData(ref writer);

            writer.Write(portalID);
            bytes += 4;

            int state = (int)locked;
            writer.Write(state);
            bytes += 4;

            return bytes;
        }
	}


}
