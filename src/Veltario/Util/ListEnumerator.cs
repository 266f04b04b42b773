/*
 * Copies a collection into a private list and steps through it with an index that starts before
 * the first element. MoveNext advances that index one step at a time, Current reads the element at
 * it, and Position lets a caller read it or move it directly.
 */
namespace Veltario.Util
{
   using System;
   using System.Collections;

   /// <summary>
   /// Wrapper class to simplify iteration over the elements of a list.
   /// </summary>
   /// <remarks>Provides methods to move forwards in the list and to set the current position.</remarks>
   public class ListEnumerator : IEnumerator
   {
      /// <summary>
      /// Index meaning no element has been visited yet; Reset returns here and the next MoveNext
      /// moves to 0.
      /// </summary>
      const int START_POS = -1;

      readonly IList objects;
      int position;

      /// <summary>
      /// Constructs a new ListEnumerator of the elements of the specified collection
      /// </summary>
      /// <param name="collection"></param>
      public ListEnumerator(ICollection collection)
      {
         // ArrayList copies the elements, so later changes to the source collection do not change
         // what is enumerated.
         objects = new ArrayList(collection);
         Reset();
      }

      /// <summary>
      /// Sets or gets the index of the object to which the current reference is set
      /// </summary>
      public int Position { get { return position;}
                            // Accepts START_POS through Count inclusive, so setting -1 restarts
                            // enumeration from the beginning.
                            set { Assert.InRangeInclusive(value, START_POS, this.objects.Count, "bad position");
                                  position = value;
                                }
      }

      /// <summary>
      /// Returns the object to which the current reference is set; does not change the reference.
      /// </summary>
      /// <returns>Returns the object to which the current reference is set; does not change the reference.</returns>
      public Object Current  { get { return this.objects[Position]; } }



      /// <summary>
      /// Moves current object reference to the next object in the list.
      /// Returns true if there is an object following the current position in the list.  Otherwise returns false.
      /// </summary>
      /// <returns>Returns true if the referenced position changed to a new position; otherwise returns false.</returns>
      public bool MoveNext()
      {
         if( position == START_POS && this.objects.Count > 0)
         {
            position++;
            return true;
         }
         else if (position < this.objects.Count - 1)
         {
            // Advances only while a next element exists. With three items the index goes -1, 0, 1,
            // 2; the next call returns false and leaves it at 2. An empty list returns false at
            // once.
            position++;
            return true;
         }
         else
            return false;
      }

      // inherits doc comment
      public void Reset()
      {
         position = START_POS;
      }
   }
}
