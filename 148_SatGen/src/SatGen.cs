/// <summary>
/// Supplies hover tooltips in a syntax editor for a word found on the caret's line. GetContext
/// reads the token under the offset; for two token kinds it walks backward, counting a third kind
/// until a stop token, and keeps that count as StartOffset. It then scans backward from the line
/// end for a target token, whose text becomes Word. RequestSession turns this context into HTML
/// through CommandCatalog.BuildDescriptionHtml and opens a session over the word's range. Token
/// keys and the scan limit come from StringLookup and ResourceArrays, which each load a table from
/// an embedded manifest resource in their static constructor.
/// </summary>
internal class WordQuickInfoProvider : QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.QuickInfoProviderBase
{
	/// <summary>
	/// Lists QuickInfoContext as the only context type, which matches the object GetContext
	/// returns.
	/// </summary>
	protected override System.Collections.Generic.IEnumerable<System.Type> ContextTypes
	{
		get
		{
			System.Type[] array = new System.Type[1];
			array[0] = typeof(WordQuickInfoProvider.QuickInfoContext);
			return array;
		}
	}

	public override object GetContext(QuaneniaSoftware.Windows.Controls.SyntaxEditor.IEditorView editorView, int offset)
	{
		// The context is built first with the word range at offset; its constructor leaves
		// StartOffset at -1 and Word empty until the scans below fill them.
		WordQuickInfoProvider.QuickInfoContext obj = new WordQuickInfoProvider.QuickInfoContext(((QuaneniaSoftware.Windows.Controls.SyntaxEditor.ITextView)editorView).CurrentSnapshot.GetWordTextRange(offset));
		QuaneniaSoftware.Text.ITextSnapshotReader reader = editorView.GetReader();
		// Positioning the reader at offset makes Token the token under the caret.
		reader.Offset = offset;
		QuaneniaSoftware.Text.Lexing.IToken token = reader.Token;
		if (token != null)
		{
			// num stays null unless the caret token matches one of the two keys, which seed the
			// count at 1 or 0.
			int? num = null;
			string key = token.Key;
			if (key == StringLookup.LookupString(8377))
			{
				num = 1;
			}
			else if (key == StringLookup.LookupString(8324))
			{
				num = 0;
			}
			if (num != null)
			{
				bool flag = true;
				// Each matching token read in reverse adds one, and other tokens are skipped. The
				// walk ends on null or either stop key, so a seed of 1 with two matches before a
				// stop gives 3.
				while (flag)
				{
					token = reader.ReadTokenReverse();
					if (token?.Key == StringLookup.LookupString(8350))
					{
						num = num + 1;
					}
					else if (token == null || token.Key == StringLookup.LookupString(8400) || token.Key == StringLookup.LookupString(8483))
					{
						flag = false;
					}
				}
			}
			// A null count becomes -1, the same value the constructor set for no count.
			obj.StartOffset = num.GetValueOrDefault(-1);
		}
		// The word scan always restarts from the line end, wherever the reverse walk left the
		// reader.
		if (!reader.IsAtSnapshotLineEnd)
		{
			reader.GoToCurrentSnapshotLineEnd();
		}
		token = reader.ReadTokenReverse();
		// num3 counts the tokens read. Once it exceeds the limit from ResourceArrays.GetInt32(11)
		// the method gives up, and the scan can otherwise read back past the line start until it
		// reaches null or a deciding key.
		for (int num3 = 0; token != null; token = reader.ReadTokenReverse(), num3++)
		{
			if (num3 > ResourceArrays.GetInt32(11))
			{
				return null;
			}
			string key = token.Key;
			if (key == StringLookup.LookupString(8483))
			{
				return null;
			}
			if (key == StringLookup.LookupString(8498))
			{
				obj.Word = reader.TokenText;
				return obj;
			}
		}
		return null;
	}

