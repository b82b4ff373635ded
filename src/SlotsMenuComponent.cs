/*
 * Shows a menu of a player's saved chess boards, used both to save the current game and to load or
 * delete a save. Activate loads the player's saved-game list and sets the mode and title, and
 * BuildMenu turns the list into one entry per slot. Moving the highlight onto a slot loads that
 * save into a separate preview board, which Draw renders as a small 2D board beside the menu.
 * Choosing a slot starts an overwrite through the on-screen keyboard or restores the game into
 * ChessGame, and a second action on it asks to confirm a delete. Names and saves go through the
 * storage service and are only written when the owning player is signed in.
 */
using Pwned.Chess;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using static Pwned.GameLibrary;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;
using Game = Microsoft.Xna.Framework.Game;

namespace Pwned
{
    class SlotsMenuComponent : MenuComponent, IPwnedSlotsMenu
    {
        /// <summary>
        /// Service references stay null until PostInit resolves them from the game's service
        /// container, so the menu must not be activated before then.
        /// </summary>
        IPwnedBoard board;
        /// <summary>
        /// Saving or Loading: decides whether a "new saved game" entry is offered and what choosing
        /// a slot does.
        /// </summary>
        SlotState slotState;
        IPwnedMainMenu mainmenu;
        IPwnedGameOver gameover;
        IPwnedPiece pieceManager;
        IMessageDisplay messageDisplay;
        IPwnedCheck check;
        IPwnedInput input;
        Object stateobj;
        IPwnedStorage storage;
        IPwnedMessageBox messageBox;
        /// <summary>
        /// Slot chosen for an overwrite, kept from SlotSelected until the keyboard callback
        /// DoSaveGameSlot writes to it.
        /// </summary>
        int saveSlotId;
        /// <summary>
        /// Slot chosen for deletion, kept from SlotActioned until the confirm callback DoDeleteGame
        /// uses it.
        /// </summary>
        int deleteSlotId;
        IPwnedNetwork network;
        /// <summary>
        /// Preview text for the highlighted slot, built in NewItemSelected and copied into the menu
        /// message.
        /// </summary>
        string statsmessage = "";
        SpriteFont statsfont;
        /// <summary>
        /// True only while a slot entry is highlighted; Draw then renders board2d.
        /// </summary>
        bool draw2d;
        Texture2D squaretexture;
        /// <summary>
        /// Slot id to display name map for the active player, loaded in Activate and read by
        /// BuildMenu.
        /// </summary>
        SavedGameList savedGames;
        /// <summary>
        /// Banner text naming whose boards are shown, set in SetMenuTitle and drawn under the
        /// title.
        /// </summary>
        string thisuser;
        protected int selectedEntry;
        protected int scrolledEntry;

        /// <summary>
        /// Board used only for the preview drawing; it is replaced each time a slot entry is
        /// highlighted, so the live game board is never touched.
        /// </summary>
        global::Pwned.Chess.Board board2d = new global::Pwned.Chess.Board();
        /// <summary>
        /// Piece sprites indexed by the integer value of PieceType; LoadContent fills index 0 king,
        /// 1 queen, 2 rook, 3 bishop, 4 knight, 5 pawn.
        /// </summary>
        Texture2D[] wtextures = new Texture2D[6];
        Texture2D[] btextures = new Texture2D[6];

        /// <summary>
        /// Registers itself as the IPwnedSlotsMenu service so other components can find it, and
        /// starts hidden and disabled until Activate is called.
        /// </summary>
        public SlotsMenuComponent(Game game)
            : base(game)
        {
            game.Services.AddService(typeof(IPwnedSlotsMenu), this);
            this.Enabled = false;
            this.Visible = false;
            menuTitle = "";
            this.stateobj = "DoSaveGame for Player One";
        }

