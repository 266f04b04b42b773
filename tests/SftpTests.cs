/*
 * Drives the Sftp component against a real SFTP server. Each test connects, creates a uniquely
 * named remote directory and makes it current, then lists, transfers, renames and deletes there.
 * The remote path is also readable on this machine, so results are checked with File and Directory
 * directly. Dispose removes both that directory and a temporary local folder serving as the
 * component's LocalDir. Data seeds Random with the length, so equal lengths give identical bytes.
 * One test replaces the network with a child server process reached through a custom Transport and
 * the Duplex stream.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Veltario.Sftp;
using Xunit;
using Assert = Xunit.Assert;

namespace Veltario.Tests
{
	using Sftp = Veltario.Sftp.Sftp;
	using SshFxpRead = Veltario.Sftp.Packets.SshFxpRead;

	/// <summary>
	/// The Sftp component against the SFTP subsystem of the test sshd (tests/servers/sshd.sh) on
	/// 127.0.0.1, each test in a fresh remote directory; one test over a custom transport.
	/// </summary>
	[Collection("Infralution evaluation clock")]
	public class SftpTests : IDisposable
	{
		private readonly TestSettings settings = TestSettings.Current;
		/// <summary>
		/// xUnit builds a new instance per test, so every test gets its own temporary local folder.
		/// </summary>
		private readonly DirectoryInfo local = Directory.CreateDirectory(
			Path.Combine(Path.GetTempPath(), "sftp-" + Guid.NewGuid().ToString("N")));
		private readonly Sftp sftp;
		private string remote;

		public SftpTests()
		{
			sftp = new Sftp(settings.Host, settings.Username, settings.Password, local);
			sftp.Port = settings.SshPort;
			sftp.Timeout = settings.ConnectionTimeout;
		}

		public void Dispose()
		{
			// A test may already have disconnected, or never connected.
			if (sftp.IsConnected)
				sftp.Disconnect();
			// remote stays null when Connect was never called; otherwise the remote directory is
			// removed through the local file system.
			if (remote != null && Directory.Exists(remote))
				Directory.Delete(remote, true);
			local.Delete(true);
		}

		/// <summary>Connects and works in a new remote directory.</summary>
		private void Connect()
		{
			sftp.Connect();
			string name = "sftp-" + Guid.NewGuid().ToString("N");
			sftp.MakeDir(name);
			// Setting a relative name and reading RemoteDir back gives the absolute server path
			// that later assertions compare against.
			sftp.RemoteDir = name;
			remote = sftp.RemoteDir;
		}

		private static byte[] Data(int length)
		{
			byte[] data = new byte[length];
			// Seeding with the length makes Data deterministic: two calls to Data(300000) return
			// equal arrays, which several assertions rely on.
			new Random(length).NextBytes(data);
			return data;
		}

		private string Local(string name, byte[] data)
		{
			string path = Path.Combine(local.FullName, name);
			File.WriteAllBytes(path, data);
			return path;
		}

		private static string[] Names(IEnumerator e)
		{
			ArrayList names = new ArrayList();
			while (e.MoveNext())
				names.Add(e.Current);
			// Sorted, so comparisons do not depend on the order the server lists entries in.
			return names.Cast<string>().OrderBy(n => n).ToArray();
		}

		[Fact]
		public void ConnectsNegotiatesListsAndDisconnects()
		{
			int connected = 0, disconnected = 0, listed = 0;
			sftp.SftpConnectedEvent += (s, e) => connected++;
			sftp.SftpDisconnectedEvent += (s, e) => disconnected++;
			sftp.SftpListingEvent += (s, e) => listed++;
			Connect();
			Assert.Equal(1, connected);
			Assert.Equal(3, sftp.CurrentVersion);
			Assert.StartsWith("/", remote);
			Assert.EndsWith("/" + Path.GetFileName(remote), remote);

			sftp.Upload(Data(10), "a.txt");
			sftp.Upload(Data(20), "b.bin");
			sftp.MakeDir("sub");
			Assert.Equal(new[] { "a.txt", "b.bin", "sub" }, Names(sftp.GetNameListing()));
			Assert.Equal(new[] { "a.txt" }, Names(sftp.GetNameListing("*.txt")));
			// "?.b*" means one character, a dot, then b and anything, so it matches b.bin but not
			// a.txt or sub.
			Assert.Equal(new[] { "b.bin" }, Names(sftp.GetNameListing("?.b*")));
			string line = sftp.GetDirListingAsString("sub");
			Assert.StartsWith("drwx", line);
			Assert.Contains(" sub", line);
			// Three GetNameListing calls and one GetDirListingAsString each raise the listing
			// event once: 3 + 1 = 4.
			Assert.Equal(4, listed);

			// Changing into a file must fail and leave the current directory at remote, which the
			// next assertions rely on.
			Assert.Throws<SftpException>(() => sftp.RemoteDir = "a.txt");
			sftp.RemoteDir = "sub";
			Assert.Equal(remote + "/sub", sftp.RemoteDir);
			sftp.RemoteDir = "..";
			Assert.Equal(remote, sftp.RemoteDir);

			sftp.Disconnect();
			Assert.Equal(1, disconnected);
			Assert.False(sftp.IsConnected);
			// Calls after Disconnect must fail with a message saying the component is not
			// connected.
			SftpException after = Assert.Throws<SftpException>(() => sftp.DeleteFile("a.txt"));
			Assert.Contains("not connected", after.Message);
		}

		[Fact]
		public void UploadsAndDownloadsWithProgressAndCompletionEvents()
		{
			Connect();
			byte[] data = Data(100000);
			Local("a.bin", data);
			long up = 0, down = 0, lastUp = 0, lastDown = 0, total = 0;
			sftp.SftpProgressEvent += (s, e) =>
			{
				total = e.TotalBytes;
				// Bytes is cumulative per mode; only the last value is kept, so it must equal the
				// whole file size.
				if (e.Mode == SftpProgressEventArgs.UPLOAD) lastUp = e.Bytes; else lastDown = e.Bytes;
			};
			sftp.SftpUploadEvent += (s, e) => up = e.Bytes;
			sftp.SftpDownloadEvent += (s, e) => down = e.Bytes;
			// With 16384-byte blocks, 100000 bytes travel as six full blocks plus one of 1696.
			sftp.BlockSize = 16384;

			sftp.Upload("a.bin");
			Assert.Equal(data, File.ReadAllBytes(remote + "/a.bin"));
			Assert.Equal(100000, lastUp);
			Assert.Equal(100000, up);
			Assert.Equal(100000, sftp.GetFileSize("a.bin"));
			// The window allows for skew between the server's clock and this process, all in UTC.
			Assert.InRange(sftp.GetFileTimestamp("a.bin"), DateTime.UtcNow.AddMinutes(-2), DateTime.UtcNow.AddMinutes(1));

			// Local name first, remote name second.
			sftp.Download("b.bin", "a.bin");
			Assert.Equal(data, File.ReadAllBytes(Path.Combine(local.FullName, "b.bin")));
			Assert.Equal(100000, lastDown);
			Assert.Equal(100000, total);
			Assert.Equal(100000, down);

			// Appending, and a block above the server's packet limit, which must not end the connection.
			sftp.Upload(new byte[] { 1, 2, 3 }, "a.bin", true);
			// Appending three bytes after the 100000 already there gives 100003.
			Assert.Equal(100003, sftp.GetFileSize("a.bin"));
			// The same oversized block size is kept for the following stream download, so both
			// directions are tested with it.
			sftp.BlockSize = 300000;
			sftp.Upload(Data(300000), "c.bin");
			Assert.Equal(Data(300000), File.ReadAllBytes(remote + "/c.bin"));
			MemoryStream copy = new MemoryStream();
			sftp.Download(copy, "c.bin");
			Assert.Equal(Data(300000), copy.ToArray());
		}

		[Fact]
		public void ResumesUploadAndDownload()
		{
			Connect();
			// head is the first 40000 bytes, so each resume must supply the remaining 60000 from
			// offset 40000.
			byte[] data = Data(100000), head = data.Take(40000).ToArray();
			Local("r.bin", data);
			sftp.Upload(head, "r.bin");
			// The remote file already holds head, and the local one holds everything; only the
			// tail is sent.
			sftp.ResumeUpload("r.bin", 40000);
			Assert.Equal(data, File.ReadAllBytes(remote + "/r.bin"));

			string path = Local("p.bin", head);
			// Remote r.bin is complete now; local p.bin holds head and gets the rest appended.
			sftp.ResumeDownload("p.bin", "r.bin", 40000);
			Assert.Equal(data, File.ReadAllBytes(path));
			// Local r.bin is cut back to head; this overload takes a full remote path and writes
			// to the local file of the same name.
			path = Local("r.bin", head);
			sftp.ResumeDownload(remote + "/r.bin", 40000);
			Assert.Equal(data, File.ReadAllBytes(path));
		}

		[Fact]
		public void ReadPacketRestoresItsOffsetAndLength()
		{
			// Serialises a read request and parses it into a fresh packet; handle, offset 40000
			// and length 32768 must survive the round trip.
			SshFxpRead read = new SshFxpRead(), back = new SshFxpRead();
			read.Handle = new byte[] { 1, 2 };
			read.Offset = 40000;
			read.Length = 32768;
			back.Restore(read.ToArray());
			Assert.Equal(new byte[] { 1, 2 }, back.Handle);
			Assert.Equal(40000, back.Offset);
			Assert.Equal(32768, back.Length);
		}

		[Fact]
		public void TransfersManyFilesAndDirectories()
		{
			Connect();
			Local("x1.txt", Data(1));
			Local("x2.txt", Data(2));
			Local("y.dat", Data(3));
			// Only the two .txt files match, so y.dat stays local.
			sftp.Mupload("*.txt");
			Assert.Equal(new[] { "x1.txt", "x2.txt" }, Names(sftp.GetNameListing()));

			sftp.Upload(Data(4), "x3.dat");
			// Downloads go to this new, empty subfolder, so its file list is exactly what
			// Mdownload wrote.
			sftp.LocalDir = local.CreateSubdirectory("m");
			sftp.Mdownload("x*.txt");
			Assert.Equal(new[] { "x1.txt", "x2.txt" }, sftp.LocalDir.GetFiles().Select(f => f.Name).OrderBy(n => n));
			// This overload takes an enumerator of full remote paths instead of a pattern.
			sftp.Mdownload(new[] { remote + "/x3.dat" }.GetEnumerator());
			Assert.Equal(Data(4), File.ReadAllBytes(Path.Combine(sftp.LocalDir.FullName, "x3.dat")));

			DirectoryInfo tree = local.CreateSubdirectory("tree");
			Local("tree/t.bin", Data(5));
			tree.CreateSubdirectory("inner");
			Local("tree/inner/i.bin", Data(6));
			// UploadDir recreates tree, with its inner subfolder, under the remote directory.
			sftp.LocalDir = local;
			sftp.UploadDir(tree);
			Assert.Equal(Data(6), File.ReadAllBytes(remote + "/tree/inner/i.bin"));

			// The tree lands under the new LocalDir d, as the paths checked below show.
			sftp.LocalDir = local.CreateSubdirectory("d");
			sftp.DownloadDir("tree");
			Assert.Equal(Data(5), File.ReadAllBytes(Path.Combine(local.FullName, "d/tree/t.bin")));
			Assert.Equal(Data(6), File.ReadAllBytes(Path.Combine(local.FullName, "d/tree/inner/i.bin")));
		}

		[Fact]
		public void DeletesRenamesAndMakesDirectories()
		{
			Connect();
			sftp.Upload(Data(1), "a");
			sftp.Upload(Data(2), "b");
			sftp.RenameFile("a", "c");
			// Renaming onto an existing name replaces it: c ends up with b's two bytes.
			sftp.RenameFile("b", "c");
			Assert.Equal(new[] { "c" }, Names(sftp.GetNameListing()));
			Assert.Equal(Data(2), File.ReadAllBytes(remote + "/c"));

			sftp.DeleteFile("c");
			Assert.False(File.Exists(remote + "/c"));
			// Filename holds the absolute remote path, not the name passed in.
			Assert.Equal(remote + "/missing", Assert.Throws<SftpFileNotFoundException>(() => sftp.GetFileSize("missing")).Filename);
			Assert.Throws<SftpFileNotFoundException>(() => sftp.DeleteFile("c"));

			sftp.MakeDir("d");
			sftp.DeleteDir("d");
			sftp.MakeDir("e");
			sftp.MakeDir("e/f");
			sftp.Upload(Data(3), "e/f/g");
			// A non-empty directory must not be removed without the recursive flag.
			Assert.Throws<SftpException>(() => sftp.DeleteDir("e"));
			sftp.DeleteDir("e", true);
			Assert.Empty(Directory.GetFileSystemEntries(remote));
		}

		[Fact]
		public void RenamingAMissingFileKeepsTheTarget()
		{
			Connect();
			sftp.Upload(Data(1), "t");
			// The failed rename must name the missing source and leave t with its original single
			// byte.
			Assert.Equal(remote + "/missing", Assert.Throws<SftpFileNotFoundException>(() => sftp.RenameFile("missing", "t")).Filename);
			Assert.Equal(Data(1), File.ReadAllBytes(remote + "/t"));
		}

		[Fact]
		public void WrongPasswordRaisesAuthenticationException()
		{
			sftp.Password = "wrong";
			SftpAuthenticationException e = Assert.Throws<SftpAuthenticationException>(() => sftp.Connect());
			Assert.Equal(settings.Username, e.Username);
			Assert.False(sftp.IsConnected);
		}

		[Fact]
		public void RunsOverACustomTransport()
		{
			// This instance has no host or credentials; the transport supplies the byte stream.
			Sftp own = new Sftp(local);
			ServerProcess transport = new ServerProcess(local.CreateSubdirectory("server").FullName);
			own.Transport = transport;
			own.Connect();
			try
			{
				// Connect must start the transport exactly once.
				Assert.Equal(1, transport.Starts);
				Assert.Equal(3, own.CurrentVersion);
				own.Upload(Data(70000), "own.bin");
				// The child runs in the server folder, so the relative upload lands there.
				Assert.Equal(Data(70000), File.ReadAllBytes(Path.Combine(local.FullName, "server/own.bin")));
			}
			finally
			{
				own.Disconnect();
			}
		}

		/// <summary>
		/// A transport that runs OpenSSH's sftp-server as a child process in the local directory,
		/// its standard output and input being the subsystem stream.
		/// </summary>
		private class ServerProcess : Transport
		{
			private readonly string dir;
			private Process process;
			public int Starts;

			public ServerProcess(string dir)
			{
				this.dir = dir;
			}

			/// <summary>
			/// Redirecting both standard streams is what GetStream reads and writes; redirection
			/// needs UseShellExecute false. started is inherited from Transport.
			/// </summary>
			public override void Start()
			{
				ProcessStartInfo info = new ProcessStartInfo("/usr/lib/openssh/sftp-server");
				info.UseShellExecute = false;
				info.WorkingDirectory = dir;
				info.RedirectStandardInput = info.RedirectStandardOutput = true;
				process = Process.Start(info);
				started = true;
				Starts++;
			}

			/// <summary>
			/// Closing the child's standard input signals end of input, and WaitForExit then blocks
			/// until the child has exited. Clearing process makes a second Stop skip this block.
			/// </summary>
			public override void Stop()
			{
				started = false;
				if (process != null)
				{
					process.StandardInput.Close();
					process.WaitForExit();
					process = null;
				}
			}

			public override Stream GetStream()
			{
				// Reads come from the child's standard output, and writes go to its standard
				// input.
				return new Duplex(process.StandardOutput.BaseStream, process.StandardInput.BaseStream);
			}
		}

		/// <summary>
		/// Joins a read-only and a write-only stream into one bidirectional stream; it cannot seek,
		/// and Length, Position, Seek and SetLength throw.
		/// </summary>
		private class Duplex : Stream
		{
			private readonly Stream input, output;

			public Duplex(Stream input, Stream output)
			{
				this.input = input;
				this.output = output;
			}

			public override bool CanRead { get { return true; } }
			public override bool CanWrite { get { return true; } }
			public override bool CanSeek { get { return false; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
			public override void Flush() { output.Flush(); }
			public override int Read(byte[] buffer, int offset, int count) { return input.Read(buffer, offset, count); }
			public override void Write(byte[] buffer, int offset, int count) { output.Write(buffer, offset, count); }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
		}
	}
}
