/*
 * Parses rows of comma-separated integers into a rectangular int grid, read through an indexer and
 * GetLength. The first row fixes the column count. Later rows are cut short or padded with zeros,
 * and entries that do not parse become 0.
 */
using System;
using UnityEngine;

namespace ValdeTra
{
	public class Array2DfromString
	{
		int[,] _values;
		
		
		public Array2DfromString(string[] strings1DArray)
		{
			_values = parseSet(strings1DArray);
		}
		
		public int this [int x, int y] 
		{
			get {
				return _values[x, y];
			}
		}
		
		public int GetLength (int dimansion)
		{
			return _values.GetLength(dimansion);
		}
		
		int[,] parseSet(string[] setStrings)
		{
			// With an empty input array no rows are read and _values stays null.
			int[,] result = null;
			int maxIndex = 0;
			
			for (int i = 0; i < setStrings.Length; i++)
			{
				string [] oneDarray = setStrings[i].Split(',');
				
				if (result == null) {
					// Example: {"1,2,3", "4,5"} gives a 2×3 grid with [1,2] = 0, while a second
					// row "4,5,6,7" would drop the 7.
					result = new int[setStrings.Length, oneDarray.Length];
					maxIndex = oneDarray.Length;
				}
				
				for (int j = 0; j < maxIndex; j++) {

					int nextValue = 0;
					if (j < oneDarray.Length) {
						Int32.TryParse(oneDarray[j], out nextValue);
					}

					result[i,j] = nextValue;
				}
			}
			
			return result;
		}

	}
}