        public override void PostInit()
        {
            // Each lookup casts the service to its interface, so a service registered under that
            // key with another type would throw here.
            mainmenu = (IPwnedMainMenu)Game.Services.GetService(typeof(IPwnedMainMenu));
            pieceManager = (IPwnedPiece)Game.Services.GetService(typeof(IPwnedPiece));
            messageDisplay = (IMessageDisplay)Game.Services.GetService(typeof(IMessageDisplay));
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            check = (IPwnedCheck)Game.Services.GetService(typeof(IPwnedCheck));
            input = (IPwnedInput)Game.Services.GetService(typeof(IPwnedInput));
            storage = (IPwnedStorage)Game.Services.GetService(typeof(IPwnedStorage));
            messageBox = (IPwnedMessageBox)this.Game.Services.GetService(typeof(IPwnedMessageBox));
            network = (IPwnedNetwork)this.Game.Services.GetService(typeof(IPwnedNetwork));
            gameover = (IPwnedGameOver)this.Game.Services.GetService(typeof(IPwnedGameOver));
            base.PostInit();
        }

        protected override void LoadContent()
        {
            ContentManager content = Game.Content;
            // The font folder is picked by the current resolution setting, so each resolution has
            // its own TinyMessage font.
            statsfont = content.Load<SpriteFont>("Fonts\\"+XNAUtil.Resolution.ToString()+"\\TinyMessage");

            wtextures[5] = content.Load<Texture2D>("Textures\\pieces\\wpawn");
            wtextures[2] = content.Load<Texture2D>("Textures\\pieces\\wrook");
            wtextures[3] = content.Load<Texture2D>("Textures\\pieces\\wbishop");
            wtextures[4] = content.Load<Texture2D>("Textures\\pieces\\wknight");
            wtextures[1] = content.Load<Texture2D>("Textures\\pieces\\wqueen");
            wtextures[0] = content.Load<Texture2D>("Textures\\pieces\\wking");

            btextures[5] = content.Load<Texture2D>("Textures\\pieces\\bpawn");
            btextures[2] = content.Load<Texture2D>("Textures\\pieces\\brook");
            btextures[3] = content.Load<Texture2D>("Textures\\pieces\\bbishop");
            btextures[4] = content.Load<Texture2D>("Textures\\pieces\\bknight");
            btextures[1] = content.Load<Texture2D>("Textures\\pieces\\bqueen");
            btextures[0] = content.Load<Texture2D>("Textures\\pieces\\bking");

            // A plain 32 by 32 white texture, tinted per square in Draw to make the light and dark
            // squares of the preview board.
            squaretexture = new Texture2D(this.Game.GraphicsDevice, 32, 32);

            Color[] whiteData = new Color[32 * 32];
            for (int pixel = 0; pixel < 32*32; pixel++)
                whiteData[pixel] = Color.White;

            squaretexture.SetData(whiteData);

            base.LoadContent();
        }

        #region Build

        /// <summary>
        /// Rebuilds the entries from scratch: an optional "new saved game" entry first in Saving
        /// mode, then one entry per saved slot, then Go Back last. BuildMenu reads savedGames, so
        /// it is only valid after Activate has loaded the list.
        /// </summary>
        public void BuildMenu()
        {
            MenuEntries.Clear();

            if (slotState == SlotState.Saving)
            {
                MenuEntry newGameEntry = new MenuEntry(Strings.NewSavedGame);
                newGameEntry.Selected += new EventHandler<EventArgs>(NewGame);
                MenuEntries.Add(newGameEntry);
            }

            // Each slot entry carries its slot id; Selected (choose) leads to load or overwrite,
            // and Action leads to the delete confirmation.
            foreach (KeyValuePair<int, string> item in savedGames.SavedGameNames)
            {
                SlotMenuEntry slotEntry = new SlotMenuEntry(item.Value);
                slotEntry.SlotId = item.Key;
                slotEntry.Selected += new EventHandler<EventArgs>(SlotSelected);
                slotEntry.Action += new EventHandler<EventArgs>(SlotActioned);
                MenuEntries.Add(slotEntry);
            }
            MenuEntry menuback = new MenuEntry(Strings.GoBack);
            menuback.Selected += new EventHandler<EventArgs>(Cancel);
            MenuEntries.Add(menuback);
        }
        #endregion

