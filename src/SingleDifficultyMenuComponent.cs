/*
 * A difficulty menu that registers itself as a game service in its constructor. PostInit fetches
 * the other menus and the board from the services, so it must run before any entry is chosen.
 * Activate rebuilds five entries: four difficulties sharing MenuEntrySelected, and a back entry.
 * The changing flag set by Activate(bool) decides where choices lead: a fresh choice opens the
 * single-player lobby and backing out returns to the network menu, while a change returns to the
 * board or, on back, the main menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Pwned
{
	internal class SingleDifficultyMenuComponent :
			MenuComponent, IPwnedSingleDifficultyMenu
	{
		private IPwnedMainMenu mainmenu;
		private IPwnedLobby lobby;
		private IPwnedSinglePlayer single;
		private IPwnedNetworkMenu networkMenu;
		private IPwnedBoard board;

		private bool changing;

		protected int selectedEntry = 0;
		protected int scrolledEntry = 0;

		public SingleDifficultyMenuComponent (Game game) : base (game) 
		{
			game.Services.AddService(typeof(IPwnedSingleDifficultyMenu), this);
			this.Enabled = false;
			this.Visible = false;
			menuTitle = Strings.SelectDifficulty;
		}
		
		public override void PostInit() 
		{
			mainmenu = (IPwnedMainMenu)Game.Services.GetService(typeof(IPwnedMainMenu));
			lobby = (IPwnedLobby)Game.Services.GetService(typeof(IPwnedLobby));
			single = (IPwnedSinglePlayer)Game.Services.GetService(typeof(IPwnedSinglePlayer));
			networkMenu = (IPwnedNetworkMenu)Game.Services.GetService(typeof(IPwnedNetworkMenu));
			board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
			
			base.PostInit();
		}
		
		
		

		private void BuildMenu()
		{
			//get rid of any old menu entries
			MenuEntries.Clear();

			MenuEntry newbieEntry = new MenuEntry(Strings.Newbie);
			newbieEntry.Selected += MenuEntrySelected;
			MenuEntries.Add(newbieEntry);

			MenuEntry noviceEntry = new MenuEntry(Strings.Novice);
			noviceEntry.Selected += MenuEntrySelected;
			MenuEntries.Add(noviceEntry);

			MenuEntry intermediateEntry = new MenuEntry(Strings.Intermediate);
			intermediateEntry.Selected += MenuEntrySelected;
			MenuEntries.Add(intermediateEntry);

			MenuEntry expertEntry = new MenuEntry(Strings.Expert);
			expertEntry.Selected += MenuEntrySelected;
			MenuEntries.Add(expertEntry);

			MenuEntry backEntry = new MenuEntry(Strings.GoBack);
			backEntry.Selected += MainMenu;
			MenuEntries.Add(backEntry);
		}

		public void Activate()
		{
			changing = false;
			BuildMenu();
			NewItemSelected();
			
			base.Activate();
		}

		public void Activate(bool changing)
		{
			// Activate() resets changing to false, so the flag has to be set after it.
			this.Activate();
			this.changing = changing;
		}

		private void MenuEntrySelected(Object sender, EventArgs e)
		{
			PlayerIndex playerIndex = ((SelectArgs)e).playerIndex;

			// The selected index is cast directly, so the entry order in BuildMenu must match the
			// SingleDifficultyLevel values.
			single.SetDifficulty((SingleDifficultyLevel)this.SelectedId);

			this.Deactivate();

			if (!changing)
			{
				lobby.Activate(playerIndex, "single");
			}
			else
			{
				board.Activate();
			}
		}

		protected override void OnCancel()
		{
			this.Deactivate();
			if (changing)
			{
				mainmenu.Activate();
			}
			else
			{
				networkMenu.Activate();
			}
		}

		protected override void NewItemSelected()
		{
			base.NewItemSelected();

			// Index 4 is the back entry and falls to the empty message.
			switch (SelectedId)
			{
				case 1:
					menuMessage = Strings.AnEasyGameForBeginners; break;
				case 2:
					menuMessage = Strings.AGameForMediumSkill; break;
				case 3:
					menuMessage = Strings.HardGame; break;
				case 0:
					menuMessage = Strings.NewbieDifficulty; break;
				default:
					menuMessage = ""; break;

			}

		}

		protected void MainMenu(object sender, EventArgs e)
		{
			this.Deactivate();
			if (changing)
			{
				mainmenu.Activate();
			}
			else
			{
				networkMenu.Activate();
			}
		}
	}
}
