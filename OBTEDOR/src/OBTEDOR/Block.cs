/*
 * Integer codes for block shapes and stamps used in a sheet grid.
 */
using OBTEDOR;

namespace OBTEDOR
{
    public class Block
    {
		/// <summary>
		/// The four edge values are single bits and can be combined with |. BLOCK_OUTSIDE is all
		/// four of them, which is 15.
		/// </summary>
		public const int BLOCK_NONE		= 0;
		public const int BLOCK_LEFT		= 1;
		public const int BLOCK_RIGHT 		= 2;
		public const int BLOCK_TOP			= 4;
		public const int BLOCK_BOTTOM		= 8;
		/// <summary>
		/// Shape codes from here on step by 16, so none of them use the low four bits taken by the
		/// edge flags.
		/// </summary>
		public const int BLOCK_SOLID		= 16;
		public const int BLOCK_SLASH		= 32;
		public const int BLOCK_BACKSLASH	= 48;
		public const int BLOCK_X			= 64;
		public const int BLOCK_VERTICAL_MIDDLE 		= 80;
		public const int BLOCK_KEY			= 96;
		public const int BLOCK_HORIZONTAL_MIDDLE 	= 112;
		public const int BLOCK_EQUAL		= 128;
		public const int BLOCK_PLUS		= 144;
		public const int BLOCK_CARAT_UP	= 160;
		public const int BLOCK_CARAT_DOWN	= 176;
		public const int BLOCK_CARAT_LEFT	= 192;
		public const int BLOCK_CARAT_RIGHT	= 208;
		public const int BLOCK_HASH_EQUAL	= 224;
		public const int BLOCK_TRIANGLE_TL	= 240;
		public const int BLOCK_TRIANGLE_TR	= 256;
		public const int BLOCK_TRIANGLE_BL	= 272;
		public const int BLOCK_TRIANGLE_BR	= 288;

		/// <summary>
		/// Stamp codes are also multiples of 16, running from 4000 to 4080. BLOCK_INSIDE below
		/// shares 4080 with BLOCK_GROUND_STAMP.
		/// </summary>
		public const int BLOCK_HERO_PICKUP_STAMP = 4000;
		public const int BLOCK_PORTAL_STAMP = 4016;
		public const int BLOCK_LAVA_STAMP	= 4032;
		public const int BLOCK_PLATFORM_SPIKE	= 4048;
		public const int BLOCK_PLATFORM_STAMP	= 4064;
		public const int BLOCK_GROUND_STAMP	= 4080;

        public const int BLOCK_OUTSIDE = BLOCK_LEFT | BLOCK_RIGHT | BLOCK_TOP | BLOCK_BOTTOM;
        public const int BLOCK_INSIDE = 4080;
    }
}