        /// <summary>
        /// The menu is deactivated while the confirm box is up; answering no runs the anonymous
        /// handler, which only reactivates the menu.
        /// </summary>
        void SlotActioned(object sender, EventArgs e)
        {
            this.Deactivate();

            SlotMenuEntry sme = (SlotMenuEntry)sender;
            deleteSlotId = sme.SlotId;
            // DoDeleteGame runs when the player confirms; deleteSlotId must be set before this
            // call because the callback reads it.
            messageBox.Activate(playerIndex,Strings.ConfirmDelete, DoDeleteGame,delegate(object a, EventArgs b)
                    {
                        Activate();
                    });           
        }

        /// <summary>
        /// Removes the slot from the in-memory list, writes the updated list, then deletes the
        /// stored game, all only for a signed-in player. The menu is reactivated whether or not
        /// anything was deleted.
        /// </summary>
        void DoDeleteGame(object sender, EventArgs e)
        {
            if (IsSignedIn(playerIndex))
            {
                savedGames.SavedGameNames.Remove(deleteSlotId);
                storage.SaveSavedGameList(playerIndex,savedGames);

                storage.DeleteGame(deleteSlotId, playerIndex);
                // Rebuilding drops the deleted entry, and NewItemSelected refreshes the preview so
                // it no longer shows the removed save.
                BuildMenu();
                this.NewItemSelected();

            }
            this.Activate();
        }


        /// <summary>
        /// Chooses a default name for the keyboard prompt. With a network session, one gamer gives
        /// that gamertag, two gamers give "white vs black" from the board's player names, and any
        /// other count gives the board setup text. Without a session, a game in play gives "white
        /// vs black" and anything else gives the board setup text.
        /// </summary>
        void NewGame(object sender, EventArgs e)
        {
            string defaultName = "";
            if (network.Network != null)
            {
                if (network.Network.AllGamers.Count == 1)
                {
                    defaultName = network.Network.AllGamers[0].Gamertag;
                }
                else if (network.Network.AllGamers.Count == 2)
                {
                    defaultName = String.Format(Strings.SomeguyVsSomeguy, board.WhitePlayerName, board.BlackPlayerName);
                }
                else
                {
                    defaultName = Strings.BoardSetup;
                }

            }
            else if (board.BoardState == BoardStates.Playing)
            {
                defaultName = String.Format(Strings.SomeguyVsSomeguy, board.WhitePlayerName, board.BlackPlayerName);
            }
            else
            {
                defaultName = Strings.BoardSetup;
            }
            this.Deactivate();
            // The keyboard prompt is asynchronous; the typed name arrives later in DoSaveGame, and
            // the menu stays deactivated until then.
            Guide.BeginShowKeyboardInput(this.playerIndex,Strings.SaveGame, Strings.EnterTheNameOfTheSavedGame,defaultName, new AsyncCallback(DoSaveGame), this.stateobj);
        }

        /// <summary>
        /// Only reacts when the player who owns this menu signs out and the menu is showing; it is
        /// then reopened, in the same mode, for the main controller.
        /// </summary>
        public void Signout(PlayerIndex player)
        {
            if (playerIndex == player)
            {
                if (Visible)
                {
                    this.Deactivate();
                    this.Activate(this.slotState, (PlayerIndex)Pwned.MainController);
                }
            }
        }

        /// <summary>
        /// Any player signing in while the menu is showing reopens it for that player, which
        /// reloads the list from that player's storage.
        /// </summary>
        public void Signin(PlayerIndex player)
        {
            if (Visible)
            {
                this.Deactivate();
                this.Activate(this.slotState, player);
            }
        }