	protected override bool RequestSession(QuaneniaSoftware.Windows.Controls.SyntaxEditor.IEditorView editorView, object context)
	{
		QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.QuickInfoSession quickInfoSession = new QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.QuickInfoSession
		{
			Context = context
		};
		// The session is built before this check, but a foreign context returns false without
		// opening it.
		WordQuickInfoProvider.QuickInfoContext quickInfoContext = context as WordQuickInfoProvider.QuickInfoContext;
		if (quickInfoContext == null)
		{
			return false;
		}
		QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting.IHighlightingStyleRegistry highlightingStyleRegistry = ((QuaneniaSoftware.Windows.Controls.SyntaxEditor.ITextView)editorView).HighlightingStyleRegistry;
		// StartOffset goes to the HTML builder together with Word, and the HTML is rendered on the
		// view's default background colour.
		quickInfoSession.Content = new QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider(CommandCatalog.BuildDescriptionHtml(quickInfoContext.Word, highlightingStyleRegistry, quickInfoContext.StartOffset), ((QuaneniaSoftware.Windows.Controls.SyntaxEditor.ITextView)editorView).DefaultBackgroundColor).GetContent();
		((QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.IntelliPromptSessionBase)quickInfoSession).Open(editorView, quickInfoContext.WordRange);
		return true;
	}

	private class QuickInfoContext
	{
		public int StartOffset;

		public string Word;

		public QuaneniaSoftware.Text.TextRange WordRange;

		public QuickInfoContext(QuaneniaSoftware.Text.TextRange wordRange)
		{
			WordRange = wordRange;
			// -1 is the default meaning that no count was found.
			StartOffset = -1;
			Word = string.Empty;
		}
	}
}
internal sealed class StringLookup
{
	private sealed class ResourceStrings
	{
		private static readonly StringLookup.StringDecoder decoder;

		public static readonly StringLookup.ResourceStrings Instance;

		private System.Collections.Generic.Dictionary<int, string> entries;

		/// <summary>
		/// decoder must be set before Instance, because the instance constructor calls decoder(0);
		/// in the other order it would call a null delegate.
		/// </summary>
		static ResourceStrings()
		{
			decoder = DecodeString;
			Instance = new StringLookup.ResourceStrings();
		}

		private ResourceStrings()
		{
			// The resource name comes from DecodeString(0), and the stream passes through cb.cfa
			// before it is read.
			System.IO.Stream stream = cb.cfa(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(decoder(0)));
			long length = stream.Length;
			System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(stream);
			entries = new System.Collections.Generic.Dictionary<int, string>();
			while (stream.Position < length)
			{
				// Each string's key is its starting byte position plus 53, XORed with 29226; for
				// the first string at position 0 that is 53 ^ 29226 = 29215. Distinct positions
				// give distinct keys, so Add does not meet duplicates.
				entries.Add(((int)stream.Position + 53) ^ 29226, binaryReader.ReadString());
			}
		}

		public string GetEntry(int key)
		{
			// An unknown key throws KeyNotFoundException.
			return entries[key];
		}
	}

	private delegate string StringDecoder(int key);

	public static string LookupString(int key)
	{
		return StringLookup.ResourceStrings.Instance.GetEntry(key);
	}

	public static string DecodeString(int key)
	{
		char[] array = "Ëúëà".ToCharArray();
		int num = array.Length;
		while ((num -= 1) >= 0)
		{
			// Every character is XORed with 152 ^ key, so the key alters the whole result.
			array[num] = (char)(array[num] ^ (152 ^ key));
		}
		return new string(array);
	}
}
internal class ResourceArrays
{
	private sealed class ArrayTable
	{
		private static readonly ResourceArrays.StringFactory resourceNameFactory;

		public static readonly ResourceArrays.ArrayTable Instance;

		internal int[] Int32Values;

		internal long[] Int64Values;

		internal float[] SingleValues;

		internal double[] DoubleValues;

		static ArrayTable()
		{
			// As in StringLookup, the name delegate is assigned before Instance because the
			// constructor uses it.
			resourceNameFactory = GetResourceName;
			Instance = new ResourceArrays.ArrayTable();
		}

		private ArrayTable()
		{
			System.IO.Stream stream = cb.cfa(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNameFactory()));
			ReadTables(stream);
		}

