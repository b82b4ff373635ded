/*
 * Reads and writes each player's settings, saved-game list, statistics and numbered save slots as
 * XML files inside one storage container. Every public load, save or delete first calls
 * GetContainerFor, which blocks until the player picks a storage device and reuses the open
 * container only while it belongs to the same player and its device is still connected. Loads that
 * fail for any reason write a fresh default object back and return it, except LoadGame, which
 * returns a blank SavedGame only when parsing fails.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace Pwned
{
    class StorageComponent : GameComponent, IPwnedStorage
    {
		private IPwnedOptionsMenu options;

		StorageContainer container;
		PlayerIndex containerIndex;

        #region Startup

        public StorageComponent(Game game)
            : base(game)
        {
            Enabled = false;
            game.Services.AddService(typeof(IPwnedStorage), this);
        }

        public void PostInit()
        {
			options = (IPwnedOptionsMenu)Game.Services.GetService(typeof(IPwnedOptionsMenu));

            // The component stays disabled until PostInit has resolved its dependency.
            Enabled = true;
        }

        #endregion

		public void ResetContainerFor()
		{
			// Setting the index to -1 means no real player matches, so the next request opens a
			// new container.
			if (container != null) container.Dispose();
			container = null;
			containerIndex = (PlayerIndex)(-1);
		}

		private void GetContainerFor(PlayerIndex playerIndex)
		{
			Pwned.deviceManager.PromptForDevice(playerIndex);

			// Loops for as long as no device has been chosen; there is no timeout. A cancelled
			// selector is raised again.
			while (Pwned.deviceManager.Device == null)
			{
				Game.Tick();
				Pwned.deviceManager.PromptForDevice(playerIndex);
			}

			// An open container is kept only for the same player on a still-connected device;
			// otherwise it is disposed before a new one is opened.
			if (container != null)
			{
				if (containerIndex != playerIndex)
				{
					container.Dispose();
					container = null;
				}
				else
				{
					if (container.StorageDevice.IsConnected == false)
					{
						container.Dispose();
						container = null;
					}
				}
			}

			if (container == null)
			{
				// All files below are paths inside this one container.
				container = Pwned.deviceManager.Device.OpenContainer("Pwned");
				containerIndex = playerIndex;
			}
		}

		public Settings LoadSettings(PlayerIndex player)
		{
			GetContainerFor(player);

            Settings s = new Settings();
			string filename = Path.Combine(container.Path, "settings.xml");
			Stream stream = null;
			try
			{
				stream = File.OpenRead(filename);
				XmlSerializer ser = new XmlSerializer(typeof(Settings));
				s = (Settings)ser.Deserialize(stream);
			}
			catch
			{
				// A missing or unreadable file lands here: the default Settings is written back so
				// the next load finds a valid file.
				if (stream != null) stream.Close();
				SaveSettings(player,s);
			}
			if (stream != null) stream.Close();
			// Shadows is forced On after every load, whatever value was stored.
			s.Shadows = Settings.ShadowsEnum.On;
			return s;
		}

		public void SaveSettings(PlayerIndex player, Settings s)
		{
			GetContainerFor(player);

			string filename = Path.Combine(container.Path, "settings.xml");

			// The old file is removed first, then recreated and serialized in full.
			if (File.Exists(filename))
			{
				File.Delete(filename);
			}
			Stream stream = File.Open(filename, FileMode.Create);
			XmlSerializer ser = new XmlSerializer(typeof(Settings));
			ser.Serialize(stream, s);
			stream.Close();
		}

		public SavedGameList LoadSavedGameList(PlayerIndex playerIndex)
		{
			GetContainerFor(playerIndex);

			SavedGameList savedGames = new SavedGameList();
			string filename = Path.Combine(container.Path, "savedgamelist.xml");
			Stream stream = null;
			
			try
			{
				stream = File.OpenRead(filename);
				XmlSerializer ser = new XmlSerializer(typeof(SavedGameList));
				savedGames = (SavedGameList)ser.Deserialize(stream);
			}
			catch
			{
				if (stream != null) stream.Close();
				SaveSavedGameList(playerIndex, savedGames);
			}
			if (stream != null) stream.Close();
			return savedGames;
		}

		public void SaveSavedGameList(PlayerIndex playerIndex, SavedGameList savedGames)
		{
			GetContainerFor(playerIndex);

			string filename = Path.Combine(container.Path, "savedgamelist.xml");

			if (File.Exists(filename))
			{
				File.Delete(filename);
			}
			Stream stream = File.Open(filename, FileMode.Create);
			XmlSerializer ser = new XmlSerializer(typeof(SavedGameList));
			ser.Serialize(stream, savedGames);
			stream.Close();
		}

		public Stats LoadStats(PlayerIndex playerIndex)
		{
			GetContainerFor(playerIndex);

			Stats stats = new Stats();
			string filename = Path.Combine(container.Path, "stats.xml");
			Stream stream = null;
			
			try
			{
				stream = File.OpenRead(filename);
				XmlSerializer ser = new XmlSerializer(typeof(Stats));
				stats = (Stats)ser.Deserialize(stream);
			}
			catch
			{
				if (stream != null) stream.Close();
				SaveStats(playerIndex, stats);
			}
			if (stream != null) stream.Close();
			return stats;
		}

		public void SaveStats(PlayerIndex playerIndex, Stats stats)
		{
			GetContainerFor(playerIndex);

			string filename = Path.Combine(container.Path, "stats.xml");

			if (File.Exists(filename))
			{
				File.Delete(filename);
			}
			Stream stream = File.Open(filename, FileMode.Create);
			XmlSerializer ser = new XmlSerializer(typeof(Stats));
			ser.Serialize(stream, stats);
			stream.Close();
		}

        public void SaveGame(int i, SavedGame g, PlayerIndex playerIndex)
        {
			GetContainerFor(playerIndex);

			// Slot files are named from the index, so slot 3 becomes slot3.xml.
			string filename = Path.Combine(container.Path, "slot" + i.ToString() + ".xml");

            // The save time is stamped onto the passed object before serializing, so the caller's
            // instance changes too.
            g.savedDate = DateTime.Now;

            if (File.Exists(filename))
            {
                File.Delete(filename);
            }
            Stream stream = File.Open(filename, FileMode.Create);
            XmlSerializer ser = new XmlSerializer(typeof(SavedGame));
            ser.Serialize(stream, g);
            stream.Close();
        }

        public SavedGame LoadGame(int i, PlayerIndex playerIndex)
        {
			GetContainerFor(playerIndex);
			
			string filename = Path.Combine(container.Path, "slot" + i.ToString() + ".xml");
            // The file is opened outside the try, so a missing slot file throws to the caller
            // instead of yielding a blank game.
            Stream stream = File.OpenRead(filename);
            XmlSerializer ser = new XmlSerializer(typeof(SavedGame));

			SavedGame game = new SavedGame();

			// A parse failure is swallowed and the blank SavedGame created above is returned; the
			// stream is closed either way.
			try
			{
				game = (SavedGame)ser.Deserialize(stream);
			}
			catch
			{
			}
			finally
			{
				stream.Close();
			}

            return game;
        }

		public void DeleteGame(int i, PlayerIndex playerIndex)
		{
			GetContainerFor(playerIndex);

			string filename = Path.Combine(container.Path, "slot" + i.ToString() + ".xml");

			// Deleting a slot with no file does nothing.
			if (File.Exists(filename))
			{
				File.Delete(filename);
			}
		}
    }
}
