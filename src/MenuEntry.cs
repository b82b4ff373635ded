/*
 * A menu item with display text and two events: Selected is raised with SelectArgs carrying the
 * choosing player's index and a back flag, and Action with empty arguments. Each event is raised
 * only when a handler is attached; handlers such as the difficulty menu cast the arguments back to
 * SelectArgs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Pwned
{
	public class SelectArgs : EventArgs
	{
		public PlayerIndex playerIndex;
		public bool back;
		public SelectArgs(PlayerIndex playerIndex, bool back)
		{
			this.playerIndex = playerIndex;
			this.back = back;
		}
	}

	internal class MenuEntry : IMenuEntry
	{
		string text;
		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public event EventHandler<EventArgs> Selected;

		public event EventHandler<EventArgs> Action;

		/// <summary>
		/// invoked by menus that want to let entries perform custom behavior.
		/// </summary>
		public void OnSelectEntry(PlayerIndex playerIndex, bool back)
		{
			if (Selected != null)
				Selected(this, new SelectArgs(playerIndex, back));
		}

		public void OnActionEntry()
		{
			if (Action != null)
				Action(this, EventArgs.Empty);
		}

		public MenuEntry(string text)
		{
			this.text = text;
		}
	}
}
