/*
 * Keeps one storage device per gamepad player, in four slots, and drives the guide's storage
 * device selector to fill them. The prompt methods set the current Player, optional success and
 * fail callbacks, and a per-player flag. Update scans the players in order and opens the selector
 * asynchronously for the first flagged player whose device is missing, disconnected or marked for
 * reshow, but only while the guide is not visible. The callback stores the chosen device, clears
 * that player's flags and invokes fail or success. The callbacks are shared by all players, so a
 * later prompt replaces an earlier one's handlers.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

namespace Pwned
{
	public class StorageDeviceManager : GameComponent
	{
		public PlayerIndex Player { get; private set; }

		/// <summary>
		/// Every per-player array is indexed by (int)PlayerIndex, 0 to 3.
		/// </summary>
		private StorageDevice[] devices = new StorageDevice[4];
		private bool[] wasDeviceConnected = new bool[4];
		private bool[] showDeviceSelector = new bool[4];
		private bool[] reshowDeviceSelector = new bool[4];
		/// <summary>
		/// Set once the selector is started and cleared in the callback, so the selector is not
		/// started again while a call is pending.
		/// </summary>
		private bool [] haveShown = new bool[4];
		private bool[] promptForDisconnectForced = new bool[4];

		private IPwnedMainMenu mainmenu;

		private EventHandler<EventArgs> success;
		private EventHandler<EventArgs> fail;

		public StorageDeviceManager(Game game) : base(game) 
		{	
			mainmenu = (IPwnedMainMenu)game.Services.GetService(typeof(IPwnedMainMenu));
		}

		/// <summary>
		/// Clears both callbacks, and sets the flag only when the player has no connected device.
		/// </summary>
		public void PromptForDevice(PlayerIndex player)
		{
			success = null;
			fail = null;
			Player = player;
			if(devices[(int)player] == null ||  (devices[(int)player] != null && !devices[(int)player].IsConnected))
				showDeviceSelector[(int)player] = true;
		}

		public void PromptForDevice(PlayerIndex player, EventHandler<EventArgs> success, EventHandler<EventArgs> fail)
		{
			this.success = success;
			this.fail = fail;
			Player = player;
			if(devices[(int)player] == null || (devices[(int)player] != null && !devices[(int)player].IsConnected))
				showDeviceSelector[(int)player] = true;
		}

		/// <summary>
		/// Drops the current device so the selector opens even if a connected device exists.
		/// </summary>
		public void ForcePromptForDevice(PlayerIndex player, EventHandler<EventArgs> success, EventHandler<EventArgs> fail)
		{
			this.success = success;
			this.fail = fail;
			Player = player;
			devices[(int)player] = null;
			showDeviceSelector[(int)player] = true;
		}

		/// <summary>
		/// Only clears the slot; it does not set the flag, so no selector opens until a prompt
		/// call.
		/// </summary>
		public void ResetDeviceFor(PlayerIndex player)
	    {
		    devices[(int)player] = null;
	    }

		public StorageDevice Device
		{
			get
			{
				if(devices[(int)Player] != null && devices[(int)Player].IsConnected)
					return devices[(int)Player];
				return null;
			}
		}

		public override void Update(GameTime gameTime)
		{
			int k = -1;

			for( int i = 0; i < 4; i++)
			{
				// Detects a device that was connected last frame and is now disconnected.
				if(devices[i] != null && !devices[i].IsConnected && wasDeviceConnected[i])
					promptForDisconnectForced[i] = true;

				try
				{
				    if (!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
					{
						if(showDeviceSelector[i])
						{
							if (devices[i] == null || devices[i] != null && !devices[i].IsConnected || reshowDeviceSelector[i])
							{
								k = i;
								
								// Only one player is chosen per Update, with lower indices first.
								// The break also skips updating wasDeviceConnected for this player
								// and any later ones this frame.
								break;
							}
								
						}
						else if(promptForDisconnectForced[i])
						{
						    promptForDisconnectForced[i] = false;
						}

					}
				}
				catch (StorageDeviceNotConnectedException)
				{
				}

				wasDeviceConnected[i] = devices[i] != null && devices[i].IsConnected;
			}
			
			if(k > -1 && haveShown[k] == false)
			{
				// k is passed as the async state so the callback knows which slot to fill.
				Microsoft.Xna.Framework.GamerServices.Guide.BeginShowStorageDeviceSelector((PlayerIndex)k, 0, 0,
					new AsyncCallback(deviceSelectorCallback), k);
				haveShown[k] = true;
			}	
		}

		private void deviceSelectorCallback(IAsyncResult ar)
		{
			int playerIndex = (int)ar.AsyncState;
			haveShown[playerIndex] = false;
			showDeviceSelector[playerIndex] = false;
			devices[playerIndex] = Microsoft.Xna.Framework.GamerServices.Guide.EndShowStorageDeviceSelector(ar);
			// A null or disconnected result counts as failure. Both callbacks receive a null
			// sender.
			if (devices[playerIndex] == null || devices[playerIndex] != null && !devices[playerIndex].IsConnected)
			{
				if (fail != null)
					fail(null, new EventArgs());
			}
			else if (success != null)
			{
				success(null, new EventArgs());
			}
		}
	}
}
