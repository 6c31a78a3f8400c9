using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Random word generation and censoring. The banned list must be loaded before IsBanned or
/// GenerateWord is used.
/// </summary>
public static class TextGenerator
{
	private static System.Random tuRNG = new System.Random();

	private static HashSet<string> bannedWords = new HashSet<string>();

	/// <summary>
	/// Weights are relative, not percentages, so the selection code must not require them to add up
	/// to 100.
	/// </summary>
	private static Dictionary<string, float> vowelWeights = new Dictionary<string, float>
	{ {"a", 8.167f}, {"e", 13.0001f}, {"i", 6.966f}, {"o", 7.507f}, {"u", 2.758f} };
	private static Dictionary<string, float> consonantWeights = new Dictionary<string, float>
	{ {"b", 1.492f}, {"c", 2.782f}, {"d", 4.253f}, {"f", 2.228f}, {"g", 2.015f},
		{"h", 6.094f}, {"j", 0.153f}, {"k", 0.772f}, {"l", 4.025f}, {"m", 2.406f},
		{"n", 6.749f}, {"p", 1.929f}, {"q", 0.095f}, {"r", 5.987f}, {"s", 6.327f},
		{"t", 9.056f}, {"v", 0.978f}, {"w", 2.360f}, {"x", 0.15f}, {"y", 1.974f}, {"z", 0.074f} };

	public static class AlmostEnglish
	{
		/// <summary>
		/// Generates an English-sounding, likely nonsense word from a set of syllables.
		/// </summary>
		/// <param name="minSyllables">The minimum number of syllables to use to construct the output word.</param>
		/// <param name="maxSyllables">The maximum number of syllables to use to construct the output word.</param>
		/// <returns></returns>
		public static string GenerateWord(int minSyllables = 2, int maxSyllables = 3)
		{
			List<string> syllables = new List<string>();

			// The bound is drawn again on every pass, so the count does not follow evenly from the
			// min and max. It can go above maxSyllables.
			for (int i = 0; i < tuRNG.Next(maxSyllables + 1) + minSyllables; i++)
				syllables.Add(Syllable());

			return syllables.JoinAsString(string.Empty, smartSpacing: false);
		}

		private static string V()
		{
			return vowelWeights.RandomElementByWeight((v) => v.Value).Key;
		}

		private static string C()
		{
			return consonantWeights.RandomElementByWeight((c) => c.Value).Key;
		}

		/// <summary>
		/// Create a "word" made of an English-sounding syllable.
		/// </summary>
		/// <returns></returns>
		private static string CV()
		{
			return C() + V();
		}

		private static string CVC()
		{
			return CV() + C(); ;
		}

		private static string Syllable()
		{
			// Each syllable pattern, V, CV or CVC, has an equal chance.
			return new List<string> { V(), CV(), CVC() }.Random();
		}
	}

	/// <summary>
	/// Learns which letter tends to follow each letter pair in the source words, and builds new
	/// words from those pairs.
	/// </summary>
	public class ThemedWords
	{
		List<string> sourceWords;
		public Dictionary<Tuple<string, string>, List<string>> data = new Dictionary<Tuple<string, string>, List<string>>();
		HashSet<Tuple<string, string>> starts = new HashSet<Tuple<string, string>>();
		HashSet<Tuple<string, string, string>> ends = new HashSet<Tuple<string, string, string>>();

		public ThemedWords(List<string> baseWords)
		{
			// Throws if the list is empty. A null list throws a NullReferenceException before
			// this.
			if (!baseWords.Any())
				throw new Exception("No source words found. ");

			LoadTheme(baseWords);
		}

