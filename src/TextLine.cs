/*
 * A string together with a Vector2 position and a Vector2 size, kept in public fields that the
 * constructor fills.
 */
using Microsoft.Xna.Framework;

namespace Pwned
{
    internal class TextLine
    {
        public Vector2 Position;
        public string Text;
        public Vector2 Size;

        public TextLine(Vector2 thePosition, string theText, Vector2 theSize)
        {
            Position = thePosition;
            Text = theText;
            Size = theSize;
        }
    }
}
