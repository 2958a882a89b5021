/*
 * Integer tags, one through seven, naming array, class and typed value kinds.
 */
using System;
using System.Runtime.Serialization.Formatters;

namespace SimpleJSON {
	public enum JSONBinaryTag 
	{
		Array = 1,
		Class = 2,
		Value = 3,
		IntValue = 4,
		DoubleValue = 5,
		BoolValue = 6,
		FloatValue = 7,
	}
}
