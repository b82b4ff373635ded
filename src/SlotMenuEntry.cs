/*
 * A menu entry that also carries a slot number and a set of network session properties alongside
 * its text.
 */
using Microsoft.Xna.Framework.Net;

namespace Pwned
{
	internal class SlotMenuEntry : MenuEntry
	{
		private int slotId;
		private NetworkSessionProperties sessionProperties;

		public int SlotId
		{
			get { return slotId; }
			set { slotId = value; }
		}

		public NetworkSessionProperties SessionProperties
		{
			get { return sessionProperties; }
			set { sessionProperties = value; }
		}

		public SlotMenuEntry(string text) : base(text) { }
	}
}
