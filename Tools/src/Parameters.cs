/*
 * Loads parameter definitions from a file holding XML that was gzip-compressed and then
 * Rijndael-encrypted. It builds a tree of groups, structs, items, enums and consts, and turns the
 * expression text in element bodies and attributes into value and function trees. Encrypt writes
 * the layout that Load reads: a length header followed by the ciphertext. Load works in two
 * passes. It first builds every DEFINES, GROUP and ACCESS object, and then walks the objects again
 * with ReadPMGroup, ReadConst and ReadPM, so an expression can refer to any object in the file.
 * The parsing tables exist only between PrepareLoad and FreeLoadVars, and GetGroup, GetParameter
 * and GetAccessRights query the finished tree afterwards.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Tools
{
	public class Parameters : IParameter {
		/// <summary>
		/// Every pattern is anchored with \A and is matched against the text still to be read
		/// (Value.Remove(0, pos)), so a successful match always has Index 0 and its length is the
		/// number of characters to consume.
		/// </summary>
		private class RegMatch {
			Regex m_function = null;
			Regex m_var = null;
			Regex m_const = null;
			Regex m_enum = null;
			Regex m_double = null;
			Regex m_int = null;
			Regex m_hex = null;
			Regex m_operator = null;

			public RegMatch() {
				m_function = new Regex(@"\A\w*\(", RegexOptions.Compiled | RegexOptions.IgnoreCase);
				// Matches '@' followed by a dotted path of at most eight word runs, such as
				// "@a.b.c".
				m_var = new Regex(@"\A\@(\w*[\.]?\w*[\.]?\w*[\.]?\w*[\.]?\w*[\.]?\w*[\.]?\w*[\.]?\w*)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
				m_const = new Regex(@"\A\$\w*", RegexOptions.Compiled | RegexOptions.IgnoreCase);
				// The trailing '[' separates "$name[" (enum indexing) from a plain "$name" const,
				// which is why ReadValue tries Enum before Const.
				m_enum = new Regex(@"\A\$\w*\[", RegexOptions.Compiled | RegexOptions.IgnoreCase);
				// Requires at least one dot, so "12" fails here and falls through to Int, while
				// "-0.5" and "3." match.
				m_double = new Regex(@"\A\-?\d*\.+\d*", RegexOptions.Compiled | RegexOptions.IgnoreCase);
				m_int = new Regex(@"\A\-?\d{1,}", RegexOptions.Compiled | RegexOptions.IgnoreCase);
				// Hex is tried before Int in ReadValue; otherwise "0x1F" would be read as the
				// integer 0, with "x1F" left unconsumed.
				m_hex = new Regex(@"\A0x[0-9a-fA-F]+", RegexOptions.Compiled | RegexOptions.IgnoreCase);
				// Only single-character binary operators are recognised; each one is mapped to a
				// FuncType through m_Operators.
				m_operator = new Regex(@"\A[\+\-\*\/\%\^]", RegexOptions.Compiled | RegexOptions.IgnoreCase);
			}

			public Regex Function {
				get {
					return m_function;
				}
			}

			public Regex Var {
				get {
					return m_var;
				}
			}

			public Regex Const {
				get {
					return m_const;
				}
			}

			public Regex Enum {
				get {
					return m_enum;
				}
			}

			public Regex Double {
				get {
					return m_double;
				}
			}

			public Regex Int {
				get {
					return m_int;
				}
			}

			public Regex Hex {
				get {
					return m_hex;
				}
			}

			public Regex Operator {
				get {
					return m_operator;
				}
			}

		}
		/// <summary>
		/// object definitions
		/// </summary>
		IValue m_ParameterDefinitions;
		/// <summary>
		/// Maps an access class name (upper-cased) to a table from parameter name to Access.
		/// GetAccessRights looks classes up by the decimal bit index, so the class for bit 3 must
		/// be named "3".
		/// </summary>
		Dictionary<string, Dictionary<string, Access>> m_AccessGroups;
		/// <summary>
		/// default read access rights
		/// </summary>
		bool m_DefaultReadAccess;
		/// <summary>
		/// default write access rights
		/// </summary>
		bool m_DefaultWriteAccess;
		/// <summary>
		/// default log access rights
		/// </summary>
		bool m_DefaultLogAccess;
		/// <summary>
		/// default display access rights
		/// </summary>
		bool m_DefaultDisplayAccess;
		/// <summary>
		/// default configure access rights
		/// </summary>
		bool m_DefaultConfigureAccess;
		/// <summary>
		/// Default plot access; together with the other defaults it forms the starting value in
		/// GetAccessRights.
		/// </summary>
		bool m_DefaultPlotAccess;

		/// <summary>
		/// Name of the top-level object that GetInitSection returns.
		/// </summary>
		private const string m_initGroupName = "initialize";
		/// <summary>
		/// This field and the two tables below are created by PrepareLoad and set back to null by
		/// FreeLoadVars, so ReadOperator and ReadValue work only inside Load.
		/// </summary>
		RegMatch m_RegMatch = null;
		Dictionary<string, FuncType> m_Operators = null;
		Dictionary<string, FuncType> m_Func = null;
		/// <summary>
		/// Fixed IV shared by Encrypt and Load; a file decrypts only when both use the same IV and
		/// key.
		/// </summary>
		byte[] m_IV = {30, 245, 1, 34, 56, 17, 189, 200, 30, 245, 1, 34, 56, 17, 189, 200};

		/// <summary>
		/// Constructor init.
		/// </summary>
		public Parameters() {
		}

		/// <summary>
		/// object definitions;
		/// </summary>
		public IValue Parameter {
			// Stays null until Load has read a GROUP section.
			get {
				return m_ParameterDefinitions;
			}
		}

		/// <summary>
		/// Starts from the default rights and ORs in the entry for parameterName from each access
		/// class whose bit is set in accessRights. Rights can only be added, never taken away. For
		/// example, accessRights = 5 (binary 101) consults classes "0" and "2".
		/// </summary>
		public Access GetAccessRights(String parameterName, int accessRights) {
			Access a;
			Access result = new Access(m_DefaultReadAccess, m_DefaultWriteAccess, m_DefaultLogAccess, m_DefaultDisplayAccess, m_DefaultConfigureAccess, m_DefaultPlotAccess);
			if(m_AccessGroups != null) {
				Dictionary<string, Access> g;
				// The loop ends once every set bit has been shifted out; i is the current bit
				// position.
				for(int i = 0; (accessRights != 0); i++) {
					if(((accessRights & 1) != 0) && m_AccessGroups.TryGetValue(i.ToString(), out g) && g.TryGetValue(parameterName, out a)) {
						result.Read = (result.Read || a.Read);
						result.Write = (result.Write || a.Write);
						result.Display = (result.Display || a.Display);
						result.Log = (result.Log || a.Log);
						result.Configure = (result.Configure || a.Configure);
						result.Plot = (result.Plot || a.Plot);
					}
					// The unsigned shift lets a mask with bit 31 set still reach zero instead of
					// sign-extending forever; -1 takes 32 iterations.
					accessRights = (int) ((uint) accessRights >> 1);
				}
			}
			return result;
		}

		/// <param name="ParamName">Param Name</param>
		/// <returns>IValue</returns>
		public IValue GetGroup(String ParamName) {
			// The first segment is skipped (i starts at 1), so "root.a.b" walks from the root into
			// "a" and then "b". The walk stops at the first segment that is missing or not a
			// PMGROUP and returns the deepest group reached.
			string[] tmp = ParamName.Trim().Split(new char[] { '.' }, 100);
			IValue g = m_ParameterDefinitions;
			for(int i = 1; (i < tmp.Length); i++) {
				IValue a;
				if(g.Attributes.Items.TryGetValue(tmp[i], out a) && (a.Type == ObjType.PMGROUP)) {
					g = a;
				}
				else {
					break;
				}
			}
			return g;
		}

		/// <summary>
		/// Encrypt File to File
		/// </summary>
		public void Encrypt(string FileName, string destination, byte[] RijndaelKey) {
			// Reads the whole source file, gzip-compresses it in memory, encrypts it with
			// RijndaelKey and m_IV, and writes the length header followed by the ciphertext to
			// destination.
			RijndaelManaged Crypt = new RijndaelManaged();
			byte[] data;
			int rd;
			FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			data = new byte[fs.Length];
			rd = fs.Read(data, 0, data.Length);
			if(rd != data.Length) {
				fs.Close();
				throw (new Exception("Test Failed: Unable to read data from file"));
			}
			fs.Close();

			// now compress the data into a memory stream...
			MemoryStream zipsink = new MemoryStream();
			// leaveOpen is true so that closing zipstm, which flushes the last gzip block, does
			// not close zipsink before its bytes are read.
			GZipStream zipstm = new GZipStream(zipsink, CompressionMode.Compress, true);
			zipstm.Write(data, 0, data.Length);
			zipstm.Close();
			// now that we have the zipped data, we can crypt it...

			MemoryStream streamOut = new MemoryStream();
			FileStream encryptOut = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.Read);
			ICryptoTransform Encryptor = Crypt.CreateEncryptor(RijndaelKey, m_IV);
			CryptoStream crStream = new CryptoStream(streamOut, Encryptor, CryptoStreamMode.Write);
			// GetBuffer can be larger than the data written, so Length limits the write to the
			// compressed bytes.
			crStream.Write(zipsink.GetBuffer(), 0, (int) zipsink.Length);
			// FlushFinalBlock writes the padded last block, so streamOut holds the complete
			// ciphertext before its length goes into the header.
			crStream.FlushFinalBlock();

			// A length under 65535 is written as a 2-byte ushort. Otherwise the marker 65535 is
			// written, followed by a 4-byte uint; for example, 70000 bytes gives FF FF and then
			// four length bytes. Byte order is that of BitConverter.
			if(streamOut.Length < 65535) {
				encryptOut.Write(BitConverter.GetBytes((ushort) streamOut.Length), 0, 2);
			}
			else {
				encryptOut.Write(BitConverter.GetBytes((ushort) 65535), 0, 2);
				encryptOut.Write(BitConverter.GetBytes((uint) streamOut.Length), 0, 4);
			}
			encryptOut.Write(streamOut.GetBuffer(), 0, (int) streamOut.Length);
			// Final cleanup
			crStream.Dispose();
			encryptOut.Flush();
			encryptOut.Close();
			crStream.Close();
			crStream.Dispose();
		}

		/// <summary>
		/// Load file with parameter definitions
		/// </summary>
		public void Load(string FileName, byte[] Key) {
			// Reverses Encrypt (skip header, decrypt, decompress), parses the XML, builds the
			// object tree, and then parses every expression.
			FileStream fileStream = null;
			CryptoStream cryptoStream = null;
			GZipStream zipStream = null;
			StreamReader reader = null;
			try {
				Dictionary<string, IValue> Defines = new Dictionary<string, IValue>();
				XmlDocument doc = new XmlDocument();
				// With a null XmlResolver, external DTDs and entities are not fetched while the
				// document loads.
				doc.XmlResolver = null;
				fileStream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
				Rijndael alg = Rijndael.Create();
				// Building the chain file → decrypt → gunzip → reader reads nothing yet, so the
				// header can still be read straight from fileStream below.
				cryptoStream = new CryptoStream(fileStream, alg.CreateDecryptor(Key, m_IV), CryptoStreamMode.Read);
				zipStream = new GZipStream(cryptoStream, CompressionMode.Decompress);
				reader = new StreamReader(zipStream);
				byte[] buf = new byte[2];
				// The header must be consumed from the raw stream before the reader pulls data, so
				// that decryption starts at the first ciphertext byte.
				int cnt = fileStream.Read(buf, 0, buf.Length);
				if(cnt < 2) {
					throw (new Exception("Invalid file"));
				}
				// The 0xFFFF marker means a 4-byte length follows; it is skipped, and its value is
				// not used.
				if((buf[0] == 0xff) && (buf[1] == 0xff)) {
					fileStream.Seek(4, SeekOrigin.Current);
				}
				m_ParameterDefinitions = null;
				// PrepareLoad must run before any expression is parsed; the finally block calls
				// FreeLoadVars even when loading fails.
				PrepareLoad();
				doc.Load(reader);
				reader.Close();
				XmlNode node = null;
				// Only the first ECC element is used, and its child elements are the sections.
				XmlNodeList list = doc.GetElementsByTagName("ECC");
				if(list.Count > 0) {
					node = list[0].FirstChild;
				}
				if(node == null) {
					throw (new Exception("Root node \"ECC\" not found."));
				}
				try {
					do {
						if(node is XmlElement) {
							// Section names are case-insensitive and unknown elements are ignored.
							// A second GROUP or ACCESS section replaces the first, while DEFINES
							// sections add to the same dictionary.
							switch(node.Name.ToUpper()) {
							case "DEFINES":
								ReadDefines(node.FirstChild, Defines);
								break;
							case "GROUP":
								m_ParameterDefinitions = new PMGroup("");
								// "@THIS" keeps the source XmlNode so that ReadPM can later read
								// its body text and attributes.
								m_ParameterDefinitions.Attributes.Attr["@THIS"] = (new ItemValue("@THIS", node));
								ReadGroups("", m_ParameterDefinitions, node.FirstChild);
								break;
							case "ACCESS":
								m_AccessGroups = new Dictionary<string, Dictionary<string, Access>>();
								ReadAccess(node.FirstChild, m_AccessGroups);
								break;
							}
						}
						node = node.NextSibling;
					} while(node != null);
				}
				catch(Exception e) {
					if(node != null && node.OuterXml != null) {
						// Wraps the error with the first 80 characters of the failing section's
						// XML for context.
						throw (new Exception(node.OuterXml.Substring(0, Math.Min(80, node.OuterXml.Length)), e));
					}
					throw (e);
				}
				// Second pass: expressions in the group tree, then those in the defines, then the
				// root's own attributes. Every object already exists at this point, so @var and
				// $const references resolve no matter where they appear in the file.
				ReadPMGroup(m_ParameterDefinitions, Defines);
				ReadConst(Defines);
				ReadPM(m_ParameterDefinitions, Defines);
			}
			finally {
				FreeLoadVars();
				if(fileStream != null) {
					fileStream.Close();
				}
			}
		}

		/// <summary>
		/// Returns the object named "initialize" under the root group.
		/// </summary>
		public IValue GetInitSection() {
			return (m_ParameterDefinitions.Attributes.Object(m_initGroupName));
		}

		/// <summary>
		/// Each CLASS child becomes an access class keyed by its upper-cased name, filled from its
		/// children by ReadVariables; nodes of other names are skipped.
		/// </summary>
		private void ReadAccess(XmlNode Node, Dictionary<string, Dictionary<string, Access>> accessGroups) {
			if(Node != null) {
				try {
					do {
						switch(Node.Name.ToUpper()) {
						case "CLASS":
							XmlAttribute attr = Node.Attributes["name"];
							if(attr != null) {
								if(accessGroups.ContainsKey(attr.Value)) {
									throw new Exception(String.Format("Enum name is already defined in the DEFINES section: {0}", attr.Value));
								}
								Dictionary<string, Access> accessGroupList = new Dictionary<string, Access>();
								accessGroups[attr.Value.ToUpper()] = accessGroupList;
								ReadVariables(accessGroupList, Node.FirstChild);
							}
							else {
								throw (new Exception("ENTRY name=\"XXX\" expected."));
							}
							break;
						}
						Node = Node.NextSibling;
					}
					while(Node != null);
				}
				catch(Exception e) {
					if(Node != null) {
						throw new Exception(Node.OuterXml.Substring(0, Math.Min(80, Node.OuterXml.Length)), e);
					}
					throw (e);
				}
			}
		}

		/// <summary>
		/// Each ITEM or PM child with a non-empty name maps to an Access built from its "access"
		/// attribute; without that attribute, Access("") is used.
		/// </summary>
		private void ReadVariables(Dictionary<string, Access> Member, XmlNode Node) {
			if(Node != null) {
				try {
					do {
						if(Node is XmlElement) {
							switch(Node.Name.ToUpper()) {
							case "ITEM":
							case "PM":
								XmlAttribute attr = Node.Attributes["name"];
								if(attr != null && !String.IsNullOrEmpty(attr.Value)) {
									if(Member.ContainsKey(attr.Value)) {
										throw new Exception(String.Format("PM/ITEM name={0} is already defined in group.", attr.Value, attr.Value));
									}
									string access = "";
									XmlAttribute acess = Node.Attributes["access"];
									if(acess != null) {
										access = acess.Value;
										if(access == null) {
											throw (new Exception("PM/ITEM name=xxx access=\"RW\""));
										}
									}
									Member[attr.Value] = new Access(access);
								}
								else {
									throw (new Exception("Parameter name expected."));
								}
								break;
							}
						}
						Node = Node.NextSibling;
					}
					while(Node != null);
				}
				catch(Exception e) {
					if(Node != null && Node.OuterXml.Length != 0) {
						// The full outer XML of the failing node is attached, not truncated as in
						// the other readers.
						throw (new Exception(Node.OuterXml, e));
					}
					throw (e);
				}
			}
		}

		/// <summary>
		/// ENUM creates an ItemEnum whose children are read like group items, and CONST creates a
		/// PM. Keys are upper-cased so that GetConst and GetEnum, which upper-case their lookups,
		/// are case-insensitive.
		/// </summary>
		private void ReadDefines(XmlNode Node, Dictionary<string, IValue> Defines) {
			if(Node != null) {
				try {
					do {
						if(Node is XmlElement) {
							switch(Node.Name.ToUpper()) {
							case "ENUM":
								XmlAttribute attr = Node.Attributes["name"];
								if(attr != null) {
									if(Defines.ContainsKey(attr.Value)) {
										throw new Exception(string.Format("Enum name is already defined in the DEFINES section: {0}", attr.Value));
									}
									else {
										IValue e = new ItemEnum(attr.Value);
										e.Attributes.Attr["@THIS"] = (new ItemValue("@THIS", Node));
										Defines[attr.Value.ToUpper()] = e;
										// Enum members get the enum name as a prefix, so member
										// "Red" of ENUM "Color" becomes PM "Color.Red".
										ReadGroups(attr.Value, e, Node.FirstChild);
									}
								}
								else {
									throw (new Exception("ENUM name=\"XXX\" expected."));
								}
								break;
							case "CONST":
								XmlAttribute attr1 = Node.Attributes["name"];
								if(attr1 != null) {
									if(Defines.ContainsKey(attr1.Value)) {
										throw new Exception(string.Format("Const name is already defined in the DEFINES section: {0}", attr1.Value));
									}
									else {
										PM p = new PM(attr1.Value);
										p.Attributes.Attr["@THIS"] = (new ItemValue("@THIS", Node));
										Defines[attr1.Value.ToUpper()] = p;
									}
								}
								else {
									throw (new Exception("DEFINE name=\"XXX\" expected."));
								}
								break;
							}
						}
						Node = Node.NextSibling;
					}
					while(Node != null);
				}
				catch(Exception e) {
					if(Node != null) {
						throw new Exception(Node.OuterXml.Substring(0, Math.Min(80, Node.OuterXml.Length)), e);
					}
					throw (e);
				}
			}
		}

		/// <summary>
		/// Prepare before load; To avoid garbage collections.
		/// </summary>
		private void PrepareLoad() {
			// Function keys include "(" because the Function regex match ends with the opening
			// parenthesis and ReadValue upper-cases it before lookup; for example "sin(" becomes
			// "SIN(".
			this.m_RegMatch = new RegMatch();
			this.m_Operators = new Dictionary<string, FuncType>();
			this.m_Func = new Dictionary<string, FuncType>();
			this.m_Operators.Add("+", FuncType.ADD);
			this.m_Operators.Add("-", FuncType.SUB);
			this.m_Operators.Add("*", FuncType.MUL);
			this.m_Operators.Add("^", FuncType.POW);
			this.m_Operators.Add("/", FuncType.DIV);
			this.m_Operators.Add("%", FuncType.MOD);
			this.m_Func.Add("EQU(", FuncType.EQU);
			this.m_Func.Add("NOTEQU(", FuncType.NOTEQU);
			this.m_Func.Add("LESS(", FuncType.LESS);
			this.m_Func.Add("GREATER(", FuncType.GREATER);
			this.m_Func.Add("COS(", FuncType.COS);
			this.m_Func.Add("SIN(", FuncType.SIN);
			this.m_Func.Add("TAN(", FuncType.TAN);
			this.m_Func.Add("ARCCOS(", FuncType.ARCCOS);
			this.m_Func.Add("ARCSIN(", FuncType.ARCSIN);
			this.m_Func.Add("ARCTAN(", FuncType.ARCTAN);
			this.m_Func.Add("EXP(", FuncType.EXP);
			this.m_Func.Add("LOG(", FuncType.LOG);
			this.m_Func.Add("LN(", FuncType.LN);
			this.m_Func.Add("LOG10(", FuncType.LOG10);
			this.m_Func.Add("PI(", FuncType.PI);
			this.m_Func.Add("E(", FuncType.E);
			this.m_Func.Add("ABS(", FuncType.ABS);
			this.m_Func.Add("SQRT(", FuncType.SQRT);
			this.m_Func.Add("MIN(", FuncType.MIN);
			this.m_Func.Add("MAX(", FuncType.MAX);
			this.m_Func.Add("XOR(", FuncType.XOR);
			this.m_Func.Add("AND(", FuncType.AND);
			this.m_Func.Add("OR(", FuncType.OR);
			this.m_Func.Add("SECOND(", FuncType.SECOND);
			this.m_Func.Add("MINUTE(", FuncType.MINUTE);
			this.m_Func.Add("HOUR(", FuncType.HOUR);
			this.m_Func.Add("DAY(", FuncType.DAY);
			this.m_Func.Add("MONTH(", FuncType.MONTH);
			this.m_Func.Add("YEAR(", FuncType.YEAR);
			this.m_Func.Add("UTC_SECOND(", FuncType.UTC_SECOND);
			this.m_Func.Add("UTC_MINUTE(", FuncType.UTC_MINUTE);
			this.m_Func.Add("UTC_HOUR(", FuncType.UTC_HOUR);
			this.m_Func.Add("UTC_DAY(", FuncType.UTC_DAY);
			this.m_Func.Add("UTC_MONTH(", FuncType.UTC_MONTH);
			this.m_Func.Add("UTC_YEAR(", FuncType.UTC_YEAR);
			// Some keys differ from their FuncType names: LEFT( and RIGHT( map to the shift types
			// and CNVT( maps to TEMP.
			this.m_Func.Add("LEFT(", FuncType.SHIFTLEFT);
			this.m_Func.Add("RIGHT(", FuncType.SHIFTRIGHT);
			this.m_Func.Add("TIME(", FuncType.TIME);
			this.m_Func.Add("DATETIME(", FuncType.DATETIME);
			this.m_Func.Add("INDEX(", FuncType.INDEX);
			this.m_Func.Add("CHAR(", FuncType.CHAR);
			this.m_Func.Add("CNVT(", FuncType.TEMP);
			this.m_Func.Add("UNSIGNED(", FuncType.UNSIGNED);
			this.m_Func.Add("SIGNED(", FuncType.SIGNED);
			this.m_Func.Add("FLOOR(", FuncType.FLOOR);
			this.m_Func.Add("CEILING(", FuncType.CEILING);
			this.m_Func.Add("PARMTEXT(", FuncType.PARMTEXT);
			this.m_Func.Add("PARMTEXTLONG(", FuncType.PARMTEXTLONG);
			this.m_Func.Add("SETVALUE(", FuncType.SETVALUE);
			this.m_Func.Add("ISDISPLAY(", FuncType.ISDISPLAYACCESS);
			this.m_Func.Add("ISWRITE(", FuncType.ISWRITEACCESS);
			this.m_Func.Add("ISREAD(", FuncType.ISREADACCESS);
			this.m_Func.Add("ISLOG(", FuncType.ISLOGACCESS);
			this.m_Func.Add("ISPLOT(", FuncType.ISPLOTACCESS);
			this.m_Func.Add("ISCONFIG(", FuncType.ISCONFIGACCESS);
			this.m_Func.Add("FORMAT(", FuncType.FORMAT);
			this.m_Func.Add("COPY(", FuncType.COPY);
		}

		/// <summary>
		/// Erase redundant haps.
		/// </summary>
		private void FreeLoadVars() {
			// Drops the parsing tables once loading is finished, so they are not kept between
			// loads.
			this.m_RegMatch = null;
			this.m_Operators = null;
			this.m_Func = null;
			GC.Collect();
		}

		/// <summary>
		/// Read Groups
		/// </summary>
		/// <param name="Group">Group Item</param>
		/// <param name="Node">Node</param>
		private void ReadGroups(string name, IValue Group, XmlNode Node) {
			// Builds the children of Group from a run of sibling nodes. Items are keyed by their
			// short name, and each object's Name is the dotted full path. For example, group "a"
			// holding group "b" holding PM "c" gives Name "a.b.c", reached through Items["a"],
			// then Items["b"], then Items["c"].
			string newname = "";
			if(Node != null) {
				try {
					do {
						if(Node is XmlElement) {
							switch(Node.Name.ToUpper()) {
							case "GROUP":
								XmlAttribute attr = Node.Attributes["name"];
								if(attr != null) {
									if(Group.Attributes.Items.ContainsKey(attr.Value)) {
										throw (new Exception(string.Format("GROUP name={0} is already defined in group: \"{1}\"", attr.Value, Group.Name)));
									}
									else {
										if(name == "") {
											newname = attr.Value;
										}
										else {
											newname = string.Format("{0}.{1}", name, attr.Value);
										}
										IValue g = new PMGroup(newname);
										Group.Attributes.Items[attr.Value] = g;
										g.Attributes.Attr["@THIS"] = (new ItemValue("@THIS", Node));
										ReadGroups(newname, g, Node.FirstChild);
									}
								}
								else {
									throw (new Exception("Group name expected."));
								}
								break;
							case "STRUCT":
							case "STRUC":
								XmlAttribute attr1 = Node.Attributes["name"];
								if(attr1 != null) {
									if(Group.Attributes.Items.ContainsKey(attr1.Value)) {
										throw (new Exception(string.Format("STRUC name={0} is already defined in group: \"{1}\"", attr1.Value, Group.Name)));
									}
									else {
										if(name == "") {
											newname = attr1.Value;
										}
										else {
											newname = string.Format("{0}.{1}", name, attr1.Value);
										}
										IValue s = new ItemStruc(newname);
										s.Attributes.Attr["@THIS"] = (new ItemValue("@THIS", Node));
										Group.Attributes.Items[attr1.Value] = s;
										ReadGroups(newname, s, Node.FirstChild);
									}
								}
								else {
									throw (new Exception("STRUC name=\"XXX\" expected."));
								}
								break;
							case "ITEM":
							case "PM":
								XmlAttribute attr2 = Node.Attributes["name"];
								if(attr2 != null) {
									if(Group.Attributes.Items.ContainsKey(attr2.Value)) {
										throw (new Exception(string.Format("PM/ITEM name={0} is already defined in group: \"{1}\"", attr2.Value, Group.Name)));
									}
									else {
										IValue item;
										// Inside a STRUC, a member PM is created with the struct's
										// full name rather than its own path; it is still keyed in
										// Items by its own name.
										if(Group.Type == ObjType.STRUC) {
											item = new PM(name);
										}
										else {
											if((name == "")) {
												newname = attr2.Value;
											}
											else {
												newname = string.Format("{0}.{1}", name, attr2.Value);
											}
											item = new PM(newname);
										}
										// "@THIS" is attached so that ReadPM can parse this item's
										// body and attributes in the second pass.
										item.Attributes.Attr["@THIS"] = (new ItemValue("@THIS", Node));
										Group.Attributes.Items[attr2.Value] = item;
									}
								}
								else {
									throw (new Exception("Parameter name expected."));
								}
								break;
							}
						}
						Node = Node.NextSibling;
					}
					while(Node != null);
				}
				catch(Exception e) {
					if(Node != null && Node.OuterXml.Length != 0) {
						throw (new Exception(Node.OuterXml, e));
					}
					throw (e);
				}
			}
		}

		/// <summary>
		/// Recursively runs ReadPM on each child and lays out STRUC members. Each member's Index is
		/// the struct's running Size before the member is added, and Size then grows by size ×
		/// array length. Starting from 0, members of size 2 (len 1) and size 4 (len 3) get indices
		/// 0 and 2, and the struct's Size becomes 14.
		/// </summary>
		private void ReadPMGroup(IValue item, Dictionary<string, IValue> Defines) {
			foreach(IValue i in item.Attributes.Items.Values) {
				if(item.Type == ObjType.STRUC) {
					// The offset is set before the child's own size is known, so it counts only
					// the members before it.
					i.Attributes.Index = (item.Attributes.Size);
				}
				switch(i.Type) {
				case ObjType.PM:
					ReadPM(i, Defines);
					break;
				case ObjType.PMGROUP:
					ReadPMGroup(i, Defines);
					// Children are processed before the group's own attributes.
					ReadPM(i, Defines);
					break;
				case ObjType.STRUC:
					ReadPMGroup(i, Defines);
					ReadPM(i, Defines);
					// Once a nested struct is fully sized, each of its members records the total
					// struct size in ObjSize.
					foreach(IValue t in i.Attributes.Items.Values) {
						t.Attributes.ObjSize = (i.Attributes.Size);
					}
					break;
				}
				if(item.Type == ObjType.STRUC) {
					// Uses size and len after ReadPM has applied any "size" and "array"
					// attributes.
					item.Attributes.Size += i.Attributes.Size * i.Attributes.Len;
				}
			}
		}

		/// <summary>
		/// Parses the expressions of every define: enums have their members parsed first and then
		/// themselves, and consts are parsed directly.
		/// </summary>
		private void ReadConst(Dictionary<string, IValue> Defines) {
			foreach(IValue c in Defines.Values) {
				switch(c.Type) {
				case ObjType.ENUM:
					ReadPMGroup(c, Defines);
					ReadPM(c, Defines);
					break;
				case ObjType.PM:
					ReadPM(c, Defines);
					break;
				}
			}
		}

		/// <summary>
		/// Read pm.
		/// </summary>
		/// <param name="item">IValue</param>
		/// <param name="Defines">Defines</param>
		private void ReadPM(IValue item, Dictionary<string, IValue> Defines) {
			// Parses the node's body text into the "value" attribute. Each XML attribute is then
			// either stored in a typed field (address, fileref, array, size, refresh) or parsed
			// into an expression stored in Attr under the attribute's name.
			String v;
			XmlNode Node = item.Attributes.Attr["@THIS"].Object(null, null) as XmlNode;
			// read value
			try {
				int pos = 0;
				if(Node.InnerText.TrimEnd() != "") {
					pos = 0;
					IValue oper;
					// A leading '#' marks literal text instead of an expression, and the rest is
					// stored as a string value. The check uses the untrimmed text, so '#' must be
					// the very first character.
					if(Node.InnerText[0] == '#') {
						oper = new ItemValue("", Node.InnerText.Remove(0, 1));
					}
					else {

						// All whitespace is removed before parsing, so "1 + 2" is read as "1+2".
						v = Regex.Replace(Node.InnerText, @"[\s]", "");
						oper = ReadOperator(v, ref pos, Defines);
						if(oper == null) {
							throw (new Exception("Variable or const expected."));
						}
					}
					item.Attributes.Attr["value"] = oper;
				}
				// read other
				foreach(XmlAttribute Node2 in Node.Attributes) {
					switch(Node2.Name) {
					case "address":
						v = Regex.Replace(Node2.Value, @"[\s]", "");
						if(v != "") {
							item.Attributes.Address = Convert.ToInt32(v);
						}
						break;
					case "fileref":
						v = Regex.Replace(Node2.Value, @"[\s]", "");
						if(v != "") {
							item.Attributes.FileRef = Convert.ToInt32(v);
						}
						break;
					case "display":
						pos = 0;
						IValue disp;
						// The same '#' literal convention applies to display.
						if(Node2.Value[0] == '#') {
							disp = new ItemValue("", Node2.Value.Remove(0, 1));
						}
						else {
							v = Regex.Replace(Node2.Value, @"[\s]", "");
							if(v == "") {
								throw (new Exception("display=\"expression\" expected."));
							}
							disp = ReadOperator(v, ref pos, Defines);
							if(disp == null) {
								throw (new Exception(String.Format("Variable or const expected \"{0}\".", Node2.Value)));
							}
						}
						// With a pmlist attribute, display is wrapped in an ItemDisplay together
						// with a comma-separated list of expressions; "@a,@b+1" gives two entries.
						XmlAttribute lst = Node.Attributes["pmlist"];
						pos = 0;
						if(lst != null) {
							List<IValue> pmlist = new List<IValue>();
							v = Regex.Replace(lst.Value, @"[\s]", "");
							if(v == "") {
								throw (new Exception("pmlist=\"expr1,expr2,...\" expected."));
							}
							IValue Val = ReadOperator(v, ref pos, Defines);
							while(Val != null) {
								pmlist.Add(Val);
								Val = null;
								// After each expression, a ',' at pos means another expression
								// follows; any other character ends the list.
								if(v.Length > pos && v[pos] == ',') {
									pos++;
									Val = ReadOperator(v, ref pos, Defines);
								}
								else {
									break;
								}
							}
							if(pmlist.Count == 0) {
								throw (new Exception("Variable or const expected."));
							}
							item.Attributes.Attr[Node2.Name] = (new ItemDisplay("", disp, pmlist));
						}
						else {
							item.Attributes.Attr[Node2.Name] = (disp);
						}
						break;
					case "array":
						v = Regex.Replace(Node2.Value, @"[\s]", "");
						if(!string.IsNullOrEmpty(v)) {
							item.Attributes.Len = Convert.ToInt32(Node2.Value);
						}
						break;
					case "size":
						v = Regex.Replace(Node2.Value, @"[\s]", "");
						if(!string.IsNullOrEmpty(v)) {
							item.Attributes.Size = (Convert.ToInt32(Node2.Value));
						}
						break;
					case "refresh":
						v = Regex.Replace(Node2.Value, @"[\s]", "");
						if(!string.IsNullOrEmpty(v)) {
							item.Attributes.Refresh = (Convert.ToInt32(Node2.Value));
						}
						break;
					case "name":
						break;
					case "pmlist":
						break;
					default:
						// Rejects an init expression that names the item itself. The text is split
						// on @ / + ( ) *, so for item "a.b" the init "@a.b+1" produces the piece
						// "a.b" and throws.
						if(Node2.Name == "init") {
							string itemName = item.Name.ToString();
							XmlAttribute nameAttirbute = Node.Attributes["name"];
							string nodeValue = nameAttirbute.Value.ToString();

							string nodeInitValue = string.Empty;
							string[] itemInitValuesSeperated = new string[0];
							XmlAttribute attr = Node.Attributes["init"];
							if(attr != null) {
								nodeInitValue = attr.Value.ToString();
								itemInitValuesSeperated = nodeInitValue.Split('@', '/', '+', '(', ')', '*');
								foreach(var itm in itemInitValuesSeperated) {
									if(itemName == itm) {
										throw new ArgumentException("Syntax Error");
									}

								}
							}
						}
						pos = 0;
						IValue value;
						// Any other attribute: '#' gives a literal. For "type", the literal is
						// parsed by ParameterDataType, which sets DataType and replaces Size only
						// while Size is still 2.
						if(Node2.Value[0] == '#') {
							v = Node2.Value.Remove(0, 1);
							if(Node2.Name == "type") {
								ParameterDataType d = new ParameterDataType(v);
								if(item.Attributes.Size == 2) {
									item.Attributes.Size = (d.Size);
								}
								item.Attributes.DataType = (d.DataType);
							}
							value = new ItemValue("", v);
						}
						else {
							v = Regex.Replace(Node2.Value, @"[\s]", "");
							if(v == "") {
								throw (new Exception(string.Format("{0}=\"expr1\" expected.", item.Name)));
							}
							value = ReadOperator(v, ref pos, Defines);
							if(value == null) {
								throw (new Exception(String.Format("Variable or const expected \"{0}\".", Node2.Value)));
							}
						}
						// Stored under the attribute's own name, for example Attr["min"].
						item.Attributes.Attr[Node2.Name] = (value);
						break;
					}
				}
				// Structs tied to a file reference are checked for a valid array length.
				if(item.Type == ObjType.STRUC && item.Attributes.FileRef != 0) {
					ValidateFileStruForArrayByte(item);
				}
			}
			catch(Exception e) {
				if(Node != null) {
					throw (new Exception(Node.OuterXml, e));
				}
				throw (e);
			}
		}

		/// <summary>
		/// Applies only to a struct with a fileref and an odd array length above 1. It sums ObjSize
		/// over the Item of each PM member; if any member is BYTE and Len is not a multiple of that
		/// sum, it throws. For example, Len 3 with a member sum of 2 gives 3 % 2 = 1 and throws.
		/// </summary>
		private void ValidateFileStruForArrayByte(IValue item) {
			if(item.Type == ObjType.STRUC && item.Attributes.FileRef != 0 && item.Attributes.Len > 1 && item.Attributes.Len % 2 != 0) {
				int strucObjectsize = 0;
				bool containsBYTE = false;
				foreach(KeyValuePair<string, IValue> keyValue in item.Attributes.Items) {
					if(keyValue.Value.Type == ObjType.PM) {
						IValue pm = keyValue.Value;
						strucObjectsize += pm.Attributes.Item.Attributes.ObjSize;
						if(pm.Attributes.Item.Attributes.DataType == DataType.BYTE && !containsBYTE) {
							containsBYTE = true;
						}
					}
				}
				if(containsBYTE && item.Attributes.Len % strucObjectsize != 0) {
					throw (new Exception(string.Format("STRUC {0}: Invalid Array size. It is expected as even number due to BYTE datatype.", item.Name)));
				}
			}
		}

		/// <summary>
		/// Reads one operand, then repeated operator–operand pairs, and folds them by precedence in
		/// three left-to-right passes: ^, then * / %, then + -. args always holds one more entry
		/// than ops. Each fold writes the combined node into the right operand's slot and nulls the
		/// left one. For "2+3*4^2", pass 1 gives args[3]=POW(4,2), pass 2 gives args[3]=MUL(3,POW),
		/// and pass 3 gives ADD(2,MUL), which is returned.
		/// </summary>
		private IValue ReadOperator(string Value, ref int pos, Dictionary<string, IValue> Defines) {
			List<IValue> l;
			IValue r;
			FuncType op;
			Match m;
			List<IValue> args = new List<IValue>();
			List<FuncType> ops = new List<FuncType>();
			IValue val = null;
			IValue result = ReadValue(Value, ref pos, Defines);
			if(result != null) {
				args.Add(result);
				do {
					// The match stops at the first character that is not an operator, such as ')',
					// ',' or ']', leaving pos there for the caller.
					m = m_RegMatch.Operator.Match(Value.Remove(0, pos));
					if(m.Success) {
						if(m_Operators.TryGetValue(m.Value, out op)) {
							ops.Add(op);
							pos = pos + m.Index + m.Value.Length;
							val = ReadValue(Value, ref pos, Defines);
							if(val == null) {
								throw (new Exception(string.Format("Value expected: {0}", Value)));
							}
							args.Add(val);
						}
						else {
							throw (new Exception(string.Format("Unknown function: {0}", m.Value)));
						}
					}
				}
				while(m.Success);
				if(ops.Count > 1) {
					int i;
					int j;
					// calc
					for(i = 0; i < ops.Count; i++) {
						// power ^
						if(ops[i] == FuncType.POW) {
							// Consecutive powers fold left to right: "2^3^2" becomes
							// POW(POW(2,3),2).
							result = args[i + 1] = new ItemFunction(ops[i].ToString(), ops[i], this, args[i], args[i + 1]);
							ops[i] = FuncType.NONE;
							args[i] = null;
						}
					}
					for(i = 0; i < ops.Count; i++) {
						// mul, div and mod
						if(ops[i] == FuncType.MUL || ops[i] == FuncType.DIV || ops[i] == FuncType.MOD) {
							// Skips slots already nulled by earlier folds to find the next live
							// right operand.
							for(j = i + 1; j < args.Count; j++) {
								if(args[j] != null) {
									break;
								}
							}
							result = args[j] = new ItemFunction(ops[i].ToString(), ops[i], this, args[i], args[j]);
							ops[i] = FuncType.NONE;
							args[i] = null;
						}
					}
					for(i = 0; i < ops.Count; i++) {
						for(j = i + 1; j < args.Count; j++) {
							if(args[j] != null) {
								break;
							}
						}
						if(ops[i] != FuncType.NONE) {
							result = args[j] = new ItemFunction(ops[i].ToString(), ops[i], this, args[i], args[j]);
							ops[i] = FuncType.NONE;
							args[i] = null;
						}
					}
				}
				else if(ops.Count == 1) {
					// A single operator is built directly, without the folding passes.
					result = new ItemFunction(ops[0].ToString(), ops[0], this, args[0], args[1]);
				}
			}
			return (result);
		}

		private IValue ReadValue(string Value, ref int pos, Dictionary<string, IValue> Defines) {
			IValue result = null;
			Match m;
			FuncType func;
			if(Value[pos] == '(') {
				pos++;
				result = ReadOperator(Value, ref pos, Defines);
				if(Value[pos] != ')') {
					throw (new Exception(string.Format("')' - expected: {0}", Value)));
				}
				pos++;
				return (result);
			}
			// Double is tried before Int so that "1.5" is not read as 1 with ".5" left over.
			m = m_RegMatch.Double.Match(Value.Remove(0, pos));
			if(m.Success) {
				pos = pos + m.Index + m.Value.Length;
				return new ItemValue("", Convert.ToDouble(m.Value, System.Globalization.CultureInfo.InvariantCulture));
			}
			m = m_RegMatch.Hex.Match(Value.Remove(0, pos));
			if(m.Success) {
				pos = pos + m.Index + m.Value.Length;
				try {
					result = new ItemValue("", Convert.ToInt32(m.Value, 16));
				}
				catch {
					result = new ItemValue("", Convert.ToUInt32(m.Value, 16));
				}
			}
			else {
				m = m_RegMatch.Int.Match(Value.Remove(0, pos));
				if(m.Success) {
					pos = pos + m.Index + m.Value.Length;
					try {
						// A decimal too large for Int32, such as "3000000000", throws
						// OverflowException and is stored as UInt32 instead.
						result = new ItemValue("", Convert.ToInt32(m.Value));
					}
					catch {
						result = new ItemValue("", Convert.ToUInt32(m.Value));
					}
				}
				else {
					// The Int pattern already consumes "-5", so this branch handles a minus before
					// a non-number, for example "-@a" becoming SUB(0, @a).
					if(Value[pos] == '-') {
						pos++;
						result = ReadValue(Value, ref pos, Defines);
						if(result == null) {
							throw (new Exception("Value or function expected: (-value/-func)"));
						}
						return new ItemFunction(FuncType.SUB.ToString(), FuncType.SUB, this, new ItemValue("", "0"), result);
					}
					m = m_RegMatch.Function.Match(Value.Remove(0, pos));
					if(m.Success) {
						// The key is upper-cased, so function names are case-insensitive.
						if(m_Func.TryGetValue(m.Value.ToUpper(), out func)) {
							List<IValue> args = new List<IValue>();
							pos = pos + m.Index + m.Value.Length;
							// An immediate ')' means an empty argument list, as in "PI()".
							if(Value[pos] != ')') {
								do {
									// After each argument, pos++ steps over its delimiter, and the
									// loop continues while that delimiter was ','. The final pos--
									// steps back onto ')'. For "MAX(1,2)": after "MAX(" pos is 4;
									// reading 1 leaves pos 5 (','), which becomes 6; reading 2
									// leaves pos 7 (')'), which becomes 8 and ends the loop; pos--
									// returns it to 7.
									result = ReadOperator(Value, ref pos, Defines);
									if(result == null) {
										throw (new Exception("Arguments expected."));
									}
									args.Add(result);
									pos++;
								}
								while(Value[pos - 1] == ',');
								pos--;
							}
							result = new ItemFunction(m.Value, func, this, args.ToArray());
							if(Value[pos] != ')') {
								throw (new Exception(string.Format("')' - expected: {0}", Value)));
							}
							pos++;
						}
						else {
							throw (new Exception(string.Format("Unknown function: {0}", m.Value)));
						}
					}
					// m is reused as a flag, so each later form is tried only if every earlier
					// match failed.
					if(!m.Success) {
						m = m_RegMatch.Var.Match(Value.Remove(0, pos));
						if(m.Success) {
							pos = pos + m.Index + m.Value.Length;
							result = GetVar(m.Value);
							// An optional "[expr]" after a variable wraps it in an ItemIndexVar
							// with the parsed index expression.
							if(Value.Length > pos && Value[pos] == '[') {
								pos++;
								IValue index = ReadOperator(Value, ref pos, Defines);
								result = new ItemIndexVar(result, index);
								if(Value[pos] != ']') {
									throw (new Exception(string.Format("']' - expected: {0}", Value)));
								}
								pos++;
							}
						}
					}
					if(!m.Success) {
						m = m_RegMatch.Enum.Match(Value.Remove(0, pos));
						if(m.Success) {
							pos = pos + m.Index + m.Value.Length;
							// GetEnum parses the index expression after "$name[", and pos must
							// then point at ']'.
							result = GetEnum(m.Value, Value, ref pos, Defines);
							if(Value[pos] != ']') {
								throw (new Exception(string.Format("']' - expected: {0}", Value)));
							}
							pos++;
						}
					}
					if(!m.Success) {
						m = m_RegMatch.Const.Match(Value.Remove(0, pos));
						if(m.Success) {
							pos = pos + m.Index + m.Value.Length;
							result = GetConst(m.Value, Defines);
						}
					}
					return (result);
				}
			}

			return result;
		}

		/// <summary>
		/// Get Variable by Name
		/// </summary>
		/// <param name="Name">Variable Name</param>
		/// <returns>Variable Value</returns>
		private IValue GetVar(string Name) {
			// Strips '@' and walks Items from the root one dotted segment at a time; unlike
			// GetGroup, the first segment is included. Any missing segment throws.
			Name = Name.Remove(0, 1);
			IValue item = m_ParameterDefinitions;
			foreach(string s in Name.Split(new char[] { '.' }, 100)) {
				if(!item.Attributes.Items.TryGetValue(s, out item)) {
					throw (new Exception("Variable not found " + Name));
				}
			}
			return item;
		}

		private IValue GetConst(string Name, Dictionary<string, IValue> Defines) {
			Name = Name.Remove(0, 1);
			// The dictionary indexer throws KeyNotFoundException for an unknown name. The message
			// below covers only an existing define that is not a PM, such as an enum used as a
			// const.
			IValue e = Defines[Name.ToUpper()];
			if(e.Type == ObjType.PM) {
				return e;
			}
			throw (new Exception(string.Format("Undefined const {0}.", Name)));
		}

		private IValue GetEnum(string Name, string Value, ref int pos, Dictionary<string, IValue> Defines) {
			Name = Name.Remove(0, 1); // remove $
			Name = Name.Remove(Name.Length - 1, 1); // remove [
			// Looked up in upper case to match how ReadDefines stored the key.
			IValue g = Defines[Name.ToUpper()];
			if(g.Type == ObjType.ENUM) {
				IValue v = ReadOperator(Value, ref pos, Defines);
				if(v == null) {
					throw (new Exception(string.Format("Unknown item: {0}", Value)));
				}
				// The result shares the enum's Items and Attr and carries v as its index
				// expression.
				return (new ItemEnum(g.Name, v, g.Attributes.Items, g.Attributes.Attr));
			}
			else {
				throw (new Exception(string.Format("Enum not defined ({0}).", Name)));
			}
		}

		/// <summary>
		/// Get Path of Object.
		/// </summary>
		/// <param name="objectName">Name of the Object</param>
		/// <returns>Path of Object</returns>
		public string GetPath(string objectName) {
			// Drops the last dotted segment: "a.b.c" gives "a.b", and "a" gives "".
			string[] tmp = objectName.Trim().Split(new char[] { '.' }, 100);
			if(tmp.Length >= 1) {
				return (string.Join(".", tmp, 0, tmp.Length - 1));
			}
			else {
				return ("");
			}
		}

		/// <summary>
		/// Search Variable in group
		/// </summary>
		/// <param name="group">PM/PM Group</param>
		/// <param name="address">Address</param>
		/// <returns>Variable</returns>
		private IValue GetParameter(IValue group, int address) {
			// Depth-first search that returns the first match, descending only into PMGROUP
			// children, not STRUC or ENUM. Only PMs with FileRef 0 are considered, and which of
			// several matches wins depends on dictionary enumeration order.
			IValue result = null;
			foreach(IValue value in group.Attributes.Items.Values) {
				if(value.Type == ObjType.PMGROUP) {
					result = GetParameter(value, address);
				}
				else if(value.Type == ObjType.PM && value.Attributes.Address == address && value.Attributes.FileRef == 0) {
					result = value;
				}
				if(result != null) {
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Searches the whole tree from the root group.
		/// </summary>
		public IValue GetParameter(int address) {
			return GetParameter(m_ParameterDefinitions, address);
		}

		/// <summary>
		/// Search Variable in group
		/// </summary>
		/// <param name="group">PM/PM Group</param>
		/// <param name="name">User name</param>
		/// <returns>Variable</returns>
		private IValue GetParameter(IValue group, string name) {
			// Compares against the full dotted Name, so "a.b.c" must be given, not "c".
			IValue result = null;
			foreach(IValue value in group.Attributes.Items.Values) {
				if(value.Type == ObjType.PMGROUP) {
					result = GetParameter(value, name);
				}
				else if(value.Type == ObjType.PM && value.Name == name) {
					result = value;
				}
				if(result != null) {
					break;
				}
			}
			return result;
		}


		/// <summary>
		/// Searches the whole tree from the root group by full name.
		/// </summary>
		public IValue GetParameter(string name) {
			return GetParameter(m_ParameterDefinitions, name);
		}
	}
}