		private void LoadTheme(List<string> baseWords)
		{
			// Save the word set to memory to recreate our data structure when we need/want to
			sourceWords = baseWords;

			foreach (var word in baseWords)
			{
				if (word.Length > 1)
				{
					// Only words of two or more letters give starting pairs. If none qualify,
					// starts stays empty and GenerateWord will fail.
					starts.Add(Tuple.New(word[0].ToString(), word[1].ToString()));
				}
				if (word.Length > 2)
				{
					for (int c = 0; (c < word.Length - 2); c++)
					{
						// Create a collection of letters mapping a 'seed' to its (possible) next letter
						var seed = Tuple.New(word[c].ToString(), word[c + 1].ToString());

						// Register how the sequence ends if there are only two letters left
						var endsWith = word[c + 2].ToString();
						// Records a triple as an ending only when its third letter is the last
						// letter of the word.
						if ((c + 2) == word.Length - 1)
							ends.Add(Tuple.New(seed.First, seed.Second, endsWith));

						if (data.ContainsKey(seed))
						{
							// If the seed already exists, add this letter as another possibility
							data[seed].Add(endsWith);
						}
						else
						{
							// Otherwise create a list for the seed with its first option letter
							data.Add(seed, new List<string>() { endsWith });
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns a random 'source' word, something related to the initial theming provided.
		/// </summary>
		/// <returns></returns>
		public string RandomSourceWord()
		{
			// Keeps the source list by reference, so later changes to the caller's list show up
			// here.
			return sourceWords.Random();
		}

		/// <summary>
		/// Constructs a new 'word' that has a 'feel' similar to a source word, randomly. No guarantee of real words, sad.
		/// </summary>
		/// <param name="minLength">The minimum length of characters generated for the output string, after the base 'seed'.</param>
		/// <param name="maxLength">The maximum length of characters generated for the output string, before a natural ender is found.</param>
		/// <param name="cleanWordsOnly">If '<c>true</c>', attempts to filter banned words and replace them with a random clean string. Not guaranteed, it will give up eventually.</param>
		/// <returns>A randomly generated, themed string.</returns>
		public string GenerateWord(int minLength = 4, int maxLength = 10, bool cleanWordsOnly = true)
		{
			bool cantTerminate = false;
			bool naturalEnd = false;
			string outputString = string.Empty;

			// Caps the rerolls spent on banned words. After 1000 tries the last word is returned,
			// even if it is banned.
			int maxTries = 1000;
			// Check for cutting off the string (need to find a valid word terminator)
			while (true && (!naturalEnd && !cantTerminate && (maxTries > 0)))
			{
				maxTries--;

				// Get a 'seed' (a collection of two letters) that we can randomly extend
				var seed = starts.Random();
				string first = seed.First;
				string second = seed.Second;

				string next = string.Empty;

				// Construct our string that will hold the generated letters
				List<string> output = new List<string>() { first, second };

				bool endFound = false;
				for (int i = 0; i < maxLength; i++)
				{
					// On the third+ letter, add in our 'anchor' letter to keep the first seed
					if (i > 1)
						output.Add(first);

					// If we're ready to terminate, add our second anchor letter and return to give the string an ending
					if (endFound)
					{
						output.Add(second);
						break;
					}

					// Generate a new letter
					try
					{
						// A pair with no known next letter throws KeyNotFoundException. The catch
						// below ends the word on purpose.
						next = data[Tuple.New(first, second)].Random();

						// If we're in the valid range 
						bool inRange = i >= minLength;
						// If our new letter is one we can terminate on
						bool canTerminate = ends.Contains(Tuple.New(first, second, next));

						// Look for a letter that would terminate our generation if there are 2 or fewer letters left AND the flag is still unset
						if (inRange && canTerminate)
							endFound = true;

						// Push these two into the seed (to keep this stateful)
						first = second;
						second = next;
					}
					catch
					{
						// Add the second letter into the output for the sake of not dying, and finalize it.
						output.Add(second);
						break;
					}
				}

				// Convert the chars to a string
				outputString = output.JoinAsString(string.Empty, smartSpacing: false);

				if (endFound && !(IsBanned(outputString) && cleanWordsOnly))
				{
					// If we found a natural ender/valid word, exit the generation loop and return
					naturalEnd = true;
				}

				// If the flag is set and this is a banned word, reroll
				if (!(IsBanned(outputString) && cleanWordsOnly))
				{
					// If the word is silly, but not banned or terminated, just use the naive generated one (once we get out of the loop)
					break;
				}
			}

			// Good string
			return outputString;
		}
	}

	/// <summary>
	/// Throws if the banned list is empty, so loading must come before any check.
	/// </summary>
	public static bool IsBanned(string word)
	{
		if (bannedWords.Count == 0)
			throw new Exception("No word blacklist found.");

		return bannedWords.Contains(word);
	}

	public static void LoadBannedList(HashSet<string> bannedWordList)
	{
		// Keeps the caller's set by reference, so later edits to that set change what counts as
		// banned.
		bannedWords = bannedWordList;
	}

	/// <summary>
	/// Modifies an input English word, 'randomly' shortening and replacing words with dummy replacements. Designed to replace already-bad words before they're hard to read, or will be considered a red alert in a Question popup.
	/// </summary>
	public static class Garbler
	{
		private static HashSet<string> wordReplacements = new HashSet<string>() { "-", "---", "--" };
		private static HashSet<string> cutOffs = new HashSet<string>() { "-" };

		public static string Garble(string input, float factor)
		{
			// factor must be 0 <= x <= 1
			factor = UnityEngine.Mathf.Clamp(factor, 0f, 1f);

			// If the factor is 0, return the input
			if (factor <= 0)
				return input;

			// Splits on spaces only and drops empty parts, so repeated spaces collapse into one in
			// the output.
			var originalSplit = input.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

			var output = new List<string>();

			foreach (var originalWord in originalSplit)
			{
				// Each word is garbled with probability factor. At 1 every word is changed.
				if (UnityEngine.Random.Range(0f, 1f) > factor)
				{
					// Chance to fail; use the original word!
					output.Add(originalWord);
					continue;
				}

				string outputWord = string.Empty;

				int inputWordLength = originalWord.Length;
				// If the word is over 3 characters, we'll do something goofy
				if (inputWordLength > 3)
				{
					// Integer halving. A 5-letter word keeps 2 letters, at the front or at the
					// back.
					var halfOfInput = (inputWordLength) / 2;

					// Having a 50/50 chance to trim the input removes most of the analogous patterns found on really terrible phrases
					if (UnityEngine.Random.Range(0, 2) == 0)
					{
						outputWord = originalWord.Substring(0, halfOfInput) + cutOffs.Random() + " " + wordReplacements.Random();
					}
					else
					{
						outputWord = wordReplacements.Random() + " " + cutOffs.Random() + originalWord.Substring(inputWordLength - halfOfInput, halfOfInput);
					}
				}
				else
				{
					// Word of 3 letters or fewer? Replace it whole-sale
					outputWord = wordReplacements.Random();
				}

				if (bannedWords.Contains(outputWord))
				{
					// Replace the word return value with simple cutoff
					outputWord = wordReplacements.Random();
				}

				output.Add(outputWord);
			}

			// Recombine the string as output
			return output.JoinAsString(" ", smartSpacing: false);
		}
	}
}
