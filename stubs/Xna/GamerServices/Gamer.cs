// Stand-in for XNA 3.1's Gamer and GamerCollection<T>: a gamer is a name and a tag, and a
// collection is a read-only list of them. SignedInGamers lists the local profiles signed in,
// in pad order (see SignedInGamer.cs).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        public string Gamertag { get; internal set; }
        public object Tag { get; set; }
        public static SignedInGamerCollection SignedInGamers { get { return SignedInGamer.all; } }
    }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> list) : base(list) { }
    }
}
