/*
 * Pairs an enemy type with a grid location and saves or loads it as binary, writing location then
 * type in the same order the reader constructor reads them back.
 */
using UnityEngine;
using System.IO;

namespace OBTEDOR
{
	// describes an enemy: the type of the enemy and its location
	public struct Enemy
	{
		public GridLocation location;

		public EnemyType enemyType;
		
		public Enemy(bool empty) {
			location = new GridLocation(-1, -1);
			enemyType = EnemyType.Enemy_None;
		}
		public Enemy(int column, int row, EnemyType type) {
			location.column = column;
			location.row = row;
			enemyType = type;
		}

		public Enemy(ref BinaryReader reader) {
			location = new GridLocation(ref reader);
			enemyType = (EnemyType)reader.ReadInt32();
		}
		/// <summary>
		/// Returns 12: eight bytes of location plus four for the type cast to a 32-bit int.
		/// </summary>
		public int saveData(ref BinaryWriter writer) {
			int bytesWritten = 0;
			
			bytesWritten += location.saveData(ref writer);
			
			int temp = (int)enemyType;
			writer.Write(temp);
			bytesWritten += 4;
			
			return bytesWritten;
		}
	}
}