        /// <summary>
        /// Refreshes the preview for the highlighted entry. The exact type check means only slot
        /// entries load a save; the new-game and Go Back entries clear the preview and message.
        /// </summary>
        protected override void NewItemSelected()
        {
            if (SelectedId < MenuEntries.Count)
            {
                if (MenuEntries[SelectedId].GetType() == typeof(SlotMenuEntry))
                {
                    SlotMenuEntry sme = (SlotMenuEntry)MenuEntries[SelectedId];

                    // A fresh preview board is made first, so a signed-out player sees an empty
                    // board rather than the previously highlighted save.
                    board2d = new global::Pwned.Chess.Board();

                    if (IsSignedIn(playerIndex))
                    {
                        SavedGame save = storage.LoadGame(sme.SlotId,playerIndex);

                        // Null tags are turned into empty strings so the four cases below only
                        // need to compare with "".
                        if (save.whiteTag == null)
                            save.whiteTag = "";

                        if (save.blackTag == null)
                            save.blackTag = "";

                        // Both tags empty gives the board setup text; one empty tag is shown as
                        // "???" in its place, so a save with only blackTag "Bob" reads as "??? vs
                        // Bob"; both set gives "white vs black". Each case adds the save date on a
                        // second line.
                        if (save.whiteTag == "" && save.blackTag == "")
                        {
                            statsmessage = Strings.BoardSetup + '\n' + String.Format(Strings.SavedOn, save.savedDate.ToString());
                        }
                        else if (save.whiteTag == "")
                        {
                            statsmessage = String.Format(Strings.SomeguyVsSomeguy, "???", save.blackTag) + '\n' + String.Format(Strings.SavedOn, save.savedDate.ToString());
                        }
                        else if (save.blackTag == "")
                        {
                            statsmessage = String.Format(Strings.SomeguyVsSomeguy, save.whiteTag, "???") + '\n' + String.Format(Strings.SavedOn, save.savedDate.ToString());
                        }
                        else
                        {
                            statsmessage = String.Format(Strings.SomeguyVsSomeguy, save.whiteTag, save.blackTag) + '\n' + String.Format(Strings.SavedOn, save.savedDate.ToString());
                        }

                        statsmessage = statsmessage.MakeFontSafe();
                        board2d.BlackBitBoards = save.blackBitBoards;
                        board2d.WhiteBitBoards = save.whiteBitBoards;
                    }

                    draw2d = true;
                }
                else
                {
                    draw2d = false;
                    statsmessage = "";

                }

                // The preview text becomes the menu's message; when SelectedId is past the last
                // entry both are left unchanged.
                menuMessage = statsmessage;
            }

            base.NewItemSelected();

        }

        /// <summary>
        /// Draws the normal menu first, then in a second sprite batch the preview board, if a slot
        /// is highlighted, and the banner naming whose boards these are.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend,SpriteSortMode.Immediate,SaveStateMode.None);

