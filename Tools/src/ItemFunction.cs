/*
 * Evaluates one operator node of an expression tree whose operands are other IValue nodes. Object
 * switches on the stored operator kind, checks the operand count for that kind, evaluates the
 * operands through their own Object, Double or String with the attribute "value" and the caller's
 * ParameterData, and combines the results. Double and String only convert what Object returns.
 * Most failures end as the string "Invalid" rather than an exception, while four parameter
 * exception types are rethrown. A few operators reach outside the tree through ParamInfo events,
 * the parameter definitions or a message box, and Update and IsDependentOn walk the operand nodes
 * recursively.
 */
using System;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace Tools
{
	/// <summary>
	/// Fields are set only by the constructors, so repeated evaluation of one node differs only
	/// through its operands, ParamInfo, the clock or the parameter definitions.
	/// </summary>
	public class ItemFunction : IValue
	{
		/// <summary>
		/// Attribute name passed to every operand when it is evaluated, whatever attribute the
		/// caller asked this node for.
		/// </summary>
		const string XML_VALUE = "value";
		/// <summary>
		/// Attribute read from the third COPY operand to get the prefix put in front of both copied
		/// values.
		/// </summary>
		const string XML_INIT  = "init";

		private string m_objectName;
		/// <summary>
		/// Operands in the order the caller gave them; position matters, for example SUB takes the
		/// first minus the second and TIME takes hours before minutes.
		/// </summary>
		private IValue[] m_args;
		/// <summary>
		/// Read only by PARMTEXT, PARMTEXTLONG and COPY, to look parameters up by number, name or
		/// path.
		/// </summary>
		private IParameter m_parameterDefinitions;
		/// <summary>
		/// Chooses the branch in Object; NONE or an unknown value raises an ArgumentException that
		/// is caught there, so such a node evaluates to "Invalid".
		/// </summary>
		private FuncType m_type = FuncType.NONE;

		/// <summary>
		/// Stores the array reference itself, so later changes to the caller's array change this
		/// node's operands; a null array makes Object return "Invalid" and can make Update and
		/// IsDependentOn throw.
		/// </summary>
		public ItemFunction(string Name, FuncType type, IParameter parameterDefinitions, IValue[] args)
		{
			m_parameterDefinitions = parameterDefinitions;
			m_objectName = Name;
			m_args = args;
			m_type = type;
		}

		/// <summary>
		/// Two-operand form for binary operators such as ADD or MIN; the array is built here.
		/// </summary>
		public ItemFunction(string Name, FuncType type, IParameter parameterDefinitions, IValue arg1, IValue arg2)
		{
			m_parameterDefinitions = parameterDefinitions;
			m_objectName = Name;
			m_args = new IValue[2] { arg1, arg2 };
			m_type = type;
		}

		/// <summary>
		/// Three-operand form, matching TEMP and COPY, which need exactly three.
		/// </summary>
		public ItemFunction(string Name, FuncType type, IParameter parameterDefinitions, IValue arg1, IValue arg2, IValue arg3)
		{
			m_parameterDefinitions = parameterDefinitions;
			m_objectName = Name;
			m_args = new IValue[3] { arg1, arg2, arg3 };
			m_type = type;
		}

		#region IValue Member

		public string Name
		{
			get
			{
				return m_objectName;
			}
		}

		/// <summary>
		/// Always FUNC, whatever the operator kind.
		/// </summary>
		public ObjType Type
		{
			get
			{
				return ObjType.FUNC;
			}
		}

		/// <summary>
		/// Always throws, so a function node has no attributes; COPY reads Attributes of its third
		/// operand, so if that operand is itself a function node the COPY evaluates to "Invalid".
		/// </summary>
		public IAttributes Attributes
		{
			get
			{
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Converts whatever Object returns; when Object returns "Invalid" the conversion throws a
		/// FormatException, which is how a failing nested function makes EQU and NOTEQU fall back
		/// to string comparison, and a TimeSpan or DateTime result throws InvalidCastException.
		/// </summary>
		public double Double(string attribute, ParameterData ParamInfo)
		{
			return Convert.ToDouble(Object(attribute, ParamInfo));
		}

		/// <summary>
		/// Never reports failure itself: a failed evaluation comes back as the text "Invalid", and
		/// numbers are formatted by ToString with the current culture.
		/// </summary>
		public string String(string attribute, ParameterData ParamInfo)
		{
			return Object(attribute, ParamInfo).ToString();
		}

		/// <summary>
		/// Every case below either returns or throws, so the final return of "Invalid" is reached
		/// only when the catch block swallows an exception. The attribute parameter is never read;
		/// operands are always asked for XML_VALUE.
		/// </summary>
		public object Object(string attribute, ParameterData ParamInfo)
		{
			try
			{
				switch (m_type)
				{
					// Both default and NONE throw inside the try, which the catch turns into
					// "Invalid".
					default:
					case FuncType.NONE:
						throw new ArgumentException();
					case FuncType.ADD:
					{
						// Each case checks the operand count before evaluating anything, so a
						// wrong count costs no operand evaluation and triggers no side effects.
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 2)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// Both operands are evaluated before any type test; a null result makes
						// GetType throw and the node yields "Invalid".
						object a = m_args[0].Object(XML_VALUE, ParamInfo);
						object b = m_args[1].Object(XML_VALUE, ParamInfo);
						// A double on either side promotes both: an int 2 plus a double 0.5 gives
						// 2.5. Other types, including float and decimal, skip this and reach the
						// int path below.
						if (a.GetType() == typeof(double) || b.GetType() == typeof(double))
						{
							return Convert.ToDouble(a) + Convert.ToDouble(b);
						}

						// datetime + timespan
						if (a is DateTime)
						{
							DateTime c = (DateTime)a;
							if (b is TimeSpan)
							{
								return c.Add((TimeSpan)b);
							}
							// A DateTime plus anything but a TimeSpan is rejected rather than
							// converted, ending as "Invalid".
							throw new ArgumentException(m_type.ToString());
						}
					
						// Convert.ToInt32 rounds non-integers half to even and parses numeric
						// strings, so a float 2.5 plus an int 1 gives 3 and "4" plus 1 gives 5; a
						// value outside int range throws OverflowException during conversion.
						return Convert.ToInt32(a) + Convert.ToInt32(b);
					}
					case FuncType.SUB:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 2)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						object a = m_args[0].Object(XML_VALUE, ParamInfo);
						object b = m_args[1].Object(XML_VALUE, ParamInfo);
						if (a.GetType() == typeof(double) || b.GetType() == typeof(double))
						{
							return Convert.ToDouble(a) - Convert.ToDouble(b);
						}

						// datetime - timespan, datetime, int
						if (a is DateTime)
						{
							DateTime c = (DateTime)a;
							if (b is TimeSpan)
							{
								return c.Subtract((TimeSpan)b);
							}

							if (b is DateTime)
							{
								// Two DateTimes give a TimeSpan, so SUB can return a DateTime, a
								// TimeSpan, a double or an int depending on operand types.
								return c.Subtract((DateTime)b);
							}
							throw new ArgumentException(m_type.ToString());
						}					

						// A TimeSpan on the right of a non-DateTime reaches here and fails in
						// Convert.ToInt32 with InvalidCastException, giving "Invalid".
						return Convert.ToInt32(a) - Convert.ToInt32(b);
					}
					case FuncType.MUL:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 2)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						object a = m_args[0].Object(XML_VALUE, ParamInfo);
						object b = m_args[1].Object(XML_VALUE, ParamInfo);
						if (a.GetType() == typeof(double) || b.GetType() == typeof(double))
						{
							return Convert.ToDouble(a) * Convert.ToDouble(b);
						}
					
						// Multiplication has no DateTime or TimeSpan path; such operands fail in
						// Convert.ToInt32.
						return Convert.ToInt32(a) * Convert.ToInt32(b);
					}
					case FuncType.DIV:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 2)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// Always divides as double, so a zero divisor gives Infinity or NaN
						// instead of an exception: 1/0 is positive infinity and 0/0 is NaN.
						return this.m_args[0].Double(XML_VALUE, ParamInfo) / this.m_args[1].Double(XML_VALUE, ParamInfo);
					}
					case FuncType.MOD:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 2)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// The double remainder keeps the sign of the dividend: -7 mod 3 gives -1,
						// and any value mod 0 gives NaN.
						return this.m_args[0].Double(XML_VALUE, ParamInfo) % this.m_args[1].Double(XML_VALUE, ParamInfo);
					}
					case FuncType.EQU:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 2)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// Numbers are compared first, so "1.0" and "1" are equal; if either Double
						// call throws, for example on "abc", both operands are evaluated again as
						// strings and compared ordinally, which repeats any side effects of the
						// operands. The result is an int, 1 or 0.
						try
						{
							return this.m_args[0].Double(XML_VALUE, ParamInfo) == this.m_args[1].Double(XML_VALUE, ParamInfo) ? 1 : 0;
						}
						catch
						{
							return this.m_args[0].String(XML_VALUE, ParamInfo) == this.m_args[1].String(XML_VALUE, ParamInfo) ? 1 : 0;
						}
					}
					case FuncType.NOTEQU:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 2)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// Same two-step comparison as EQU with the result inverted; NaN against
						// NaN compares unequal numerically and so gives 1.
						try
						{
							return this.m_args[0].Double(XML_VALUE, ParamInfo) == this.m_args[1].Double(XML_VALUE, ParamInfo) ? 0 : 1;
						}
						catch
						{
							return this.m_args[0].String(XML_VALUE, ParamInfo) != this.m_args[1].String(XML_VALUE, ParamInfo) ? 1 : 0;
						}
					}
					case FuncType.LESS:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 2)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// No string fallback here: a non-numeric operand makes Double throw and
						// the node returns "Invalid".
						return this.m_args[0].Double(XML_VALUE, ParamInfo) < this.m_args[1].Double(XML_VALUE, ParamInfo) ? 1 : 0;
					}
					case FuncType.GREATER:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 2)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						return this.m_args[0].Double(XML_VALUE, ParamInfo) > this.m_args[1].Double(XML_VALUE, ParamInfo) ? 1 : 0;
					}
					case FuncType.POW:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 2)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						return Math.Pow(this.m_args[0].Double(XML_VALUE, ParamInfo), this.m_args[1].Double(XML_VALUE, ParamInfo));
					}
					case FuncType.LOG:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 2)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// The first operand is the value and the second the base, so LOG(8, 2) is
						// log base 2 of 8, about 3; out-of-domain inputs give NaN or infinity
						// instead of throwing.
						return Math.Log(this.m_args[0].Double(XML_VALUE, ParamInfo), this.m_args[1].Double(XML_VALUE, ParamInfo));
					}
					case FuncType.LN:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// Domain errors do not throw: 0 gives negative infinity and a negative
						// value gives NaN, both returned as doubles.
						return Math.Log(this.m_args[0].Double(XML_VALUE, ParamInfo));
					}
					// Same domain behaviour as LN, with base 10.
					case FuncType.LOG10:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						return Math.Log10(this.m_args[0].Double(XML_VALUE, ParamInfo));
					}
					case FuncType.COS:
					{

						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// Angles are in radians for COS, SIN and TAN alike.
						return Math.Cos(this.m_args[0].Double(XML_VALUE, ParamInfo));
					}
					case FuncType.SIN:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						return Math.Sin(this.m_args[0].Double(XML_VALUE, ParamInfo));
					}
					case FuncType.TAN:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						return Math.Tan(this.m_args[0].Double(XML_VALUE, ParamInfo));
					}
					case FuncType.ARCCOS:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// Inputs outside -1..1 give NaN for ARCCOS and ARCSIN; results are in
						// radians.
						return Math.Acos(this.m_args[0].Double(XML_VALUE, ParamInfo));
					}
					case FuncType.ARCSIN:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						return Math.Asin(this.m_args[0].Double(XML_VALUE, ParamInfo));
					}
					case FuncType.ARCTAN:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						return Math.Atan(this.m_args[0].Double(XML_VALUE, ParamInfo));
					}
					case FuncType.ABS:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						return Math.Abs(this.m_args[0].Double(XML_VALUE, ParamInfo));
					}
					case FuncType.SQRT:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						return Math.Sqrt(this.m_args[0].Double(XML_VALUE, ParamInfo));
					}
					case FuncType.CEILING:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// CEILING and FLOOR return doubles, not ints, so an enclosing ADD, SUB or
						// MUL takes its double path.
						return Math.Ceiling(this.m_args[0].Double(XML_VALUE, ParamInfo));
					}
					case FuncType.FLOOR:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						return Math.Floor(this.m_args[0].Double(XML_VALUE, ParamInfo));
					}
					case FuncType.UNSIGNED:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// Reinterprets the bits as the unsigned type of the same width, in the
						// default unchecked context: int -1 becomes uint 4294967295, short -2
						// becomes ushort 65534, sbyte -1 becomes byte 255. Any other type goes
						// through long, so a double 3.7 is rounded to 4 first and a long -1
						// becomes ulong 18446744073709551615.
						object a = this.m_args[0].Object(XML_VALUE, ParamInfo);
						if (a.GetType() == typeof(int))
						{
							return (uint)Convert.ToInt32(a);
						}

						if (a.GetType() == typeof(short))
						{
							return (ushort)Convert.ToInt16(a);
						}

						if (a.GetType() == typeof(sbyte))
						{
							return (byte)Convert.ToSByte(a);
						}

						return (ulong)Convert.ToInt64(a);
					}
					case FuncType.SIGNED:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// Mirror of UNSIGNED: uint 4294967295 becomes -1, ushort 65535 becomes -1,
						// byte 200 becomes -56. Other types go through Convert.ToUInt64, which
						// throws OverflowException for negatives, so SIGNED of an int -5 returns
						// "Invalid".
						object a = this.m_args[0].Object(XML_VALUE, ParamInfo);
						if (a.GetType() == typeof(uint))
						{
							return (int)Convert.ToUInt32(a);
						}

						if (a.GetType() == typeof(ushort))
						{
							return (short)Convert.ToUInt16(a);
						}

						if (a.GetType() == typeof(byte))
						{
							return (sbyte)Convert.ToByte(a);
						}

						return (long)Convert.ToUInt64(a);
					}
					case FuncType.CHAR:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// Convert.ToChar takes an integer code or a one-character string, so 65
						// gives 'A'; a double throws InvalidCastException and ends as "Invalid".
						// Control characters such as code 10 are shown as '.'.
						char c = Convert.ToChar(this.m_args[0].Object(XML_VALUE, ParamInfo));
						if (char.IsControl(c))
						{
							return '.';
						}

						return c;
					}
					case FuncType.EXP:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						return Math.Exp(this.m_args[0].Double(XML_VALUE, ParamInfo));
					}
					case FuncType.MIN:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 2)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// Both operands are compared as doubles; a NaN operand makes the result
						// NaN.
						return Math.Min(this.m_args[0].Double(XML_VALUE, ParamInfo), this.m_args[1].Double(XML_VALUE, ParamInfo));
					}
					case FuncType.MAX:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 2)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						return Math.Max(this.m_args[0].Double(XML_VALUE, ParamInfo), this.m_args[1].Double(XML_VALUE, ParamInfo));
					}
					case FuncType.PI:
					{
						// Constants take no operands; zero is accepted and any operand is an
						// error.
						if (m_args.Length > 0)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}
						return Math.PI;
					}
					case FuncType.E:
					{
						if (m_args.Length > 0)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}
						return Math.E;
					}
					case FuncType.SHIFTLEFT:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 2)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// C# masks an int shift count to its low five bits, so 1 shifted left by
						// 33 gives 2; the result is an int.
						return Convert.ToInt32(m_args[0].Object(XML_VALUE, ParamInfo)) << Convert.ToInt32(m_args[1].Object(XML_VALUE, ParamInfo));
					}
					case FuncType.SHIFTRIGHT:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 2)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						object a = m_args[0].Object(XML_VALUE, ParamInfo);
						// int and short shift arithmetically and keep the sign: -8 >> 1 gives -4.
						// Other types are converted to uint and shifted logically, returning a
						// uint; a negative long such as -8 makes Convert.ToUInt32 throw
						// OverflowException, giving "Invalid".
						if (a.GetType() == typeof(int) || a.GetType() == typeof(short))
						{
							return Convert.ToInt32(a) >> Convert.ToInt32(m_args[1].Object(XML_VALUE, ParamInfo));
						}

						return Convert.ToUInt32(a) >> Convert.ToInt32(m_args[1].Object(XML_VALUE, ParamInfo));
					}
					case FuncType.OR:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}

						// OR, AND and XOR accept two or more operands with no upper limit and fold
						// them left to right from an identity start value: 0 for OR and XOR, so 5
						// XOR 3 gives 6.
						int sum = 0;
						foreach (IValue v in m_args)
						{
							sum |= Convert.ToInt32(v.Object(XML_VALUE, ParamInfo));
						}
						return sum;
					}
					case FuncType.AND:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						// Starting from -1, all bits set, lets the first operand pass through
						// unchanged: 6 AND 3 goes from -1 to 6 to 2.
						int sum = -1;
						foreach (IValue v in m_args)
						{
							sum &= Convert.ToInt32(v.Object(XML_VALUE, ParamInfo));
						}
						return sum;
					}
					case FuncType.XOR:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}

						int sum = 0;
						foreach (IValue v in m_args)
						{
							sum ^= Convert.ToInt32(v.Object(XML_VALUE, ParamInfo));
						}
						return sum;
					}
					case FuncType.INDEX:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// The operand is not evaluated; only its Name is looked up in
						// ParamInfo.Index, and a name not in the index gives 0 instead of an
						// error.
						int index;
						if (!ParamInfo.Index.TryGetValue(m_args[0].Name, out index))
						{
							index = 0;
						}
						return index;
					}
					case FuncType.SECOND:
					{
						if (m_args.Length > 0)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}
						// Read from the local clock at evaluation time; separate HOUR and MINUTE
						// nodes each read the clock, so values taken across a minute boundary can
						// come from different moments.
						return DateTime.Now.Second;
					}
					case FuncType.MINUTE:
					{
						if (m_args.Length > 0)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}
						return DateTime.Now.Minute;
					}
					case FuncType.HOUR:
					{
						if (m_args.Length > 0)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}
						return DateTime.Now.Hour;
					}
					case FuncType.DAY:
					{
						if (m_args.Length > 0)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}
						return DateTime.Now.Day;
					}
					case FuncType.MONTH:
					{
						if (m_args.Length > 0)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}
						return DateTime.Now.Month;
					}
					case FuncType.YEAR:
					{
						if (m_args.Length > 0)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}
						return DateTime.Now.Year;
					}
					case FuncType.UTC_SECOND:
					{
						if (m_args.Length > 0)
					    {
							throw new TooManyArgumentsException(m_type.ToString());
					    }
						// The UTC variants mirror the local ones above but read DateTime.UtcNow.
						return DateTime.UtcNow.Second;
					}
					case FuncType.UTC_MINUTE:
					{
						if (m_args.Length > 0)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}
						return DateTime.UtcNow.Minute;
					}
					case FuncType.UTC_HOUR:
					{
						if (m_args.Length > 0)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}
						return DateTime.UtcNow.Hour;
					}
					case FuncType.UTC_DAY:
					{
						if (m_args.Length > 0)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}
						return DateTime.UtcNow.Day;
					}
					case FuncType.UTC_MONTH:
					{
						if (m_args.Length > 0)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}
						return DateTime.UtcNow.Month;
					}
					case FuncType.UTC_YEAR:
					{
						if (m_args.Length > 0)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}
						return DateTime.UtcNow.Year;
					}
					case FuncType.TIME:
					{
						// Operands run from most to least significant, and every branch reads the
						// last operand first, which fixes the order of any operand side effects.
						// TimeSpan normalises overflowing parts: operands 2 and 75 give 00:03:15,
						// and a single operand 90 gives 00:01:30.
						TimeSpan timespan;
						switch (m_args.Length)
						{
							case 1:
							{
							    int second = Convert.ToInt32(m_args[0].Object(XML_VALUE, ParamInfo));
							    try
							    {
							        // The constructor throws only when the total exceeds the
							        // TimeSpan range, which returns "Invalid" directly; a
							        // conversion failure above is caught by the outer catch with
							        // the same result.
							        timespan = new TimeSpan(0, 0, second);
							    }
							    catch
							    {
							        return "Invalid";
							    }
							    break;
							}
							case 2:
							{
							    int second = Convert.ToInt32(m_args[1].Object(XML_VALUE, ParamInfo));
							    int minute = Convert.ToInt32(m_args[0].Object(XML_VALUE, ParamInfo));
							    try
							    {
							        timespan = new TimeSpan(0, minute, second);
							    }
							    catch
							    {
							        return "Invalid";
							    }
							    break;
							}
							case 3:
							{
							    int second = Convert.ToInt32(m_args[2].Object(XML_VALUE, ParamInfo));
							    int minute = Convert.ToInt32(m_args[1].Object(XML_VALUE, ParamInfo));
							    int hour = Convert.ToInt32(m_args[0].Object(XML_VALUE, ParamInfo));
							    try
							    {
							        timespan = new TimeSpan(hour, minute, second);
							    }
							    catch
							    {
							        return "Invalid";
							    }
							    break;
							}
							case 4:
							{
							    int millisecond = Convert.ToInt32(m_args[3].Object(XML_VALUE, ParamInfo));
							    int second = Convert.ToInt32(m_args[2].Object(XML_VALUE, ParamInfo));
							    int minute = Convert.ToInt32(m_args[1].Object(XML_VALUE, ParamInfo));
							    int hour = Convert.ToInt32(m_args[0].Object(XML_VALUE, ParamInfo));
							    try
							    {
							        timespan = new TimeSpan(hour, minute, second, millisecond);
							    }
							    catch
							    {
							        return "Invalid";
							    }
							    break;
							}
							// Zero operands or more than four are rejected.
							default:
							{
							    throw new ArgumentException(m_type.ToString());
							}
						}

						return timespan;
					}
					case FuncType.DATETIME:
					{
						// With no operands DATETIME returns the current local time; otherwise
						// exactly six are needed, year first and second last.
						if (m_args.Length == 0)
						{
							return DateTime.Now;
						}

						if (m_args.Length < 6)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}

						if (m_args.Length > 6)
					    {
							throw new TooManyArgumentsException(m_type.ToString());
					    }

						int year        = Convert.ToInt32(m_args[0].Object(XML_VALUE, ParamInfo));
						int month       = Convert.ToInt32(m_args[1].Object(XML_VALUE, ParamInfo));
						int day         = Convert.ToInt32(m_args[2].Object(XML_VALUE, ParamInfo));
						int hour        = Convert.ToInt32(m_args[3].Object(XML_VALUE, ParamInfo));
						int minute      = Convert.ToInt32(m_args[4].Object(XML_VALUE, ParamInfo));
						int second      = Convert.ToInt32(m_args[5].Object(XML_VALUE, ParamInfo));
						// An impossible date such as month 2, day 30 makes the constructor throw,
						// and the node returns "Invalid".
						try
						{
							return new DateTime(year, month, day, hour, minute, second);
						}
						catch
						{
							return "Invalid";
						}
					}
					case FuncType.TEMP:
					{
						if (m_args.Length < 3)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 3)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// The three operands are the value, the source unit code and the target
						// unit code, with codes 0, 1 and 2 as the case comments mark.
						double value = m_args[0].Double(XML_VALUE, ParamInfo);
						int incase = Convert.ToInt32(m_args[1].Object(XML_VALUE, ParamInfo));
						int outcase = Convert.ToInt32(m_args[2].Object(XML_VALUE, ParamInfo));

						// Equal codes return the value unchanged before either code is checked, so
						// even an unknown code paired with itself passes.
						if (incase == outcase)
						{
							return value;
						}
						else
						{
							//convert to Kelvin
							double Kelvin;
							// Every conversion goes through Kelvin, rounded to six decimals to
							// hide binary rounding: 100 from code 0 to code 1 gives 373.15 Kelvin,
							// then 373.15 * 1.8 - 459.67 rounded, which is 212. An unknown code in
							// either switch returns "Invalid" without throwing.
							switch (incase)
							{
								case 0:		// Celcius
									Kelvin = System.Math.Round(value + 273.15, 6);
									break;
								case 1:		//Farenheit
									Kelvin = System.Math.Round((value + 459.67) / 1.8, 6);
									break;
								case 2:		// Kelvin
									Kelvin = value;
									break;
								default:
									return "Invalid";
							}
							switch (outcase)
							{
								case 0:		// Celcius
									return System.Math.Round(Kelvin - 273.15, 6);
								case 1:		//Farenheit
									return System.Math.Round(Kelvin * 1.8 - 459.67, 6);
								case 2:		// Kelvin
									return Kelvin;
								default:
									return "Invalid";
							}
						}
					}
					case FuncType.PARMTEXT:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 2)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// The first operand is a parameter number and the second a fallback text,
						// which is evaluated even when it is not used. Number 0, or a number with
						// no parameter, gives the fallback.
						int value = Convert.ToInt32(m_args[0].Object(XML_VALUE, ParamInfo));
						string deflt = m_args[1].String(XML_VALUE, ParamInfo);
						if (value != 0)
						{
							IValue v = m_parameterDefinitions.GetParameter(value);
							if (v != null)
							{
							    try
							    {
							        // Prefers the parameter's "dname" attribute and falls back to
							        // its Name when reading that attribute throws.
							        return v.String("dname", ParamInfo);
							    }
							    catch
							    {
							        return v.Name;
							    }
							}
							return deflt;
						}
						return deflt;
					}
					case FuncType.PARMTEXTLONG:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 2)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}
						int value = Convert.ToInt32(m_args[0].Object(XML_VALUE, ParamInfo));
						string deflt = m_args[1].String(XML_VALUE, ParamInfo);
						if (value != 0)
						{
							// Same lookup as PARMTEXT, followed by a second lookup for a prefix.
							IValue v = m_parameterDefinitions.GetParameter(value);
							if (v != null)
							{
							    try
							    {
							        string name = v.String("dname", ParamInfo);
							        // Asks the definitions for a path from the parameter's Name,
							        // reads the object at that path and takes its "dname"; a
							        // non-empty result goes in front, so name "Speed" with prefix
							        // text "Motor" gives "Motor - Speed". A failure in this second
							        // lookup still returns the plain name, while a failure reading
							        // the first "dname" returns v.Name.
							        IValue p = m_parameterDefinitions.Parameter.Attributes.Object(m_parameterDefinitions.GetPath(v.Name));
							        try
							        {
							            string s = p.Attributes.String("", "dname", ParamInfo);
							            if (!string.IsNullOrEmpty(s))
							            {
							                return string.Format("{1} - {0}", name, s);
							            }
							            return name;
							        }
							        catch
							        {
							            return name;
							        }
							    }
							    catch
							    {
							        return v.Name;
							    }
							}
							return deflt;
						}
						return deflt;
					}
					case FuncType.SETVALUE:
					{
						if (m_args.Length < 2)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 2)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						// Side effect only: the first operand is used by Name, not evaluated, and
						// receives the second operand's evaluated value through
						// ParamInfo.FireSetValue; the node yields 1. If an enclosing EQU or NOTEQU
						// falls back to strings, this fires a second time.
						ParamInfo.FireSetValue(m_args[0].Name, m_args[1].Object(XML_VALUE, ParamInfo));
						return 1;
					}
					case FuncType.ISDISPLAYACCESS:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}
						// The access cases differ only in the one-letter code passed with the
						// operand's Name; the operand is not evaluated, and the boolean answer
						// becomes 1 or 0.
						return ParamInfo.FireHasAccess(m_args[0].Name, "D") ? 1 : 0;
					}
					case FuncType.ISWRITEACCESS:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						return ParamInfo.FireHasAccess(m_args[0].Name, "W") ? 1 : 0;						
					}
					case FuncType.ISREADACCESS:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						return ParamInfo.FireHasAccess(m_args[0].Name, "R") ? 1 : 0;
					}
					case FuncType.ISLOGACCESS:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						return ParamInfo.FireHasAccess(m_args[0].Name, "L") ? 1 : 0;
					}
					case FuncType.ISPLOTACCESS:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}

						return ParamInfo.FireHasAccess(m_args[0].Name, "P") ? 1 : 0;
					}
					case FuncType.ISCONFIGACCESS:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 1)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}
						return ParamInfo.FireHasAccess(m_args[0].Name, "C") ? 1 : 0;
					}
					case FuncType.FORMAT:
					{
						if (m_args.Length < 1)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}

						// The first operand must evaluate to a string used as a composite format,
						// and the rest fill its placeholders in order: "{0}-{1}" with 3 and 4
						// gives "3-4". A non-string first value, or a placeholder beyond the
						// supplied operands, ends as "Invalid"; with one operand the string is
						// returned untouched, braces included.
						object v = m_args[0].Object(XML_VALUE, ParamInfo);
						if (v is string)
						{
						    string f = v as string;
							if (m_args.Length > 1)
							{
							    object[] args = new object[m_args.Length - 1];
							    for (int i = 1; i < m_args.Length; i++)
							    {
							        args[i - 1] = m_args[i].Object(XML_VALUE, ParamInfo);
							    }
							    return string.Format(f, args);
							}
						    return f;
						}
						throw new ArgumentException(m_type.ToString());
					}
					case FuncType.COPY:
					{
						if (m_args.Length < 3)
						{
							throw new TooFewArgumentsException(m_type.ToString());
						}
						if (m_args.Length > 3)
						{
							throw new TooManyArgumentsException(m_type.ToString());
						}
						// The prefix comes from the third operand's "init" attribute, or is empty
						// when it has none; the third operand itself is never evaluated.
						IValue init = m_args[2].Attributes.Attribute(XML_INIT);
						string prepend = init != null ? init.String(XML_VALUE, ParamInfo) : "";

						IValue p;

						// The first two operands are looked up by Name in the definitions, and
						// their MyVal is read after a cast to PM; a null lookup or a failed cast
						// ends as "Invalid".
						p = m_parameterDefinitions.GetParameter(m_args[0].Name);
						object from = ((PM)p).MyVal;

						p = m_parameterDefinitions.GetParameter(m_args[1].Name);
						object to = ((PM)p).MyVal;

						// A null or zero MyVal on either side shows a warning box instead of
						// copying, yet the node still yields 1, so the result does not tell
						// callers whether a copy was requested.
						if (from == null || to == null)
						{
							System.Windows.Forms.MessageBox.Show(Tools.Resources.Tools.CA_NoApplication, Tools.Resources.Tools.CA_Header,
								System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
						}
						else
						{
							if (Convert.ToInt32(from) == 0 || Convert.ToInt32(to) == 0)
							{
								System.Windows.Forms.MessageBox.Show(Tools.Resources.Tools.CA_NoApplication, Tools.Resources.Tools.CA_Header,
									System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
							}
							else
							{
								// Each side's evaluated value is appended to the prefix, so with
								// values 3 and 5 and prefix P the event receives "P3" and "P5".
								string f = string.Join("", new string[] { prepend, m_args[0].Object(XML_VALUE, ParamInfo).ToString() });
								string t = string.Join("", new string[] { prepend, m_args[1].Object(XML_VALUE, ParamInfo).ToString() });

								ParamInfo.FireCopyApplication(f, t);
							}
						}

						return 1;
					}
				}
			}
			catch (Exception e)
			{
				// Only these four parameter exception types leave this method; any other exception
				// is dropped, and execution falls through to the return below.
				if (e is ParameterMissingException)
				{
					throw e;
				}
				if (e is ParameterBelowMinException)
				{
					throw e;
				}
				if (e is ParameterAboveMaxException)
				{
					throw e;
				}
				if (e is ParameterOutOfRangeException)
				{
					throw e;
				}
			}

			// Reached only after a swallowed exception; several branches above also return this
			// same text directly for invalid times, dates or unit codes.
			return "Invalid";
		}

		public void Update(string attribute, ParameterData ParamInfo, IValue dependson)
		{
			// Update does no work of its own: it forwards to every operand except the one that
			// triggered it, and does nothing when this node is the trigger, so the trigger is
			// never updated again from here.
			if (this != dependson)
			{
				foreach (IValue v in m_args)
				{
					if (v != dependson)
					{
						v.Update(attribute, ParamInfo, dependson);
					}
				}
			}
		}

		/// <summary>
		/// Depth-first search of the operand tree by reference: returns true as soon as an operand
		/// is item itself or depends on it, and a node with no operands, such as PI, depends on
		/// nothing. The node itself is not compared with item.
		/// </summary>
		public bool IsDependentOn(string attribute, IValue item)
		{
			foreach (IValue v in m_args)
			{
				if ((v == item) || v.IsDependentOn(attribute, item))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Function results are computed, never stored, so assigning one always throws.
		/// </summary>
		public void SetValue(object value, ParameterData ParamInfo)
		{
			throw new InvalidOperationException();
		}
		#endregion
	}
}
