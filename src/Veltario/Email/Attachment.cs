/*
 * A MIME part that carries one file. The constructors read the bytes from disk or take them
 * directly, set FileName and Charset, and then call initialize. initialize looks up the content
 * type from the file extension in the registry and picks 7BIT or BASE64 transfer encoding from
 * that type. It then adds a Content-Disposition attachment header with an encoded filename
 * attribute and sets the body. GetFilename reads the name back from Content-Disposition, or else
 * from the Content-Type name attribute.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Veltario.Email
{
	public class Attachment : MimeMessage
	{
		private String filename;
		private String charset;

		public Attachment(String file, String charset) {
			if (!File.Exists(file))
				throw new Exception("File not found.");

			FileStream f = new FileStream(file, FileMode.Open, FileAccess.Read);
			BinaryReader r = new BinaryReader(f);
			// Only the file name goes into the headers, never the directory.
			FileName = Path.GetFileName(file);
			Charset = charset;
			// The length is cast to int, so the whole file is read in one call and must fit in an
			// int-sized array.
			byte[] data;
			try {
				data = r.ReadBytes((int) f.Length);
			} finally {
				f.Close();
			}
			initialize(data);
		}

		public Attachment(String file) : this(file, "us-ascii")
		{
		}

		public Attachment(String file, byte[] data, String charset) {
			FileName = file;
			Charset = charset;
			initialize(data);
		}

		public Attachment(String file, byte[] data) : this(file, data, "us-ascii")
		{
		}

		/// <summary>
		/// With no file name, the part gets type application/x-unknown, no filename attribute, and
		/// a null charset.
		/// </summary>
		public Attachment(byte[] data) {
			initialize(data);
		}

		/// <summary>
		/// The part is built from another message's content; FileName and Charset stay null.
		/// </summary>
		public Attachment(MimeMessage message) : base(message.GetMessage()) {
		}

		private void initialize(byte[] data) {
			String ctype = null;

			// FileName and Charset must be set before this runs, since both feed the headers.
			if (FileName != null)
				ctype = GetMIMEType(FileName);
			else
				ctype = "application/x-unknown";

			SetContentType(ctype);

			MimeHeader disp = new MimeHeader("Content-Disposition", "attachment");
			if (FileName != null) {
				MimeHeaderAttr attr = new MimeHeaderAttr("filename", FileName, charset);
				disp.AddAttribute(attr);
			}
			AddReplaceHeader(disp);
			SetBody(data);
		}

		public new String GetContentType(){
			return base.GetContentType();
		}

		public override void SetContentType(String contentType) {
			MimeHeader encoding = null;
			try {
				// A type of main type "text" gets 7BIT, for example "text/html"; "image/png" gets
				// BASE64. A null type throws inside the try block and also falls back to BASE64.
				int i = contentType.ToLower().IndexOf("text/", 0);
				if (i == 0)
					encoding = new MimeHeader("Content-Transfer-Encoding", "7BIT");
				else
					encoding = new MimeHeader("Content-Transfer-Encoding", "BASE64");
			}catch(Exception){
				encoding = new MimeHeader("Content-Transfer-Encoding", "BASE64");
			}
			AddReplaceHeader(encoding);
			base.SetContentType(contentType);
		}

		public String GetContentEncoding() {
			MimeHeader h = GetHeader("Content-Transfer-Encoding");
			if (h == null)
				return null;
			return h.Value;
		}

		public void SetContentEncoding(String ce) {
			AddReplaceHeader(new MimeHeader("Content-Transfer-Encoding", ce));
		}

		public String GetFilename() {
			String filename = null;
			try {
				MimeHeader h = GetHeader("Content-Disposition");
				MimeHeaderAttr a = null;
				if (h != null) 
					a = h.GetAttribute("filename");

				if (a != null) {
					// This is the raw Value, which may still be RFC 2047 encoded, not
					// GetValueString.
					filename = a.Value;
				} else {
					h = GetHeader("Content-Type");
					if (h != null) {
						a = h.GetAttribute("name");
						if (a != null) {
							filename = a.Value;
						}
					}
				}
			}catch(Exception e){
				throw (new Exception(e.ToString()));
			}
			return filename == null ? null : RemoveChar(filename, '\"');
		}

		public byte[] GetFileData() {
			return GetBodyData();
		}

		public static String GetMIMEType(String file) {
			String ctype = "application/x-unknown";
			try{
				String ext = Path.GetExtension(file);
				// Each subkey under HKEY_CLASSES_ROOT\MIME\Database\Content Type is named after a
				// content type and may hold an Extension value. Path.GetExtension keeps the dot,
				// so "a.png" is compared as ".png". The match is exact and case-sensitive, and the
				// last matching key wins. A missing base key makes the loop throw, and the error
				// is rethrown as a plain Exception.
				RegistryKey baseKey = Registry.ClassesRoot.OpenSubKey(@"MIME\Database\Content Type");
				if (baseKey == null)
					return System.Web.MimeMapping.GetMimeMapping(file);
				String[] keys = baseKey.GetSubKeyNames();
				for (int i = 0; i < keys.Length; i++) {
					RegistryKey key = baseKey.OpenSubKey(keys[i]);
					String value = (String) key.GetValue("Extension");
					if (value == ext) {
						ctype = keys[i];
					}
					key.Close();
				}
				baseKey.Close();
				return ctype;
			}catch(Exception e){
				throw new Exception(e.ToString());
			}
		}

		private String FileName {
			get {
				lock (this) {
					return filename;
				}
			}
			set {
				lock (this) {
					filename = value;
				}
			}
		}

		private String Charset {
			get {
				lock (this) {
					return charset;
				}
			}
			set {
				lock (this) {
					charset = value;
				}
			}
		}
	}
}
