using System ;

namespace Veltario.Util
{
    /// <summary>
    /// Represents a sequence of long integers. This class starts with a lower bound
    /// and increments the counter. When the upper bound is reached, the value resets 
    /// back to its lower bound.
    /// 
    /// The value of the sequence is obtained by accessing the <see cref="Value"/>
    /// property.
    /// 
    /// </summary>
    public class Sequence
    {
        /// <summary>
        /// The minimum possible value of a sequence.
        /// </summary>
        public const long MIN_VALUE = -9223372036854775808 ;
        /// <summary>
        /// The maximum possible value of a sequence.
        /// </summary>
        public const long MAX_VALUE =  9223372036854775807 ;
        private readonly long lowerBound ;
        private readonly long upperBound ;
        private long val ;

        /// <summary>
        /// Creates a new Sequence initialized with the specified lower and 
        /// upper bounds.
        /// 
        /// </summary>
        /// <param name="lowerBound">The first value of the sequence (inclusive).</param>
        /// <param name="upperBound">The last value of the sequence (inclusive).</param>
        public Sequence(long lowerBound, long upperBound)
        {
            this.lowerBound = lowerBound;
            this.upperBound = upperBound;
            val = this.lowerBound;
        }

        /// <summary>
        /// The lower bound of the current repeat cycle.
        /// </summary>
        public long LowerBound
        {
            get { return lowerBound; }

        }

        /// <summary>
        /// The upper bound of the current repeat cycle.
        /// </summary>
        public long UpperBound
        {
            get { return upperBound; }

        }

        /// <summary>
        /// The current value of the sequence.
        /// 
        /// </summary>
        /// <returns>The current value of the sequence.</returns>
        /// <remarks>
        /// The first invocation of the method after creating the sequence will
        /// return the sequence's lowerBound.
        /// <para/>Upon every invocation after the first, the value of the sequence
        /// is incremented by 1. If the the sequence increments over its upperBound,
        /// the sequence repeats again by resetting itself to the sequence's lowerBound.
        /// <para/>
        /// Things to remember:
        /// 1) The lower bound is inclusive so the first invocation of the Value property
        /// will return the lowerBound of the sequence. 
        /// 2) The upper bound is also inclusive so the integer returned from the Value
        /// property may equal the sequence's upperBound value.
        /// </remarks>
        /// <example>
        /// The code below defines a sequence starting at 1 and ending at 5:
        /// <code>
        /// Sequence seq = new Sequence(1, 5);
        /// for(int i=0;i&lt;10;i++)
        /// {
        ///   Console.WriteLine(seq.Value);
        /// }
        /// </code>
        /// The following output is the result of the execution of the code above:
        /// <code>
        /// 1
        /// 2
        /// 3
        /// 4
        /// 5
        /// 1
        /// 2
        /// 3
        /// 4
        /// 5
        /// </code>
        /// </example>
        public long Value
        {
            get 
            {
                lock(this)
                {
                    long ret = val++;
                    if(val == upperBound + 1)
                        val = lowerBound;
                    return ret;
                }
            }
        }

    }
}
