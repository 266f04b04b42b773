namespace Veltario.Util
{
	/// <summary>
	/// Performs preliminary arguments and object state validation.
	/// </summary>
	/// 
	public class Preconditions
	{
		/// <summary>
		/// Checks whether an object is null.  It throws NullReferenceException if the object is null
		/// </summary> 
		///
		/// <param name="o">
		/// The object to check
		/// </param> 
		///
		/// <param name="message">
		/// The message to show to the user
		/// </param> 
		///
		public static void ThrowIfNull (object o, string message)
		{
			if (o == null)
			{
				throw new System.NullReferenceException(message);
			}
		}
		 
		/// <summary> Checks whether an object is null.  It throws NullReferenceException if the object is null</summary>
		/// 
		/// <param name="o">The object to check
		/// </param>
		public static void  ThrowIfNullDefault(System.Object o)
		{
			ThrowIfNull(o, "null reference is not allowed");
		}
		
		/// <summary> Checks whether start exceeds end.  It throws ArgumentException if start does not exceed end</summary>
		/// 
		/// <param name="start">The start value
		/// 
		/// </param>
		/// <param name="end">The end value 
		/// 
		/// </param>
		/// <param name="message">The message to show to the user
		/// </param>
		public static void  ThrowIfLessOrEqual(long start, long end, System.String message)
		{
			if (start <= end)
			{
				throw new System.ArgumentException(message);
			}
		}
		
		/// <summary> Checks whether start is at least end.  It throws ArgumentException if start is below end
		/// 
		/// </summary>
		/// <param name="start">The start value
		/// 
		/// </param>
		/// <param name="end">The end value 
		/// 
		/// </param>
		/// <param name="message">The message to show to the user
		/// </param>
		public static void  ThrowIfLess(long start, long end, System.String message)
		{
			if (start < end)
			{
				throw new System.ArgumentException(message);
			}
		}
		
		/// <summary> Checks whether start is below end.  It throws ArgumentException if start is not below end</summary>
		/// 
		/// <param name="start">The start value
		/// 
		/// </param>
		/// <param name="end">The end value 
		/// 
		/// </param>
		/// <param name="message">The message to show to the user
		/// </param>
		public static void  ThrowIfGreaterOrEqual(long start, long end, System.String message)
		{
			if (start >= end)
			{
				throw new System.ArgumentException(message);
			}
		}
		
		/// <summary> Checks whether start is at most end.  It throws ArgumentException if start exceeds end
		/// 
		/// </summary>
		/// <param name="start">The start value
		/// 
		/// </param>
		/// <param name="end">The end value 
		/// 
		/// </param>
		/// <param name="message">The message to show to the user
		/// </param>
		public static void  ThrowIfGreater(long start, long end, System.String message)
		{
			if (start > end)
			{
				throw new System.ArgumentException(message);
			}
		}
		
		/// <summary>Checks if the specified value lies between start and end, both inclusive
		/// 
		/// </summary>
		/// <param name="it">value to check
		/// 
		/// </param>
		/// <param name="start">start index
		/// 
		/// </param>
		/// <param name="end">end index
		/// 
		/// </param>
		/// <param name="message">message to show on failure
		/// 
		/// </param>
		public static void  ThrowIfOutOfRange(long it, long start, long end, System.String message)
		{
			ThrowIfLess(it, start, message);
			ThrowIfGreater(it, end, message);
		}
		
		/// <summary>Checks if the specified value lies strictly between start and end
		/// 
		/// </summary>
		/// <param name="it">value to check
		/// 
		/// </param>
		/// <param name="start">start index
		/// 
		/// </param>
		/// <param name="end">end index
		/// 
		/// </param>
		/// <param name="message">message to show on failure
		/// 
		/// </param>
		public static void  ThrowIfOutsideExclusiveRange(long it, long start, long end, System.String message)
		{
			ThrowIfLessOrEqual(it, start, message);
			ThrowIfGreaterOrEqual(it, end, message);
		}
		
		/// <summary>Checks condition is true or false.  If False(Not Valid) it will throw ArgumentException
		/// 
		/// </summary>
		/// <param name="condition">Condition to be checked
		/// 
		/// </param>
		/// <param name="message">Message to be shown if there is an error 
		/// </param>
		public static void  ThrowIfFalse(bool condition, System.String message)
		{
			if (condition == false)
			{
				throw new System.ArgumentException(message);
			}
		}
		
		/// <summary>Checks condition is true or false.  If True it will throw ArgumentException
		/// 
		/// </summary>
		/// <param name="condition">Condition to be checked
		/// 
		/// </param>
		/// <param name="message">Message to be shown if there is an error 
		/// </param>
		public static void  ThrowIfTrue(bool condition, System.String message)
		{
			if (condition)
			{
				throw new System.ArgumentException(message);
			}
		}
		
		/// <summary> Checks if two integer values are equal
		/// 
		/// </summary>
		/// <param name="val1">first integer value
		/// 
		/// </param>
		/// <param name="val2">second integer value
		/// 
		/// </param>
		/// <param name="message">error message
		/// </param>
		public static void  ThrowIfNotEqual(long val1, long val2, System.String message)
		{
			if (val1 != val2)
			{
				throw new System.ArgumentException(message);
			}
		}
		
		/// <summary> Checks if two object values are equal
		/// 
		/// </summary>
		/// <param name="val1">first object value
		/// 
		/// </param>
		/// <param name="val2">second object value
		/// 
		/// </param>
		/// <param name="message">error message
		/// </param>
		public static void  ThrowIfNotEqual(System.Object val1, System.Object val2, System.String message)
		{
			ThrowIfNullDefault(val1);
			ThrowIfNullDefault(val2);
			if (!val1.Equals(val2))
			{
				throw new System.ArgumentException(message);
			}
		}
		
		
		/// <summary> Checks if a byte array is null, and if the offset and length lie within it
		/// 
		/// 
		/// </summary>
		/// <param name="input">input byte array
		/// 
		/// </param>
		/// <param name="offset">the offset on the byte array
		/// 
		/// </param>
		/// <param name="length">the length for the index after offset
		/// </param>
		public static void  ThrowIfInvalidSegment(byte[] input, int offset, int length)
		{
			ThrowIfNullDefault(input);
			ThrowIfOutOfRange(offset, 0, input.Length, "bad offset: " + offset);
			ThrowIfLess(length, 0, "bad length: " + length);
			ThrowIfGreater(offset + length, input.Length, "bad offset + length value");
		}
		
		/// <summary> Checks if a string is empty.  A string is empty if it is null or have zero length
		/// 
		/// 
		/// </summary>
		/// <param name="str">the string to check
		/// </param>
		public static void  ThrowIfEmptyString(System.String str)
		{
			ThrowIfNullDefault(str);
			ThrowIfLessOrEqual(str.Length, 0, "bad string");
		}
		
		
		/// <summary>
		/// A private default class constructor to prevent instantiation
		/// </summary>
		///
		private Preconditions() {}
	}
}
