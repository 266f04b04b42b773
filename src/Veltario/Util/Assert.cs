using System;
namespace Veltario.Util {

	/// <summary>
	/// Allows for asserting preconditions in nice one liners, rather
	/// then many multi line if statements.
	/// </summary>
	public class Assert {
		/// <summary>
		/// Thrown unless the reference is non-null.  If the reference
		/// is null throw a NullReferenceException with the msg.
		/// </summary>
		public static void NotNull(object reference, string msg) {
			if(reference == null) {
				throw new NullReferenceException(msg);
			}
		}

		/// <summary>
		/// Thrown unless the reference is non-null.  If the reference
		/// is null throw a NullReferenceException with predefined
		/// message.
		/// </summary>
		public static void NotNull(object reference) {
			NotNull(reference, "null reference is not allowed");
		}
		
		/// <summary>
		/// Thrown unless the val is greater then the lower bound.  If the condition
		/// is not satified an exception with the specified msg is raised.
		/// </summary>
		public static void Greater(long val, long lowerBound, string msg) {
			if(!(val > lowerBound)) {
				throw new ArgumentException(msg);
			}
		}
		
		/// <summary>
		/// Thrown unless the val is greater then or equal to the lower bound.  If the condition
		/// is not satified an exception with the specified msg is raised.
		/// </summary>
		public static void GreaterOrEqual(long val, long lowerBound, string msg) {
			if(val < lowerBound) {
				throw new ArgumentException(msg);
			}
		}

		/// <summary>
		/// Thrown unless the val is less then the upper bound.  If the condition
		/// is not satified an exception with the specified msg is raised.
		/// </summary>
		public static void Less(long val, long upperBound, string msg) {
			if(!(val < upperBound)) {
				throw new ArgumentException(msg);
			}
		}
		
		/// <summary>
		/// Thrown unless the val is less then or equal to the upper 
		/// bound.  If the condition is not satified an exception with the 
		/// specified msg is raised.
		/// </summary>
		public static void LessOrEqual(long val, long upperBound, string msg) {
			if(val > upperBound) {
				throw new ArgumentException(msg);
			}
		}
		
		/// <summary>
		/// Thrown unless the val is in range of the specified lower and upper
		/// bounds (inclusive).
		/// </summary>
		public static void InRangeInclusive(long val, long lowerBound, 
			long upperBound, string msg) {
			GreaterOrEqual(val, lowerBound, msg);
			LessOrEqual(val, upperBound, msg);
		}

		/// <summary>
		/// Thrown unless the val is in range of the specified lower and upper
		/// bounds (exclusive).
		/// </summary>
		public static void InRangeExclusive(long val, long lowerBound, 
			long upperBound, string msg) {
			Greater(val, lowerBound, msg);
			Less(val, upperBound, msg);
		}
		
		/// <summary>
		/// Thrown unless the variable is true.
		/// </summary>
		public static void IsTrue(bool condition, string msg) {
			if(!condition) {
				throw new ArgumentException(msg);
			}
		}

		/// <summary>
		/// Thrown unless the variable is true; the same check as IsTrue.
		/// </summary>
		public static void Truth(bool condition, string msg) {
			IsTrue(condition, msg);
		}

		/// <summary>
		/// Thrown unless the variable is false.
		/// </summary>
		public static void IsFalse(bool condition, string msg) {
			if(condition) {
				throw new ArgumentException(msg);
			}
		}
		
		/// <summary>
		/// Throw if the two variables are not equal.
		/// </summary>
		public static void Equal(long val1, long val2, string msg) {
			if(!(val1 == val2)) {
				throw new ArgumentException(msg);
			}
		}

		/// <summary>
		/// Throw if the two variables are not equal.
		/// </summary>
		public static void Equal(object first, object second, string msg) {
			NotNull(first);
			NotNull(second);
			if(!first.Equals(second)) {
				throw new ArgumentException(msg);
			}
		}
		
		/// <summary>
		/// Validates the array and specified offset and length.
		/// </summary>
		public static void ValidArray(byte[] buffer, int offset, int len) {
			NotNull(buffer);
			InRangeInclusive(offset, 0, buffer.Length, "bad offset: " + offset);
			GreaterOrEqual(len, 0, "bad length: " + len);
			LessOrEqual(offset + len, buffer.Length, "bad offset + length value");
		}
		
		/// <summary>
		/// Validates the specified string
		/// </summary>
		public static void ValidString(string str) {
			NotNull(str);
			Greater(str.Length, 0, "bad string");
		}

		public static bool NotEmptyString(string str)
		{
			return (str!=null && str.Trim().Length>0);
		}
		
		/// <summary>
		/// No instance of this class
		/// </summary>
		private Assert() {
		}
	}
}
