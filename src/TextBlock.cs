/*
 * Wraps a string into centred lines that fit a rectangle's width and scrolls them together up or
 * down inside it. The constructors lay out every line once, keeping a TextLine with position, text
 * and size for each; Update then moves all lines by Speed per step between two stop positions, and
 * Draw renders only lines inside the rectangle. One TextElement is reused for measuring and
 * drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace Pwned
{
	class TextBlock
    {
        /// <summary>
        /// Milliseconds until the next scroll step; Update resets it to 10 after each step.
        /// </summary>
        private double mScrollDelay = 10;
        private int mScrollSpeed = 1;
        /// <summary>
        /// Positive speed moves lines up, negative moves them down, and zero stops scrolling.
        /// </summary>
        public int  Speed{get{return mScrollSpeed;}set{mScrollSpeed = value;}}
		
		public TextBlock( Rectangle theArea, SpriteFont theFont, SpriteFont buttonFont, String theText )
		{
			mDisplayArea = theArea;
			mFont = theFont;
			// The placeholder text is replaced before every measure or draw, so it is never shown.
			textElement = new TextElement(theFont, buttonFont, "test", Color.White);
			
			CalculateTextDisplay( theText );
		}
		
		public TextBlock( Rectangle theArea, SpriteFont theFont, SpriteFont buttonFont, String theText, Texture2D mstag )
		{
			mDisplayArea = theArea;
			mFont = theFont;
			textElement = new TextElement(theFont, buttonFont, "test", Color.White);
			textElement.MSTag = mstag;
			
			CalculateTextDisplay( theText );
		}
		
		private void CalculateTextDisplay( String theText )
		{
			mTextLines = new List<TextLine>();
			String theCurrentLine = String.Empty;
			String theCurrentWord = String.Empty;
			// Lines are first stacked downward from the bottom edge of the area and shifted up
			// after the loop.
			int theCurrentHeight = mDisplayArea.Y + mDisplayArea.Height;
			
		    foreach(char c in theText.ToCharArray())
		    {
                // Words build up in theCurrentWord and join the line only at a space, so wrapping
                // breaks between words; the character that overflowed, even a space, starts the
                // word carried to the next line.
                if ((mFont.MeasureString(theCurrentLine + theCurrentWord + c).Length()) > mDisplayArea.Width)
				{
                    // A word too wide for an empty line is split here.
                    if (theCurrentLine == String.Empty)
                    {
                        theCurrentLine = theCurrentWord;
                        theCurrentWord = String.Empty;
                    }
					textElement.Text = theCurrentLine;
                    Vector2 lineSize = textElement.GetTextSize();
                    mTextLines.Add(new TextLine(new Vector2(mDisplayArea.Center.X - lineSize.X / 2, theCurrentHeight), theCurrentLine, mFont.MeasureString(theCurrentLine)));
					
					theCurrentHeight += mFont.LineSpacing;
                    theCurrentLine = string.Empty;
					theCurrentWord += c ;
				}
                else if (c == System.Convert.ToChar("\n"))
				{
                    if (theCurrentWord != String.Empty)
                    {
                        theCurrentLine += theCurrentWord;
                    }
                    else
                    {
                        // An empty word before a newline adds a space, so a blank line still gets
                        // a non-empty TextLine.
                        theCurrentLine += " ";
                    }
					theCurrentWord = String.Empty;
				
					textElement.Text = theCurrentLine;
                    Vector2 lineSize = textElement.GetTextSize();
						
					mTextLines.Add(new TextLine(new Vector2(mDisplayArea.Center.X - (lineSize.X / 2), 
													theCurrentHeight), theCurrentLine, mFont.MeasureString(theCurrentLine)));
					
					theCurrentHeight += mFont.LineSpacing;
                    theCurrentLine = string.Empty;
				}
                else
                {
                    theCurrentWord += c;
                    if (c == ' ')
					{
                        theCurrentLine += theCurrentWord;
                        theCurrentWord = String.Empty;
                    }
                }
		    }
		    
	     	String extra = theCurrentLine + theCurrentWord;
		    if (extra != "")
		    {
			    textElement.Text = extra;
			    Vector2 lineSize = textElement.GetTextSize();
						
			    mTextLines.Add( new TextLine( new Vector2( mDisplayArea.Center.X - 
								    (lineSize.X / 2), 
								    theCurrentHeight ), extra, mFont.MeasureString( extra ) ) );
		    }

             foreach (TextLine tl in mTextLines)
            {
                // Puts the first line one line spacing below the top of the area. Example: Y 100,
                // Height 300, LineSpacing 20 give a first line at 120, firstLineStopY 119 and
                // lastLineStopY 378, so with speed 1 upward scrolling stops with the last line's
                // top at 378, its bottom at 398 inside the area ending at 400.
                tl.Position.Y -= (mDisplayArea.Height - mFont.LineSpacing);
            }
            // Scroll limits: firstLineStopY is the first line's top resting place and
            // lastLineStopY is the lowest spot for the last line, about two line heights above
            // the bottom. Both index mTextLines[0], so empty text would throw here.
            firstLineStopY = (int)mTextLines[0].Position.Y - 1;
            lastLineStopY = firstLineStopY + (mDisplayArea.Height - mFont.LineSpacing * 2) - 1;
           
        }
        private int lastLineStopY;
        private int firstLineStopY;
		
		public bool CanScroll
        {
            get
            {
                // Mirrors the tests in Update, so it is true exactly when the next step would move
                // the lines; zero speed gives false.
                if (this.mScrollSpeed > 0)
                {
                    if (this.mTextLines[this.mTextLines.Count - 1].Position.Y > lastLineStopY)
                    {
                        return true;
                    }
                }
                else if (this.mScrollSpeed < 0)
                {
                    if (this.mTextLines[0].Position.Y < firstLineStopY)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

		public void Update( GameTime theGameTime )
		{
			// A step runs only when the countdown drops below zero, so each frame moves the text
			// at most one step; with frames longer than 10 ms that is every frame.
			mScrollDelay -= theGameTime.ElapsedGameTime.TotalMilliseconds;
			
			if (this.mScrollDelay < 0 )
			{
				this.mScrollDelay = 10;
               
                if (this.mScrollSpeed > 0)
                {
                    if (this.mTextLines[this.mTextLines.Count - 1].Position.Y > lastLineStopY)
                    {
                        foreach (TextLine tl in mTextLines)
                        {
                            tl.Position.Y -= mScrollSpeed;
                        }
                    }
                }
                else if (this.mScrollSpeed < 0)
                {
                    if (this.mTextLines[0].Position.Y < firstLineStopY)
                    {
                        foreach (TextLine tl in mTextLines)
                        {
                            tl.Position.Y -= mScrollSpeed;
                        }
                    }
                }
			}
			
		}
		
		public void Draw( SpriteBatch theBatch )
		{
			foreach( TextLine theLine in mTextLines )
			{
                // Lines whose top is at or above the area's top, or whose bottom runs past its
                // bottom edge, are skipped, so partly visible lines at either edge never draw.
                if( theLine.Position.Y + mFont.LineSpacing <= mDisplayArea.Y + mDisplayArea.Height && theLine.Position.Y > mDisplayArea.Y)
				{
					textElement.Text = theLine.Text;
					textElement.Position = theLine.Position;
                    if (theLine.Position.Y + textElement.GetTextSize().Y / 2.0f <= mDisplayArea.Y + mDisplayArea.Height)
                    {
                        textElement.Draw(theBatch);
                    }
				}
			}
		}
		
		private Rectangle mDisplayArea;
		private SpriteFont mFont;
		private List<TextLine> mTextLines;
        private TextElement textElement;
    }
}