            if (draw2d)
            {
                // Square scale is 1.5 by default, 0.75 at Low and 1.0 at Med resolution, so a
                // square of the 32 pixel texture is 48, 24 or 32 pixels wide.
                float scale = 1.5f;

                if (XNAUtil.Resolution == ResolutionEnum.Low)
                {
                    scale = 0.75f;
                }
                else if(XNAUtil.Resolution == ResolutionEnum.Med)
                {
                    scale = 1.0f;
                }

                Rectangle titleSafe;

                 titleSafe = GraphicsDevice.Viewport.TitleSafeArea;

                 // gleft is how far the menu sits in from the left of the title-safe area; the
                 // board is placed the same distance in from the right. With titleSafe.Left 64,
                 // menuRect.Left 100 and titleSafe.Right 1216 at scale 1.5, gleft is 36, w is
                 // 8*32*1.5 = 384 and left is 1216 - 36 - 384 = 796.
                 int gleft = menuRect.Left - titleSafe.Left;

                 int w = (int)(8*squaretexture.Width*scale);

                int left = titleSafe.Right - gleft - w;

                Vector2 topLeft = new Vector2(left,menuRect.Top);

                // The board starts one subtitle line below the top of the menu area.
                topLeft.Y += Theme.FontSubTitle.LineSpacing;

                float swidth = squaretexture.Width*scale;
                float sheight = squaretexture.Height*scale;

                // Walks the 64 squares as 8 rows of 8, s = x + 8*y, casting each index straight to
                // Square for the piece and colour lookups.
                for(int s = 0;s < 64;s++)
                {
                    int x = s % 8;
                    int y = s / 8;

                    Square sq = (Square)s;

                    PieceType piece = board2d.GetPieceAt(sq);
                    PlayerColor color = board2d.GetColorAt(sq);
                    Color c;

                    // Squares where x and y are both even or both odd are white, the rest black; s
                    // = 0 (0,0) and s = 9 (1,1) are white, s = 1 (1,0) is black.
                    if (x % 2 == 0)
                    {
                        if (y % 2 == 0)
                        {
                            c = Color.White;
                        }
                        else
                        {
                            c = Color.Black;
                        }
                    }
                    else
                    {
                        if (y % 2 == 0)
                        {
                            c = Color.Black;
                        }
                        else
                        {
                            c = Color.White;
                        }
                    }

                    // Piece sprites use their own scale, 0.5 by default, 0.25 at Low and 0.35 at
                    // Med, independent of the square scale.
                    float pwidth = 0.5f;

                    if (XNAUtil.Resolution == ResolutionEnum.Low)
                    {
                        pwidth = 0.25f;
                    }
                    else if (XNAUtil.Resolution == ResolutionEnum.Med)
                    {
                        pwidth = 0.35f;
                    }
                    spriteBatch.Draw(squaretexture,new Vector2(topLeft.X + x*swidth,topLeft.Y + y*sheight),new Rectangle(0,0,32,32),c,0.0f,Vector2.Zero,scale,SpriteEffects.None,1.0f);

                    // Squares whose piece reads as PieceType.All get no piece sprite; any other
                    // value indexes the sprite arrays directly.
                    if (piece != PieceType.All)
                    {
                        if(color == PlayerColor.White)
                        {
                            // The origin is the sprite's centre and the position is shifted by
                            // half the scaled sprite size, so the scaled sprite's top-left lands
                            // on the square's top-left corner.
                            spriteBatch.Draw(wtextures[(int)piece],new Vector2(topLeft.X + x*swidth + wtextures[(int)piece].Width*pwidth/2.0f,wtextures[(int)piece].Height*pwidth/2.0f + topLeft.Y + y*sheight),null,Color.White,0,new Vector2(wtextures[(int)piece].Width,wtextures[(int)piece].Height)/2.0f,pwidth,SpriteEffects.None,1f);
                        }
                        else
                        {
                            spriteBatch.Draw(btextures[(int)piece],new Vector2(topLeft.X + x*swidth + btextures[(int)piece].Width*pwidth/2.0f,btextures[(int)piece].Height*pwidth/2.0f + topLeft.Y + y*sheight),null,Color.White,0,new Vector2(btextures[(int)piece].Width,btextures[(int)piece].Height)/2.0f,pwidth,SpriteEffects.None,1f);
                        }
                    }
                }

            }


            Rectangle title = GraphicsDevice.Viewport.TitleSafeArea;
            string userusesboards = thisuser;

           Vector2 size = Theme.FontMessage.MeasureString(userusesboards);

            // The banner strip spans the whole viewport width just below the title line and is as
            // tall as the banner text; the text is then centred on the strip.
            Rectangle gradientRect = new Rectangle(0,title.Top + Theme.FontTitle.LineSpacing,GraphicsDevice.Viewport.Width,(int)size.Y);

            spriteBatch.Draw(gradientTexture, gradientRect, Theme.GradientLine);

          
            spriteBatch.DrawString(Theme.FontMessage, userusesboards, new Vector2((float)title.Center.X, (float)gradientRect.Center.Y), Color.White, 0.0f, size/2, 1.0f, SpriteEffects.None, 0.0f);


            spriteBatch.End();
 
        }


