/*
 * Defines a coloured, optionally bold message record and a shared queue of such messages, next to
 * a static Log entry point.
 */
using System.Collections.Generic;

public static class Watcher
{
	public enum TextColours
	{
		Cyan,
		Black,
		Blue,
		Brown,
		DarkBlue,
		Green,
		Grey,
		LightBlue,
		Lime,
		Magenta,
		Maroon,
		Navy,
		Orange,
		Olive,
		Purple,
		Red,
		Silver,
		Teal,
		White,
		Yellow
	}

	public class WatcherMessage
	{
		public object obj;

		public bool bold;

		public Watcher.TextColours colour = Watcher.TextColours.White;

		public WatcherMessage(object o, bool b, Watcher.TextColours c)
		{
			this.obj = o;
			this.bold = b;
			this.colour = c;
		}
	}

	/// <summary>
	/// A capacity of 32 only presizes the queue; it grows beyond that, so it doesn't limit how many
	/// messages wait.
	/// </summary>
	public static Queue<Watcher.WatcherMessage> QueuedMessages = new Queue<Watcher.WatcherMessage>(32);

	public static void Log(object obj, Watcher.TextColours colour = Watcher.TextColours.White, bool bold = false)
	{
	}
}