		/// <summary>
		/// Reads four sections, each led by a count XORed with its own constant. Int and long
		/// elements are also XORed, while float and double are read raw. Each section fills from
		/// the last index down, and a count of zero or less leaves that array null, so its getter
		/// then throws.
		/// </summary>
		private void ReadTables(System.IO.Stream input)
		{
			System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(input);
			int num = binaryReader.ReadInt32() ^ 319969115;
			if (num > 0)
			{
				Int32Values = new int[num];
				while ((num -= 1) >= 0)
				{
					Int32Values[num] = binaryReader.ReadInt32() ^ 1603354307;
				}
			}
			num = binaryReader.ReadInt32() ^ 1463344660;
			if (num > 0)
			{
				Int64Values = new long[num];
				while ((num -= 1) >= 0)
				{
					Int64Values[num] = binaryReader.ReadInt64() ^ 1187431766L;
				}
			}
			num = binaryReader.ReadInt32() ^ 1923875232;
			if (num > 0)
			{
				SingleValues = new float[num];
				while ((num -= 1) >= 0)
				{
					SingleValues[num] = binaryReader.ReadSingle();
				}
			}
			num = binaryReader.ReadInt32() ^ 1753567180;
			if (num > 0)
			{
				DoubleValues = new double[num];
				while ((num -= 1) >= 0)
				{
					DoubleValues[num] = binaryReader.ReadDouble();
				}
			}
		}

		/// <summary>
		/// Layout is a count XORed with a constant, a type name, then an element code. Code 1 gives
		/// bytes and code 2 gives chars, and for both the type name is read but not used.
		/// </summary>
		internal static System.Array ReadArray(System.IO.Stream input)
		{
			System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(input);
			int num = binaryReader.ReadInt32() ^ 123520951;
			string text = binaryReader.ReadString();
			byte b = binaryReader.ReadByte();
			if (b == 1)
			{
				byte[] array = new byte[num];
				binaryReader.Read(array, 0, num);
				return array;
			}
			if (b == 2)
			{
				return binaryReader.ReadChars(num);
			}
			System.Array array2 = System.Array.CreateInstance(System.Type.GetType(text, true), num);
			FillArray(b, array2, num, binaryReader);
			return array2;
		}

		/// <summary>
		/// Codes 3 to 13 each pick one BinaryReader method, and any other code throws
		/// InvalidOperationException. SetValue needs the boxed value to fit the created element
		/// type.
		/// </summary>
		private static void FillArray(byte elementType, System.Array target, int count, System.IO.BinaryReader reader)
		{
			for (int i = 0; i < count; i++)
			{
				object value;
				switch (elementType)
				{
				case 3:
					value = reader.ReadBoolean();
					break;
				case 4:
					value = reader.ReadDouble();
					break;
				case 5:
					value = reader.ReadInt16();
					break;
				case 6:
					value = reader.ReadInt32();
					break;
				case 7:
					value = reader.ReadInt64();
					break;
				case 8:
					value = reader.ReadSByte();
					break;
				case 9:
					value = reader.ReadSingle();
					break;
				case 10:
					value = reader.ReadUInt16();
					break;
				case 11:
					value = reader.ReadUInt32();
					break;
				case 12:
					value = reader.ReadUInt64();
					break;
				case 13:
					value = reader.ReadDecimal();
					break;
				default:
					throw new System.InvalidOperationException();
				}
				target.SetValue(value, i);
			}
		}
	}

	private delegate string StringFactory();

	/// <summary>
	/// These getters throw if the index is out of range or the section was empty.
	/// </summary>
	public static int GetInt32(int index)
	{
		return ResourceArrays.ArrayTable.Instance.Int32Values[index];
	}

	public static long GetInt64(int index)
	{
		return ResourceArrays.ArrayTable.Instance.Int64Values[index];
	}

	public static float GetSingle(int index)
	{
		return ResourceArrays.ArrayTable.Instance.SingleValues[index];
	}

	public static double GetDouble(int index)
	{
		return ResourceArrays.ArrayTable.Instance.DoubleValues[index];
	}

	public static System.Array DeserializeArray(byte[] data)
	{
		// The stream wrapping data is disposed once ReadArray returns.
		using (System.IO.Stream stream = cb.cfa(new System.IO.MemoryStream(data)))
		{
			return ResourceArrays.ArrayTable.ReadArray(stream);
		}
	}

	public static string GetResourceName()
	{
		char[] array = "$\0\u001E\u000F".ToCharArray();
		int num = array.Length;
		while ((num = num - 1) >= 0)
		{
			// The resource name is rebuilt by XORing each character with 103.
			array[num] = (char)(array[num] ^ 103);
		}
		return new string(array);
	}
}