        /// <summary>
        /// Keyboard callback for a new save. An empty name after MakeFontSafe counts as cancel and
        /// only reactivates the menu; otherwise the game is saved and control returns to the board.
        /// </summary>
        private void DoSaveGame(IAsyncResult result)
        {
            string newName = Guide.EndShowKeyboardInput(result);
            string savedGameName = newName.MakeFontSafe();

            // Stop asking if the user cancels.
            if (savedGameName != "")
            {
                int slotId = 0;


                // Takes the lowest unused slot id counting up from 0; with existing ids 0, 1 and 3
                // the new save gets 2. The search stops at 10000.
                while(savedGames.SavedGameNames.ContainsKey(slotId) && slotId < 10000)
                {
                    slotId++;
                }

                if (slotId > 10000)
                {
                    messageBox.Activate(playerIndex, Strings.OutOfSlots);
                    return;
                }

                
                savedGames.SavedGameNames.Add(slotId,savedGameName);

                SavedGame save = new SavedGame();

                // The snapshot holds both sides' bitboards, whose turn it is, the move history and
                // both castling flags, which is what SlotSelected restores on load.
                save.whiteBitBoards = ChessGame.GameBoard.WhiteBitBoards;
                save.blackBitBoards = ChessGame.GameBoard.BlackBitBoards;
                save.whosTurn = ChessGame.GameBoard.State.WhosTurn;
                save.history = ChessGame.MoveHistory;
                save.KingSideCastle = ChessGame.GameBoard.State.CanCastleKS;
                save.QueenSideCastle = ChessGame.GameBoard.State.CanCastleQS;

                // In a network game the local gamer's tag goes to the colour this board plays, and
                // the first remote gamer, or "???" if none, to the other colour.
                if (network.Network != null)
                {
                    if (board.PlayerColor == PlayerColor.Black)
                    {
                        save.blackTag = network.Network.LocalGamers[0].Gamertag;

                        if (network.Network.RemoteGamers.Count > 0)
                            save.whiteTag = network.Network.RemoteGamers[0].Gamertag;
                        else
                            save.whiteTag = "???";
                    }
                    else
                    {
                        save.whiteTag = network.Network.LocalGamers[0].Gamertag;

                        if (network.Network.RemoteGamers.Count > 0)
                            save.blackTag = network.Network.RemoteGamers[0].Gamertag;
                        else
                            save.blackTag = "???";
                    }
                }
                else if (board.BoardState == BoardStates.Playing)
                {
                    // In a local game a tag is only set for a side whose player index is not -1
                    // and is signed in; the other tag is left unset, which the preview later shows
                    // as "???".
                    if (board.BlackPlayerIndex > -1 && IsSignedIn((PlayerIndex)board.BlackPlayerIndex))
                        save.blackTag = SignedInGamer.SignedInGamers[board.BlackPlayerIndex].Gamertag;
                    
                    if(board.WhitePlayerIndex > -1 && IsSignedIn((PlayerIndex)board.WhitePlayerIndex))
                        save.whiteTag = SignedInGamer.SignedInGamers[board.WhitePlayerIndex].Gamertag;
                }

                // The game and the updated list are written only for a signed-in player; otherwise
                // just a sign-in message is shown.
                if (IsSignedIn(playerIndex))
                {
                    storage.SaveGame(slotId, save, playerIndex);
                    storage.SaveSavedGameList(playerIndex, savedGames);
                    messageDisplay.ShowMessage(Strings.BoardSaved);
                }
                else
                {
                    messageDisplay.ShowMessage(Strings.YouMustSigninBeforeSaving);
                }
                // Afterwards the menu closes and the board takes over, whether or not anything was
                // written.
                this.BuildMenu();
                Deactivate();
                board.Activate();
                return;
            }
            Activate();

        }

        /// <summary>
        /// Opens the menu for a player in the given mode. The saved-game list is loaded before
        /// BuildMenu because BuildMenu enumerates it, and input from other controllers is ignored
        /// while the menu is open.
        /// </summary>
        public void Activate(SlotState s, PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
            statsmessage = "";
            this.slotState = s;
            this.IgnoreOtherPlayers = true;


            savedGames = storage.LoadSavedGameList(playerIndex);

            // Also picks whose name appears in the banner and may change the main controller.
            SetMenuTitle(playerIndex, s);


            BuildMenu();
            this.Activate();


        }

