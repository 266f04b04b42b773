/*
 * Wraps a directory as a file-system entry that reports a caller-chosen name but takes its full
 * path, existence and timestamps from that directory.
 */
namespace Veltario.Util
{
   using System;
   using System.IO;
   using Exception = System.Exception;

   /// <summary>
   /// A pretend root out of a FileSystemInfo.
   /// Handy if you need to map one file to another.
   /// Behaves just like it is the root.
   ///
   /// Can't change to a different directory.
   /// </summary>
   public class FileRoot : FileSystemInfo
   {
      DirectoryInfo dir;
      string name;
      /// <summary>
      /// Both arguments are stored as given, with no null check.
      /// </summary>
      public FileRoot(DirectoryInfo dir, string name)
      {
         this.dir = dir;
         this.name = name;
      }

      public override string Name
      {
         get { return this.name; }
      }

      public override void Delete()
      {
         // Deletes recursively, removing everything beneath the directory as well.
         this.dir.Delete(true);
      }

      public override string FullName
      {
         // The path is the wrapped directory's own path, so it need not end with the value that
         // Name returns.
         get { return dir.FullName; }
      }

      public override bool Exists
      {
         get { return this.dir.Exists; }
      }

      public DateTime Creation
      {
         get { return this.dir.CreationTime; }
      }

      public DateTime LastAccess
      {
         get { return this.dir.LastAccessTime; }
      }

      public DateTime LastWrite
      {
         get { return this.dir.LastWriteTime; }
      }
   }
}
