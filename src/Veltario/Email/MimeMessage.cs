/*
 * Parses a raw MIME message from bytes into ordered headers, a body and nested child messages, and
 * serializes that tree back to bytes. The constructor splits the header block from the body, Parse
 * folds continuation lines into MimeHeader objects, and GetMessageBody cuts a multipart body at
 * its boundary and builds each part as a new MimeMessage recursively. The headers list keeps every
 * header in order, while headerIndex maps each lowercase name to the header most recently added
 * under it. Mutators set the changed flag; GetMessage returns the original bytes unless this
 * message or any descendant has that flag set, and otherwise rebuilds the output from headers,
 * body and parts.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Veltario.Email {

[Serializable]
public class MimeMessage {
	protected static string CRLF = "\r\n";
    /// <summary>
    /// Single-byte ASCII codes compared against raw header bytes; SPACE and TAB mark a folded
    /// continuation line and COLON marks a header line in the constructor.
    /// </summary>
    protected static byte CR = 13;
    protected static byte LF = 10;
	protected static byte TAB = 9;
    protected static byte SPACE = 32;
    protected static byte COLON = 58;
    protected static byte SEMI_COLON = 59;
    protected static byte EQUALS = 61;
    protected static byte QUESTION_MARK = 63;

    /// <summary>
    /// Body given through SetBody, kept unencoded; GetMessage encodes it with the
    /// Content-Transfer-Encoding codec when writing.
    /// </summary>
    protected byte[] definedBody = null;
    /// <summary>
    /// Body as read from the input, still transfer-encoded; for a multipart message it holds only
    /// the text before the first boundary.
    /// </summary>
    protected byte[] messageBody = null;
    /// <summary>
    /// Original input bytes, which GetMessage returns as long as nothing in the tree has changed.
    /// </summary>
    protected byte[] message = null;
    protected string contentType = null;
    protected string characterEncoding = null;
    /// <summary>
    /// May hold several headers with the same name; all of them are serialized.
    /// </summary>
    protected ArrayList headers = new ArrayList();
    protected ArrayList parts = new ArrayList();
    protected Hashtable headerIndex = new Hashtable();
    /// <summary>
    /// Set by every mutator and cleared when the parsing constructor finishes; IsChanged also looks
    /// at child parts.
    /// </summary>
    protected bool changed = false;

    public MimeMessage() {
		headers = new ArrayList();
		parts = new ArrayList();
	}
    public MimeMessage(byte[] message) {
    	Message = message;

    	try {
	    	ByteBuffer buff = new ByteBuffer(Message);
	    	ByteBuffer headerb = new ByteBuffer();
	    	ByteBuffer leftover = new ByteBuffer();
	
	    	// A blank line ends the header block; index points at its first CR, so the header
	    	// excludes the blank line and the body starts 4 bytes later. For example, "A:
	    	// b\r\n\r\nhi" gives index 4, header "A: b" and body "hi".
	    	int index = buff.IndexOf(Encoding.Default.GetBytes("\r\n\r\n"));

	    	if (index != -1) {
				headerb.Append(buff.GetBuffer(0, index)); //without \r\n\r\n
				leftover.Append(buff.GetBuffer(index + 4));
	    	} else {
	    		// With no blank line, each CRLF line counts as header text while it starts with a
	    		// space or tab or contains a colon; the first line that does neither starts the
	    		// body.
	    		ByteBufferTokenizer headerTokenizer = new ByteBufferTokenizer(buff, Encoding.Default.GetBytes(CRLF), true, false);
	    		bool inBody = false;
	    		while (headerTokenizer.HasMoreElements()) {
					ByteBuffer line = (ByteBuffer) headerTokenizer.NextElement();
					if (!inBody && (line.IndexOf(SPACE) == 0 || line.IndexOf(TAB) == 0)) {
						// if this line starts with '\t' or ' ',
						// it's continue of head line.
						headerb.Append(line);
						headerb.Append(Encoding.Default.GetBytes(CRLF));
					} else if (!inBody && line.IndexOf(COLON) != -1) {
						headerb.Append(line);
						headerb.Append(Encoding.Default.GetBytes(CRLF));
					} else {
						// After the body has started, later lines stay in the body even if they
						// contain a colon.
						inBody = true;
						leftover.Append(line);		//this line is body part of message
						leftover.Append(Encoding.Default.GetBytes(CRLF));
					}
				}
	    	}

			// Headers are parsed first because GetMessageBody reads the Content-Type boundary from
			// them.
			Parse(headerb);
			GetMessageBody(leftover);
    	} catch (Exception e) {
    		// Any parse failure comes out as a plain Exception that carries the text of the
    		// original one.
    		throw new Exception(e.ToString());
    	} finally {
			// Clears the flag that AddHeader and AddPart set during parsing, so an unedited
			// message serializes to its original bytes.
			changed = false;
		}
    }

    /**
     * returns message in byte array
     *
     * @return message in byte array
     */
    public virtual byte[] GetMessage() {
		// IsChanged is recursive, so an edit to any nested part forces a rebuild here.
		if (Message != null && !IsChanged()) {
			return Message;	//there's original message and neither it nor a part changed
		}

		ByteBuffer buff = new ByteBuffer();
		for (int i = 0; i < headers.Count; i++) {
			MimeHeader header = (MimeHeader) headers[i];
			buff.Append(header.ToString(), "US-ASCII");
			buff.Append(CRLF, "US-ASCII");
		}

		// With no body set through SetBody, the parsed preamble is written unchanged and each part
		// follows a "\r\n--boundary\r\n" delimiter. For boundary "b", that is "\r\n--b\r\n"
		// followed by the bytes of the child.
		if (definedBody == null || definedBody.Length == 0) {
			buff.Append(CRLF, "US-ASCII");
			if (messageBody != null && messageBody.Length > 0) {
				buff.Append(messageBody);
			}
			for (int i = 0; i < parts.Count; ++i) {
				buff.Append(CRLF, "US-ASCII");
				buff.Append("--", "US-ASCII");
				buff.Append(GetBoundaryWithoutQuotes(), "US-ASCII");
				buff.Append(CRLF, "US-ASCII");
				MimeMessage child = (MimeMessage) parts[i];
				buff.Append(child.GetMessage());
			}
		} else {
			buff.Append(CRLF, "US-ASCII");
			string transferEncoding = GetContentTransferEncoding();
			// The set body is stored unencoded, so it is encoded here with the codec that matches
			// the Content-Transfer-Encoding header.
			Codec codec = CodecFactory.GetCodec(transferEncoding);
			if (codec != null) {
				char[] encodedContentChars = codec.Encode(definedBody);
				// uuencode output gets a CRLF before every 64th character after the first; 130
				// characters break before index 64 and index 128.
				if (transferEncoding.ToLower().Equals("uuencode")) {
					for (int i = 0; i < encodedContentChars.Length; ++i) {
						if ((i % 64 == 0) && (i > 0)) {
							// put return char after 64 columns
							buff.Append(CRLF, "US-ASCII");
						}
						buff.Append(encodedContentChars[i]);
					}
				} else {
					buff.Append(new String(encodedContentChars), "US-ASCII");
				}
			} else {
				// With no codec for the encoding, the bytes are written unchanged.
				buff.Append(definedBody);
			}

			if (parts.Count > 0) {
				buff.Append(CRLF, "US-ASCII");
			}
			for (int i = 0; i < parts.Count; ++i) {
				buff.Append(CRLF, "US-ASCII");
				buff.Append("--", "US-ASCII");
				buff.Append(GetBoundaryWithoutQuotes(), "US-ASCII");
				buff.Append(CRLF, "US-ASCII");
				MimeMessage child = (MimeMessage) parts[i];
				buff.Append(child.GetMessage());
			}
		}

		// The closing delimiter "\r\n--b--\r\n" follows the last part.
		if (parts.Count > 0) {
			buff.Append(CRLF, "US-ASCII");
			buff.Append("--", "US-ASCII");
			buff.Append(GetBoundaryWithoutQuotes(), "US-ASCII");
			buff.Append("--", "US-ASCII");
			buff.Append(CRLF, "US-ASCII");
		}
		return buff.ToByteArray();
    }


    /// <summary>
    /// True if this message or any descendant part has its changed flag set.
    /// </summary>
    private bool IsChanged() {
		for (int i = 0; i < parts.Count; ++i) {
			if (((MimeMessage) parts[i]).IsChanged()) {
				return true;
			}
		}
		return changed;
    }

    private void GetMessageBody(ByteBuffer body) {
		MimeHeader header = GetHeader("Content-Type");
		// Only a multipart Content-Type that has a boundary attribute is split; every other body
		// goes whole into messageBody.
		if ((header != null) && header.Value.ToLower().StartsWith("multipart")) {
			MimeHeaderAttr boundary = header.GetAttribute("boundary");
			if (boundary != null) {
				// The part delimiter needs CRLF on both sides; quotes around the boundary value
				// are removed.
				string bound = "\r\n--"+ RemoveChar(boundary.Value.Trim(),'"')+"\r\n";
				string endBoudary = "\r\n--"+RemoveChar(boundary.Value.Trim(), '"')+"--";
				int index = body.IndexOf(endBoudary, "US-ASCII");
				// If the closing delimiter is not found after a CRLF, it is looked for without
				// one.
				if (index == -1) {
					endBoudary = "--"+RemoveChar(boundary.Value.Trim(), '"')+"--";
					index=body.IndexOf(endBoudary, "US-ASCII");
				}
				// Cuts the body at the closing delimiter, which drops anything after it; with no
				// closing delimiter the whole buffer is kept.
				if (index != -1) {
					 	body = body.GetBuffer(0,index);//without last boundary
				} else {
						body = body.GetBuffer(0);
				}
				// A body that opens directly with "--" has no preamble, so a CRLF is put in front
				// to let the first delimiter match bound.
				if (body.StartsWith("--", "US-ASCII")) {
					ByteBuffer buff = new ByteBuffer();
					buff.Append(CRLF, "US-ASCII");
					buff.Append(body);
					body = buff;
				}

				ByteBufferTokenizer tokenizer = new ByteBufferTokenizer(body, Encoding.GetEncoding("US-ASCII").GetBytes(bound), true, false);
				ByteBuffer part = null;
				// The first token is the preamble; each later token is parsed recursively as a
				// child message.
				if (tokenizer.HasMoreElements()) {
					part = tokenizer.NextToken();
					messageBody = part.ToByteArray();
				}

				while(tokenizer.HasMoreElements()) {
					part = tokenizer.NextToken();
					MimeMessage child = new MimeMessage(part.ToByteArray());
					AddPart(child);
				}
				// Returns so the preamble in messageBody is not overwritten with the whole body.
				return;
			}
		}
		messageBody = body.ToByteArray();
    }

    /// <summary>
    /// Splits the header bytes on CRLF and joins each line that starts with a space or tab onto the
    /// line before it, then parses each joined header.
    /// </summary>
    private void Parse(ByteBuffer body) {
    	byte[] crlf = new byte[2];
		crlf[0] = CR;
		crlf[1] = LF;
		ByteBufferTokenizer tokenizer = new ByteBufferTokenizer(body, crlf, true);
		ByteBuffer line = tokenizer.NextToken();
		ByteBuffer subbuffer = new ByteBuffer();
		// A header block of one line is parsed whole and added only if MimeHeader reports it
		// valid.
		if (!tokenizer.HasMoreElements()) {
			MimeHeader head = new MimeHeader();
			head.Parse(body);
			if (head.IsValid()) {
				AddHeader(head);
			}
		}
		bool lastLine = false;
		while (tokenizer.HasMoreElements()) {
			lastLine = false;
			subbuffer.Append(line);
			line = tokenizer.NextToken();
			while (line.StartsWith(" ", "US-ASCII") || line.StartsWith("\t", "US-ASCII")) {
				subbuffer.Append(line);
				if (!tokenizer.HasMoreElements()) {
					// The last token has already been joined as a continuation, so the check below
					// must not add it a second time as a header of its own.
					lastLine = true;
					break;
				}
				line = tokenizer.NextToken();
			}
			// Blank joined lines produce no header.
			if (subbuffer.ToString().Trim().Length > 0) {
	    	    MimeHeader head = new MimeHeader();
	        	head.Parse(subbuffer);
				AddHeader(head);
			}
			subbuffer = new ByteBuffer();
			// The loop ends once the look-ahead line is the final token, so that line is parsed
			// here as its own header.
			if (!tokenizer.HasMoreElements() && !lastLine) {
				subbuffer.Append(line);
				MimeHeader head = new MimeHeader();
				head.Parse(subbuffer);
				AddHeader(head);
			}
		}
    }

    /// <summary>
    /// Copies every character except ch; RemoveChar("\"abc\"", '"') gives "abc".
    /// </summary>
    public static string RemoveChar(string a, char ch) {
		int iLength = a.Length;
		StringBuilder sb = new StringBuilder();
		for (int i =0; i < iLength; i++) {
			char nextChar = char.Parse(a.Substring(i,1));
			if (nextChar != ch) sb.Append(nextChar);
		}
		return sb.ToString();
	}

    public virtual void SetContentType(string contentType) {
		lock (this) {
			ContentType = contentType;
		}
		// Replaces the Content-Type header in place, or appends it if there is none.
		MimeHeader header = new MimeHeader("Content-Type", contentType);
		AddReplaceHeader(header);
    }

    public virtual string GetContentType() {
		return contentType;
    }

    /// <summary>
    /// Null when the message has no Content-Transfer-Encoding header.
    /// </summary>
    public string GetContentTransferEncoding() {
    	string transferEncoding = null;
    	MimeHeader cte = GetHeader("Content-Transfer-Encoding");
    	if (cte != null) {
			transferEncoding = cte.Value;
		}
		return transferEncoding;
    }

    /// <summary>
    /// Encodes with the platform default encoding and, unlike the overload with a character set,
    /// leaves Content-Type unchanged.
    /// </summary>
    public void SetBody(string body) {
		lock (this) {
			SetBody(Encoding.Default.GetBytes(body));
		}
    }

    public void SetBody(string body, string characterSet) {
		lock (this) {
	    	changed = true;
        	try {
				// A null character set means us-ascii; an unknown name is rethrown with that name
				// in the message.
				definedBody = Encoding.GetEncoding(characterSet == null ? "us-ascii" : characterSet).GetBytes(body);
				messageBody = null;
			} catch (Exception e) {
				throw new Exception("character encoding " + characterSet + " not supported", e);
			}
			MimeHeader header = GetHeader("Content-Type");
			// A message without Content-Type gets text/plain; the charset attribute is added only
			// for text types.
			if (header == null) {
				header = new MimeHeader("Content-Type", "text/plain");
			}
			if (header.Value.ToLower().StartsWith("text")) {
				if (characterSet == null) {
					header.AddAttribute(new MimeHeaderAttr("charset", "us-ascii"));
				} else {
					header.AddAttribute(new MimeHeaderAttr("charset", characterSet));
				}
			}
			AddReplaceHeader(header);
		}
    }

    /// <summary>
    /// Clearing messageBody makes GetBodyData, GetRawBodyData and GetMessage use definedBody.
    /// </summary>
    public void SetBody(byte[] contents) {
		lock (this) {
			changed = true;
			definedBody = contents;
			messageBody = null;
		}
    }

    /// <summary>
    /// Reads in 1024-byte chunks until ReadBytes returns an empty array at the end of the stream;
    /// the stream is not closed here.
    /// </summary>
    public void SetBody(FileStream fin) {
		lock (this) {
			BinaryReader binary = new BinaryReader(fin);
			MemoryStream bos = new MemoryStream();
			byte[] bytes = null;
			while ((bytes = binary.ReadBytes(1024)).Length > 0) bos.Write(bytes, 0, bytes.Length);
			SetBody(bos.ToArray());
		}
    }

    /// <summary>
    /// The loop runs at most once; the result is null when the header is missing.
    /// </summary>
    public string GetHeaderValue(string name) {
    	string val = null;
    	MimeHeader header = GetHeader(name);
    	while (header != null) {
			val = header.Value;
			break;
		}
		return val;
	}

    /**
     * returns MIME header which specified.
     *
     * @return Mime header.
     */
    public MimeHeader GetHeader(string name) {
		// Matched by lowercase name; returns the header most recently added under that name.
		MimeHeader retHeader = (MimeHeader)headerIndex[name.ToLower()];
		if (retHeader == null) {
            ICollection headerKeys = headerIndex.Keys;
            IEnumerator headerIterator = headerKeys.GetEnumerator();
			for (int i = 0; headerIterator.MoveNext(); i++) {
				string header = (string)headerIterator.Current;
				if ( header == name.ToLower() ) {
					retHeader = (MimeHeader)headerIndex[header];
					break;
				}
			}
		}

		return retHeader;
    }

    /// <summary>
    /// Decodes the body with the charset attribute of Content-Type, or iso-8859-1 when there is
    /// none.
    /// </summary>
    public virtual string GetBody() {
		string body = null;
		byte[] messageBody = null;

		try {
			string charEncoding = null;
			MimeHeader header = GetHeader("Content-Type");
			if (header != null) {
				MimeHeaderAttr charset = header.GetAttribute("charset");
				if (charset != null) {
					charEncoding = charset.GetValueString();
				}
			}
			if (charEncoding == null) {
				charEncoding = "iso-8859-1";
			}
			messageBody = GetBodyData();
			if (messageBody != null) {
				body = Encoding.GetEncoding(charEncoding).GetString(messageBody);
			}
		} catch (Exception) {
			// a body that could not be decoded is given as it came
			body = Encoding.Default.GetString(messageBody != null ? messageBody : GetRawBodyData());
		}
		// A missing body gives an empty string.
		while (body == null) {
			body = "";
			break;
		}


		return body;
    }

    /**
     * This method returns body contents data with decoded by specified
     * Content-Transfer-Encoding.<br>
     * If MIME message doesn't have Content-Transfer-Encoding header, this
     * method returns body data same as GetRawBodyData.
     *
     * @return body contents.
     */
    public byte[] GetBodyData() {
		// A parsed body is read as US-ASCII characters and decoded by the transfer-encoding codec;
		// a set body is returned as it is, since it is stored unencoded.
		byte[] bodyData = null;
	   	try {
			if (messageBody != null) {
				Codec codec = null;
				MimeHeader header = GetHeader("Content-Transfer-Encoding");
				if (header != null) {
					codec = CodecFactory.GetCodec(header.Value);
				}
				if (codec != null) {
					char[] messageBodyChars = Encoding.GetEncoding("US-ASCII").GetChars(messageBody);
					bodyData = codec.Decode(messageBodyChars);
				} else {
			   		bodyData = messageBody;
			   	}
			} else {
				bodyData = definedBody;
			}
		} catch (Exception e) {
			throw new Exception(e.ToString());
		}
		return bodyData;
   }

   /**
    * returns raw body data.
    * The caller must be aware of the Content-Transfer-Encoding of the
    * body and handle it accordingly.
    *
    * @return raw body data in byte array.
    */
   public byte[] GetRawBodyData() {
		// Prefers the parsed body and falls back to the set body, with no decoding.
		byte[] rawBodyData = null;
		if (messageBody != null) {
			rawBodyData = messageBody;
		} else {
			rawBodyData = definedBody;
		}
		return rawBodyData;
   }

   /**
    * returns boundary of multipart message.
    *
    * @return null if this message isn't multipart.
    */
   public string GetBoundary() {
		// Trimmed, but any quotes are kept.
		string boundaryValue = null;
		MimeHeader header = GetHeader("Content-Type");
		if (header != null) {
			MimeHeaderAttr boundary = header.GetAttribute("boundary");
			while (boundary != null) {
				boundaryValue = boundary.GetValueString().Trim();
				break;
			}
		}
		return boundaryValue;
   }

   /**
    * returns boundary of multipart message without quotes.
    *
    */
   public string GetBoundaryWithoutQuotes() {
		// Quotes are removed but the value is not trimmed; GetMessage uses this form for its
		// delimiters.
		string boundaryValue = null;
		MimeHeader header = GetHeader("Content-Type");

		if(header != null) {
			MimeHeaderAttr boundary = header.GetAttribute("boundary");

		    if(boundary != null)
				boundaryValue = boundary.GetValueString().Replace("\"","");
        }
		return boundaryValue;
	}

    /// <summary>
    /// Gives a seven-digit number from 1000000 to 1999999.
    /// </summary>
    private string GenerateRandom() {
        Random r = new Random();
        return r.Next(1000000, 2000000).ToString();
    }

    /**
     * This method adds message object to part list for MIME mulptipart
     * message.
     * <p>
     * if this message doesn't have a boundary parameter in Content-Type
     * header, a generated boundary is added.
     *
     * @param message part of this message.
     */
    public void AddPart(MimeMessage message) {
		// If there is no boundary yet, one such as "___BoUnDaRy_1234567.1765432" is added; an
		// existing multipart header keeps its subtype, and any other Content-Type is replaced with
		// multipart/mixed.
		lock (this) {
			string boundary = null;
			changed = true;
			parts.Add(message);
			if (GetBoundary() == null) {
				boundary = "___BoUnDaRy_" + GenerateRandom() + "." + GenerateRandom();
				MimeHeader header = GetHeader("Content-Type");
				MimeHeader newHeader = new MimeHeader("Content-Type", "multipart/mixed");
				if (header != null) {
					if (header.Value.StartsWith("multipart")) {
						newHeader = header;
					}
				}
				MimeHeaderAttr boundaryAttr = new MimeHeaderAttr("boundary", boundary);
				newHeader.AddAttribute(boundaryAttr);
				AddReplaceHeader(newHeader);
				contentType = "multipart/mixed";
			}
			// With no transfer encoding left on the container, GetMessage and GetBodyData apply no
			// codec to it.
			RemoveHeader("Content-Transfer-Encoding");
		}
	}

    /**
     * returns the iterater of message parts.
	 *
     * @return the iterater of message parts.
	 */
	public IEnumerator GetParts() {
		return parts.GetEnumerator();
	}

    /**
	 * This method removes part at index
	 */
	public void RemovePart(int index) {
		// An index out of range is ignored, but the message still counts as changed.
		lock (this) {
			changed = true;
			if (index >= 0 && index < parts.Count) {
				parts.RemoveAt(index);
			}
		}
	}

    /**
	 * This method removes all parts.
	 */
	public void RemoveParts() {
		lock (this) {
			changed = true;
			parts.Clear();
		}
    }

    /**
	 * This method adds header in header list.
	 *
	 * @param header the header to add.
	 */
	public void AddHeader(MimeHeader header) {
		// Appends even when the name already exists, so duplicates are serialized; the index then
		// points at the newest one, and a Content-Type value is also stored in ContentType.
		lock (this) {
			changed = true;
			string lowerCaseName = header.Name.ToLower();
			switch (lowerCaseName) {
				case "content-type":
					ContentType = header.Value;
					break;
			}
			if (headerIndex.Contains(lowerCaseName)) {
				headerIndex.Remove(lowerCaseName);
			}
			headers.Add(header);
			headerIndex.Add(lowerCaseName, header);
		}
    }

    /**
	 * This method adds Mime header in header list. If there's a header with
	 * same name, this method replaces old header with new header. if there is
	 * no existing header with specified name, this method has
	 * same functionarity as AddHeader method.
	 */
	public void AddReplaceHeader(MimeHeader header) {
		// Replaces the first header with the same name at its position; any later duplicates stay
		// in the list.
		lock (this) {
			changed = true;
			string name = header.Name.ToLower();

	    	int headerIndex = FindHeader(name);
			if (headerIndex == -1) {
				AddHeader(header);
			} else {
				headers.RemoveAt(headerIndex);
				headers.Insert(headerIndex, header);
			}
			if (this.headerIndex.Contains(name)) {
				this.headerIndex.Remove(name);
			}
			this.headerIndex.Add(name, header);
		}
    }

    public void AddReplaceHeader(string name, string val) {
		lock (this) {
	   		MimeHeader header = new MimeHeader(name, val);
	   		AddReplaceHeader(header);
		}
    }

    /**
	 * This method finds header by header name.
	 */
	private int FindHeader(string headerName) {
		int retIndex = -1;
		int i = 0;
		for (int count = headers.Count; i < count; i++) {
            MimeHeader header = (MimeHeader) headers[i];
			if (header.Name.ToLower() == headerName.ToLower()) {
				retIndex = i;
				break;
			}
		}
		return retIndex;
	}

    /// <summary>
    /// Name and value are trimmed before the header is stored.
    /// </summary>
    public void AddHeader(string name, string val) {
		AddHeader(new MimeHeader(name.Trim(), val.Trim()));
    }

    /**
     * This method removes headers specified.
     *
     * @param name name of header to remove.
     */
    public void RemoveHeader(string name) {
		// Removes every header with this name regardless of case, but only if the index knows the
		// name; otherwise the changed flag is left as it was.
		if (headerIndex.ContainsKey(name.ToLower())) {
			changed = true;
			ArrayList removeList = new ArrayList();
			for (int i = 0; i < headers.Count; ++i) {
				MimeHeader header = (MimeHeader) headers[i];
				if (header.Name.ToLower() == name.ToLower()) {
					removeList.Add(header);
				}
			}
			for (int i = 0; i < removeList.Count; ++i) {
				headers.Remove(removeList[i]);
			}
			headerIndex.Remove(name.ToLower());
		}
    }

    /**
	 * This method returns iterator of mime headers.
	 *
     * @return iterator of Mime headers.
	 */
	public IEnumerator GetHeaders() {
		return headers.GetEnumerator();
	}

    /// <summary>
    /// Collects all headers with this name, case-insensitively, in their original order.
    /// </summary>
    public IEnumerator GetHeaders(string name) {
		ArrayList subheaders = new ArrayList();
		for (int i = 0; i < headers.Count; ++i) {
			MimeHeader header = (MimeHeader) headers[i];
			if (header.Name.ToLower() == name.ToLower()) {
				subheaders.Add(header);
			}
		}
		return subheaders.GetEnumerator();
    }

    /**
	 * This method returns specified MIME message part
	 */
	public MimeMessage GetPart(int index) {
		// A bad index throws ArgumentOutOfRangeException from ArrayList.
		return (MimeMessage)parts[index];
	}

   	/**
     * returns Message. in MIME message.
     *
     * @return Message in MIME message.
     */
	public byte[] Message {
   		// Holds the bytes the parsing constructor was given.
   		get {
			return message;
		}
   		set {
			this.message = value;
		}
    }

    /**
     * returns ContentType header in MIME message.
     *
     * @return ContentType header in MIME message.
     */
	public string ContentType {
		// Cached Content-Type value kept in step by AddHeader, SetContentType and AddPart; setting
		// it directly does not change the header.
		get {
			return contentType;
		}
		set {
			this.contentType = value;
		}
    }
}

}