        /// <summary>
        /// Keyboard callback for overwriting a slot. The name is filtered to letters, digits, space
        /// and - _ . ( ), so "My Game!" becomes "My Game"; a name with nothing left counts as
        /// cancel and reactivates the menu.
        /// </summary>
        private void DoSaveGameSlot(IAsyncResult result)
        {
            string newName = Guide.EndShowKeyboardInput(result);

            if (newName == null)
                newName = "";

            string okchars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_.() ";
            string savedGameName = "";
            foreach(char c in newName)
            {
                if (okchars.Contains(c.ToString()))
                    savedGameName += c;
            }

            // Stop asking if the user cancels.
            if (savedGameName != "")
            {
                // The indexer replaces the name already stored under saveSlotId, so the slot keeps
                // its id.
                savedGames.SavedGameNames[saveSlotId] = savedGameName;

                SavedGame save = new SavedGame();

                save.whiteBitBoards = ChessGame.GameBoard.WhiteBitBoards;
                save.blackBitBoards = ChessGame.GameBoard.BlackBitBoards;
                save.whosTurn = ChessGame.GameBoard.State.WhosTurn;
                save.history = ChessGame.MoveHistory;

                save.KingSideCastle = ChessGame.GameBoard.State.CanCastleKS;
                save.QueenSideCastle = ChessGame.GameBoard.State.CanCastleQS;



                // With two gamers in the session the local gamer gets this board's colour and the
                // first remote gamer, or "???", the other; with one gamer the missing opponent is
                // "???". With any other gamer count the tags stay unset.
                if (network.Network != null)
                {
                    if (network.Network.AllGamers.Count == 2)
                    {
                        if (board.PlayerColor == PlayerColor.White)
                        {
                            save.whiteTag = network.Network.LocalGamers[0].Gamertag;

                            if (network.Network.RemoteGamers.Count > 0)
                                save.blackTag = network.Network.RemoteGamers[0].Gamertag;
                            else
                                save.blackTag = "???";
                        }
                        if (board.PlayerColor == PlayerColor.Black)
                        {
                            if (network.Network.RemoteGamers.Count > 0)
                                save.whiteTag = network.Network.RemoteGamers[0].Gamertag;
                            else
                                save.whiteTag = "???";

                            save.blackTag = network.Network.LocalGamers[0].Gamertag;
                        }
                    }
                    else if (network.Network.AllGamers.Count == 1)
                    {
                        if (board.PlayerColor == PlayerColor.White)
                        {
                            save.whiteTag = network.Network.LocalGamers[0].Gamertag;
                            save.blackTag = "???";
                        }
                        if (board.PlayerColor == PlayerColor.Black)
                        {
                            save.whiteTag = "???";
                            save.blackTag = network.Network.LocalGamers[0].Gamertag;
                        }

                    }

                }
                else
                {
                    // Saves made outside a network session get empty tags, which the preview shows
                    // as the board setup text.
                    save.whiteTag = "";
                    save.blackTag = "";

                }

                // The list is written after the game, as in DoSaveGame, but here without checking
                // that the player is signed in.
                storage.SaveGame(saveSlotId, save, playerIndex);
                storage.SaveSavedGameList(playerIndex, savedGames);

                messageDisplay.ShowMessage(Strings.BoardSaved);

                this.BuildMenu();
                Deactivate();
                board.Activate();
                return;
            }
            Activate();


        }

        #region UserInterface



        /// <summary>
        /// Sets the title from the mode and the banner from a gamertag, passing gamertags through
        /// MakeFontSafe before display.
        /// </summary>
        void SetMenuTitle(PlayerIndex player, SlotState slotState)
        {
            if (slotState == SlotState.Loading)
            {
                menuTitle = Strings.LoadBoard;
            }
            if (slotState == SlotState.Saving)
            {
                menuTitle = Strings.SaveBoard;
            }

            // The title defaults to the main controller's gamertag, or Guest with no one signed in
            // there. If the requested player is signed in, that player's tag is used instead and
            // they become the main controller.
            SignedInGamer sig = SignedInGamer.SignedInGamers[(PlayerIndex)Pwned.MainController];

            thisuser = String.Format(Strings.SomeguysBoards, sig == null ? Strings.Guest : sig.Gamertag.MakeFontSafe());

            if (IsSignedIn(player))
            {
                sig = SignedInGamer.SignedInGamers[player];

                if (sig != null)
                {
                    thisuser = String.Format(Strings.SomeguysBoards, sig.Gamertag.MakeFontSafe());
                    Pwned.MainController = (int)player;
                }
            }
        }
        #endregion




