/*
 * Holds one name=value attribute of a MIME header. An instance comes either from parsing text,
 * split at the first '=', or from a separate name and value. In that case the value is passed
 * through RFC2047Encoder with the given character set and wrapped in quotes if the result contains
 * a character from specials. GetValueString gives the decoded form, and ToString gives the header
 * text. Every member locks the instance.
 */
using System;
using System.Text;
using Veltario.Util;

namespace Veltario.Email
{
	[Serializable] 
	public class MimeHeaderAttr
	{
		/// <summary>
		/// Stores attribute name.
		/// </summary>
		protected String name;

		/// <summary>
		/// Stores attribute value.
		/// </summary>
		protected String val;

		public MimeHeaderAttr()
		{
			Name = "";
			Value = "";
		}

		public MimeHeaderAttr(String attr)
		{
			Parse(Encoding.ASCII.GetBytes(attr));
		}

		public MimeHeaderAttr(byte[] attr)
		{
			Parse(attr);
		}

		/// <summary>
		/// Creates MimeHeaderAttr with the specified name and value.
		/// </summary>
		/// <param name="name">Attribute name</param>
		/// <param name="val">Attribute value</param>
		public MimeHeaderAttr(String name, String val) : this(name, val, "us-ascii")
		{
		}

		/// <summary>
		/// Creates MimeHeaderAttr with the specified name, value and characterEncoding.
		/// </summary>
		/// <param name="name">Attribute name</param>
		/// <param name="val">Attribute value</param>
		/// <param name="characterEncoding">Character encoding</param>
		public MimeHeaderAttr(String name, String val, String characterEncoding){
			lock(this){
				Name = name.Trim();
				Value = val.Trim();
				try{
					// Value is replaced by the encoded form of the trimmed argument. Any failure
					// is rethrown as a plain Exception that carries the original text, so its type
					// is lost.
					Value = encodeValue(Value, characterEncoding);
					// The quote test looks at the trimmed argument, but the specials test looks at
					// the encoded Value. A value that already starts with '"' is never wrapped again.
					if (!val.Trim().StartsWith("\"")) {
						if (containsSpecials()) {
							Value = "\"" + Value + "\"";
						}
					}
				}catch(Exception ex){
					throw new Exception(ex.ToString());
				}
			}
		}

		private String encodeValue(String v, String characterEncoding){
			lock(this){
				return RFC2047Encoder.Encode(v, characterEncoding, 0);
			}
		}

		public void Parse(byte[] data)
		{
			lock(this){
				ByteBuffer buffer = new ByteBuffer(data);
				Parse(buffer);
			}
		}

		public void Parse(ByteBuffer buffer){
			lock(this){
				try{
					String attrStr = buffer.ToString("US-ASCII").Trim();
					// The loop body runs once; break serves only as an early exit.
					do{
						int separatorIndex = attrStr.IndexOf('=');
						String attrName = null, attrValue = null;

						if(separatorIndex == -1)
							attrName = attrStr;
						else{
							// Only the first '=' splits, so "name=a=b" gives name "name" and value
							// "a=b". Text with no '=' leaves Value null, and ToString then returns
							// just the name.
							attrName = attrStr.Substring(0, separatorIndex);
							attrValue = attrStr.Substring(separatorIndex + 1);
						}

						Name = attrName;
						Value = attrValue;

						if(Name != null)
							Name = Name.Trim();
						if(Value != null)
							Value = Value.Trim();
						break;
					}while(false);
				}catch(Exception ex){
					throw new Exception(ex.ToString());
				}
			}
		}

		/// <summary>
		/// Gets name of the attribute
		/// </summary>
		public String Name{
			get{
				lock(this){
					return name;
				}
			}
			set{
				lock(this){
					name = value;
				}
			}
		}

		/// <summary>
		/// Gets raw value, which may be encoded according to RFC2047.
		/// </summary>
		public String Value{
			get{
				lock(this){
					return val;
				}
			}
			set{
				lock(this){
					val = value;
				}
			}
		}

		public String GetValueString(){
			lock(this){
				// A "=?" marker means an encoded word. If decoding throws, the raw value is
				// returned instead. An attribute without a value gives null.
				if(val != null && val.IndexOf("=?") != -1){
          try{
            return RFC2047Encoder.Decode(val);
          }catch(Exception){
            return val;
          }
				}
				return val;
			}
		}

		override public String ToString(){
			lock(this){
				String str = "";
				do{
					if(Value == null){
						str = Name;
						break;
					}
					str = Name + "=" + Value;
					break;
				}while(false);
				return str;
			}
		}

		/// <summary>
		/// Characters that force a value to be quoted, including space and the line and tab
		/// controls.
		/// </summary>
		static char[] specials = {
			'(', ')', '<', '>',
			'@', ',', ';', ':',
			'\\', '\"', '/', '[', ']',
			'?', '=', ' ', '\t', '\r', '\n', '\f'
		};

		private bool containsSpecials(){
			bool result;
			lock(this){
				result = false;
				// Value must not be null. The inner loop stops once a match is found, but the
				// outer loop still runs to the end.
				char[] chars = Value.ToCharArray();
				for(int i = 0; i < chars.Length; i++){
					for(int j = 0; (j < specials.Length) && (!result); j++){
						if(chars[i] == specials[j])
							result = true;
					}
				}
			}
			return result;
		}
	}
}
