/*
 * Shows a scrolling credits screen built on ScrollComponent and hands control back to the
 * game-over screen when it is dismissed. Activate sets the title, lets the base activate for the
 * given player, then builds the text block; Update adds a constant drift to the scroll speed each
 * frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Pwned
{
    class CreditsComponent : ScrollComponent,IPwnedCredits
    {
        #region Creation

        public CreditsComponent(Game game)
            : base(game)
        {
            game.Services.AddService(typeof(IPwnedCredits), this);
        }

        /// <summary>
        /// After the base has deactivated, the base's gameover component is activated again.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();

            gameover.Activate();
        }

        public void Activate(PlayerIndex player)
        {
			title = Strings.PwnedCredits;

			// The title and its measured size are set before base.Activate runs.
			titlesize = titlefont.MeasureString(title);
			
			base.Activate(player);


// The text block is created after base.Activate, from the base's textbox and fonts; lines are
// separated by \n, and blank lines space out the sections.
mText = new TextBlock(textbox, font, buttonfont,
"\n" +
"\n" +
Strings.CreatedBy + "\n" +
"Sam Archer & Dan Fielding\n" +
"http://studio.example\n" +
"\n" +
"Photography By\n" +
"Ted Fielding\n" +
"\n" +
Strings.PlayTestingBy + "\n" +
"Rob, Linda & Oscar\n" +
"LanternWorks\n" +
"Peter Lang\n" +
"HarborPlayer\n" +
"MarshFrog\n" +
"\n" +
"\n" +
Strings.HelloTo + "\n" +
"Nora, Felix & Ida\n" +
"Carl, Irene, Toby & Ross\n" +
"Mom, Dad, Henry & Joan\n" +
"Linda, Leo & Oscar\n" +
"Rob Turner\n" +
"Thunderhead & clan\n" +
"NeonGamer\n" + 
"\n" +
"\n" +
"Dan would like to thank\n" +
"Mom, Dad and the Fam Damily\n" +
"The aurora borealis for motivation\n" +
"...and YOU!\n" +
"\n" +
"\n" +
"Special Thanks to\n" +
"Paul Mercer\n" +
"Ziggyware\n" +
"Vance\n" +
"Gil Norton\n" +
"Mara Quill\n" +
"and many other XNA community members who wrote great tutorials and explained how the magic happens\n" +
"\n" +
"\n" +
"Extra Special Thanks to\n" +
"Ken & Hugh & Tessa\n" +
"http://gamenews.example\n\n" +
"An awsome source of video game news and reviews");
        }


        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

			// base.Update has just set the speed from the sticks and keys, so adding one makes the
			// credits drift on their own.
			mText.Speed = mText.Speed  + 1;
		}

        #endregion
    }
}