        /// <summary>
        /// Handles choosing a slot. The menu is deactivated first; in trial mode a message box is
        /// shown instead and dismissing it reactivates the menu.
        /// </summary>
        void SlotSelected(object sender, EventArgs e)
        {
            this.Deactivate();
            if (Guide.IsTrialMode)
            {
                this.messageBox.Activate(this.playerIndex, Strings.TrialCantLoad,delegate(object a, EventArgs b)
                {
                    Activate();
                });
 
            }
            else
            {
                #region Save
                SlotMenuEntry sme = (SlotMenuEntry)sender;
                if (slotState == SlotState.Saving)
                {
                    // In Saving mode the slot's current name is offered as the default and the
                    // write happens later in DoSaveGameSlot, which reads saveSlotId.
                    saveSlotId = sme.SlotId;
                    string oldname = this.savedGames.SavedGameNames[sme.SlotId];
                    Guide.BeginShowKeyboardInput(playerIndex, Strings.OverwriteSavedGame, Strings.OptionallyChangeTheName, oldname, new AsyncCallback(DoSaveGameSlot), this.stateobj);
 
                }
                #endregion

                #region Load
                else if (slotState == SlotState.Loading)
                {

                    // Loading replaces the live game's bitboards, turn, castling flags and move
                    // history with the stored ones, only for a signed-in player.
                    if (IsSignedIn(playerIndex))
                    {
                        SavedGame save = storage.LoadGame(sme.SlotId, playerIndex);
                        
                        ChessGame.GameBoard.WhiteBitBoards = save.whiteBitBoards;
                        ChessGame.GameBoard.BlackBitBoards = save.blackBitBoards;
                        ChessGame.GameBoard.State.WhosTurn = save.whosTurn;
                        ChessGame.GameBoard.State.CanCastleKS = save.KingSideCastle;
                        ChessGame.GameBoard.State.CanCastleQS = save.QueenSideCastle;
                        ChessGame.MoveHistory = save.history;

                        // These run after every field has been restored so they work from the
                        // loaded position rather than the old one.
                        ChessGame.GameBoard.GenerateAttackMoves();
                        ChessGame.GameBoard.HasValidMoves();


                        // In a network session only the host updates the Custom session property:
                        // 0 when the loaded board is a standard one, 1 otherwise.
                        if (network.Network != null)
                        {
                            if (board.IsStandardBoard())
                            {
                                if (network.Network.IsHost)
                                {
                                    network.Network.SessionProperties[(int)SessionProperty.Custom] = 0;
                                }
                            }
                            else
                            {
                                if (network.Network.IsHost)
                                {
                                    network.Network.SessionProperties[(int)SessionProperty.Custom] = 1;
                                }
                            }
                        }

                        // The piece manager and check detector are refreshed from the new position
                        // before the loaded message is shown.
                        pieceManager.SetupPieces();
                        check.CheckForCheck();

                        messageDisplay.ShowMessage(Strings.BoardLoaded);
                    }
                    else
                    {
                        messageDisplay.ShowMessage(Strings.YouMustSigninToLoadBoards);
                    }
                    // Control returns to the board whether or not the load happened.
                    board.Activate();
                }
                #endregion
            }
            // Runs on every path, including trial mode and the start of an overwrite.
            pieceManager.UpdateCaptured();
        }

        void Cancel(object sender, EventArgs e)
        {
            OnCancel();
        }

        /// <summary>
        /// Leaving the menu goes to the game over screen when the current game is no longer in
        /// progress, and to the main menu otherwise.
        /// </summary>
        protected override void OnCancel()
        {
            if (ChessGame.GameBoard.State.GameState != GameStatus.InProgress)
            {
                gameover.Activate();
                Deactivate();
            }
            else
            {
                mainmenu.Activate();
                Deactivate();
            }
        }
    }
}
