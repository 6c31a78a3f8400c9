/*
 * Gathers string helpers: a Reporter that lays rows out as fixed-width text columns, joining
 * helpers for lists, article and title-case helpers, number-to-words conversion, and reversible
 * text encoding. SideBySide merges several reporters into one by matching the first cell of their
 * rows. Both Reporter output and SideBySide rely on JoinAsString.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

public static class StringUtilities
{
	/// <summary>
	/// Collects rows of cells and renders them as a titled, left-aligned text table; rows may
	/// differ in length.
	/// </summary>
	public class Reporter
	{
		public Reporter(string title = "Reporter Output", bool useMonospaceFlags = false, int defaultColWidth = 20, string colSeparator = " | ", string emptyCellContent = "-")
		{
			this.title = title;
			this.defaultColWidth = defaultColWidth;
			this.colSeparator = colSeparator;
			this.emptyCellContent = emptyCellContent;
			headerRow = new List<string>();
			rows = new List<List<string>>();
			this.useMonospaceFlags = useMonospaceFlags;
		}

		// Properties
		public string title { get; set; }
		private List<string> headerRow { get; set; }
		public List<List<string>> rows { get; set; }
		private bool useMonospaceFlags { get; set; }
		public string emptyCellContent { get; set; }

		// Layout properties
		int defaultColWidth;
		string colSeparator;
		Dictionary<int, int> colWidths = new Dictionary<int, int>();
		/// <summary>
		/// Widest row seen so far, kept by SetHeaderRow and AddRow; it starts at 1, so output
		/// always has at least one column.
		/// </summary>
		int maxRowLength = 1;

		// Public methods
		public void SetHeaderRow(List<string> row)
		{
			headerRow = row;
			maxRowLength = Math.Max(headerRow.Count, maxRowLength);
			// The header is stored as the first entry of rows, so GetOutput prints it like any
			// other row.
			rows.Insert(0, row);
		}

		public void SetHeaderRow(params string[] row)
		{
			SetHeaderRow(row.ToList());
		}

		public void SetColWidth(int col, int width)
		{
			// A width of 0 here means GetOutput uses defaultColWidth for that column.
			colWidths[col] = width;
		}

		public void AddRow(params string[] row)
		{
			AddRow(row.ToList());
		}

		public void AddRow(List<string> row)
		{
			rows.Add(row);
			maxRowLength = Math.Max(row.Count, maxRowLength);
		}

		public string GetOutput()
		{
			var builder = new StringBuilder();
			if (useMonospaceFlags)
				builder.AppendLine("<monospace>");

			builder.AppendLine(title);

			foreach (var row in rows)
			{
				// Fill out empty cells
				string[] normalizedRow = new string[maxRowLength];
				// Every row is padded to maxRowLength so each line has the same number of cells.
				normalizedRow.Fill(emptyCellContent);
				for (int i = 0, iL = row.Count; i < iL; i++)
				{
					normalizedRow[i] = row[i];
				}

				// Format everything
				for (int i = 0; i < maxRowLength; i++)
				{
					// Figure out appropriate col width
					int colWidth = 0;
					colWidths.TryGetValue(i, out colWidth);
					if (colWidth == 0)
						colWidth = defaultColWidth;

					// Get cell content
					string cell = normalizedRow[i];

					// Left-align text
					string leftAlignString = "{0," + (-colWidth) + "}";
					// Cells are cut to the width and then padded on the right: with width 5,
					// "abcdefg" becomes "abcde" and "ab" becomes "ab" plus three spaces.
					normalizedRow[i] = string.Format(leftAlignString, cell.Substring(0, Math.Min(cell.Length, colWidth)));
				}

				// Outer separators frame the row, and Trim removes their outer spaces, so " | a |
				// b | " prints as "| a | b |".
				builder.AppendLine((colSeparator + StringUtilities.JoinAsString(normalizedRow, colSeparator, false) + colSeparator)
					.Trim());
			}

			if (useMonospaceFlags)
				builder.AppendLine("</monospace>");

			return builder.ToString();
		}
	}

	// Methods
	public static string GenerateRandomString(int length)
	{
		var builder = new StringBuilder();
		for (int i = 0; i < length; i++)
		{
			// Next's upper bound is exclusive, so the codes are 65 to 90 (A to Z), then
			// lowercased.
			builder.Append((char)suRNG.Next(65, 65 + 26));
		}

		return builder.ToString().ToLower();
	}

	private static System.Random suRNG = new System.Random();
	private static char[] vowels = new char[] { 'a', 'e', 'i', 'o', 'u' };
	/// <summary>
	/// Prefix a word with the appropriate A or AN, depending on the first letter
	/// </summary>
	/// <param name="word"></param>
	/// <returns></returns>
	public static string AorAn(this string word)
	{
		if (word != null && word.Length > 0)
		{
			// Only the first character is checked, lowercased: "Apple" gives "an Apple" and "hour"
			// gives "a hour".
			bool useAn = vowels.Contains(word.ToLower()[0]);

			return (useAn ? "an" : "a") + " " + word;
		}
		else
		{
			return string.Empty;
		}
	}
	public static string StringToTitleCase(this string word)
	{
		// An empty word throws; SentenceToTitleCase skips the empty words of a double separator.
		if (string.IsNullOrEmpty(word))
			throw new Exception("Cannot convert null or zero-length string to proper case.");

		string firstLetter = word.Substring(0, 1).ToUpper();
		if (word.Length > 1)
			firstLetter += word.Substring(1);
		return firstLetter;
	}
	public static string SentenceToTitleCase(string sentence, char separator = ' ')
	{
		// Removing empty entries means a doubled separator never produces an empty word here.
		var parts = sentence.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries).Select(substring =>
		{
			return StringToTitleCase(substring);
		}).ToList();

		return parts.JoinAsString(Convert.ToString(separator));
	}

	public static string[] ConvertToStringArray<T>(this IEnumerable<T> enumerable)
	{
		return enumerable.Select(x =>
		{
			return x.ToString();
		}).ToArray();
	}

	public static string JoinAsString<T>(this IEnumerable<T> enumerable, string delimiter, bool smartSpacing = true)
	{
		if (delimiter == null)
			delimiter = string.Empty;
		else
			delimiter = smartSpacing && delimiter.Length > 0 ? (delimiter + " ") : delimiter;
		return string.Join(delimiter, enumerable.ConvertToStringArray());
	}

	public static string JoinAsString<T>(this IEnumerable<T> enumerable, string delimiter, string conjunction, bool oxfordComma = true, bool smartSpacing = true)
	{
		// The sequence is enumerated several times (Count, First, Take, Last), so it should give
		// the same items each time.
		int count = enumerable.Count();
		if (count == 0)
			return null;
		if (count == 1)
			return enumerable.First().ToString();
		else if (count == 2)
		{
			if (smartSpacing)
				conjunction = " " + conjunction;
			// For two items "and" becomes " and ", giving "a and b".
			return enumerable.JoinAsString(conjunction, smartSpacing);
		}
		else
		{
			// For three items the head is "a, b"; the delimiter becomes ", " and the conjunction
			// "and ".
			string head = enumerable.Take(count - 1).JoinAsString(delimiter, smartSpacing);
			if (smartSpacing)
			{
				delimiter = delimiter.Length > 0 ? delimiter + " " : delimiter;
				conjunction = conjunction.Length > 0 ? conjunction + " " : conjunction;
			}
			// With the Oxford comma the result is "a, b, and c"; without it " and " gives "a, b
			// and c".
			if (oxfordComma)
				conjunction = delimiter + conjunction;
			else if (smartSpacing)
				conjunction = " " + conjunction;
			return (head + conjunction + enumerable.Last().ToString());
		}
	}

	public static Reporter SideBySide(this Reporter reporter, params Reporter[] otherReporters)
	{
		var reporters = new List<Reporter> { reporter }.Concat(otherReporters);
		// Keys are the first cell of every row in every reporter, header rows included, in
		// reporter order and then row order.
		var allKeys = reporters.SelectMany(rep => rep.rows, (rep, r) => r[0]);

		var allRowLists = reporters.Select(rep => rep.rows).ToList();

		// Combine columns
		var consolidatedRows = new OrderedDictionary();
		foreach (var key in allKeys)
		{
			// Add unseen keys in order
			if (!consolidatedRows.Contains(key))
			{
				var row = new string[reporters.Count()];
				// Each key gets one slot per reporter, prefilled with the first reporter's
				// empty-cell text, so reporters that lack a key show a placeholder.
				row.Fill(reporter.emptyCellContent);
				consolidatedRows.Add(key, row);
			}
		}

		// Build a consolidated display
		int repCount = reporters.Count();
		for (int i = 0; i < repCount; i++)
		{
			var rows = allRowLists[i];

			foreach (var row in rows)
			{
				var consolidatedRow = (string[])consolidatedRows[row[0]];
				// The rest of the row, after the key, is joined with "; " into reporter i's slot;
				// a key repeated within one reporter keeps only its last row.
				consolidatedRow[i] = row.Skip(1).JoinAsString("; ", false);
			}
		}

		// Display the output!
		var masterReporter = new Reporter(reporters.Select(rep => rep.title).JoinAsString("/", false), false, 20);
		// The merged table's title joins the titles with "/", and its header is "Keys" followed by
		// each title.
		masterReporter.SetHeaderRow(new List<string> { "Keys" }.Concat(reporters.Select(rep => rep.title)).ToList());
		foreach (var key in consolidatedRows.Keys)
		{
			var row = new List<string>() { (string)key };
			var consolidatedRow = (string[])consolidatedRows[key];
			foreach (var rowPart in consolidatedRow)
			{
				row.Add(rowPart);
			}
			masterReporter.AddRow(row.ToList());
		}

		return masterReporter;
	}

	private static Dictionary<int, string> _smallDigits = new Dictionary<int, string>
	{
		{ 0, "zero" },
		{ 1, "one" },
		{ 2, "two" },
		{ 3, "three" },
		{ 4, "four" },
		{ 5, "five" },
		{ 6, "six" },
		{ 7, "seven" },
		{ 8, "eight" },
		{ 9, "nine" },
		{ 10, "ten" },
		{ 11, "eleven" },
		{ 12, "twelve" },
		{ 13, "thirteen" },
		{ 14, "fourteen" },
		{ 15, "fifteen" },
		{ 16, "sixteen" },
		{ 17, "seventeen" },
		{ 18, "eighteen" },
		{ 19, "nineteen" }
	};
	/// <summary>
	/// Array keys are matched by reference, so these tables are only scanned, never indexed.
	/// </summary>
	private static Dictionary<int[], string> _tens = new Dictionary<int[], string>
	{
		{ new [] { 20, 29 } ,"twenty" },
		{ new [] { 30, 39 } ,"thirty" },
		{ new [] { 40, 49 },"forty" },
		{ new [] { 50, 59 },"fifty" },
		{ new [] { 60, 69 },"sixty" },
		{ new [] { 70, 79 },"seventy" },
		{ new [] { 80, 89 },"eighty" },
		{ new [] { 90, 99 },"ninety" },
	};
	/// <summary>
	/// The ranges do not overlap, so the scan order does not change the result.
	/// </summary>
	private static Dictionary<int[], string> _approximateRanges = new Dictionary<int[], string>
	{
		{ new [] { 0, 0 }, "zero" },
		{ new [] { 1, 1 }, "one" },
		{ new [] { 2, 2 }, "a couple" },
		{ new [] { 3, 4 }, "a few" },
		{ new [] { 5, 7 }, "half a dozen" },
		{ new [] { 8, 12 }, "a dozen" },
		{ new [] { 13, 1000 }, "many" }
	};
	/// <summary>
	/// Converts an integer value to plain English. Get the number 478 inside of a sentence.
	/// </summary>
	/// <param name="digit">Number to convert.</param>
	/// <param name="approximate">Should the number be represented approximately using ranges (0-1 maps to 'zero', etc.</param>
	/// <returns>English representation of the integer input, or 'countless' for totally huge quantities.</returns>
	public static string DigitToWord(this int digit, bool approximate = false)
	{
		// Approximate mode: 6 gives "half a dozen"; values above 1000 or below 0 match no range
		// and give "countless".
		if (approximate)
		{
			foreach (var kvp in _approximateRanges)
			{
				var range = kvp.Key;
				if (digit >= range[0] && digit <= range[1])
				{
					return kvp.Value;
				}
			}
			return "countless";
		}
		else
		{
			// Values below 20 are looked up directly in the small-number table.
			if (digit < 20)
				return _smallDigits[digit];

			foreach (var kvp in _tens)
			{
				var range = kvp.Key;
				if (digit >= range[0] && digit <= range[1])
				{
					// 47 falls in the 40–49 range, and its remainder 7 gives "forty-seven"; 40
					// gives just "forty".
					int remainder = (digit % 10);
					if (remainder > 0)
						return kvp.Value + "-" + _smallDigits[remainder];
					else
						return kvp.Value;
				}
			}
			// Values of 100 or more match no tens range and return null.
			return null;
		}
	}

	internal static string Encode(string text)
	{
		// Encoding takes the UTF-8 bytes, XORs each with 72, then Base64-encodes the result.
		byte[] textBytes = System.Text.UTF8Encoding.UTF8.GetBytes(text);

		// Bitwise XOR the input name
		for (int i = 0; i < textBytes.Length; i++)
			textBytes[i] = (byte)(textBytes[i] ^ 72);

		// Convert to base64 encoding
		string base64 = Convert.ToBase64String(textBytes);

		return base64;
	}
	internal static string Decode(string text)
	{
		// XOR with the same value is its own inverse, so Decode(Encode(s)) returns s; input that
		// is not Base64 makes FromBase64String throw.
		byte[] textBytes = Convert.FromBase64String(text);

		for (int i = 0; i < textBytes.Length; i++)
			textBytes[i] = (byte)(textBytes[i] ^ 72);

		string retVal = UTF8Encoding.UTF8.GetString(textBytes);

		return retVal;
	}
}
