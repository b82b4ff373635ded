/*
 * Keeps the chess pieces as up to 64 GamePiece records, animates them when a move or capture is
 * requested, and draws them either as 3D models with shadow mapping or as 2D sprites on a board
 * fitted to the screen. SetupPieces reads the chess engine's board into the array. Move and
 * Capture then set a piece's DestSquare, and Update slides the piece each frame until it arrives,
 * snaps resting pieces with ResetPieces and raises the stored after-move handler 250 ms later.
 * Captured pieces are marked dead and may play a particle effect, while UpdateCaptured rebuilds a
 * separate list of side-of-board figures from the move history. SetupPieces needs the render
 * service from PostInit and the models from LoadContent, so both must run before it.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using static Pwned.GameLibrary;
using Pwned.Chess;
using Game = Microsoft.Xna.Framework.Game;

namespace Pwned
{
    /// <summary>
    /// Registered as the IPwnedPiece service, so other components reach it through Game.Services
    /// rather than by holding a direct reference.
    /// </summary>
    public class PieceComponent : Microsoft.Xna.Framework.DrawableGameComponent, IPwnedPiece
    {
        /// <summary>
        /// Y at which a resting piece stands in 3D; captured 3D figures use it too, and the pickup
        /// hop snaps back to it.
        /// </summary>
        public const float pieceHeight = 1.075f;
        Effect effect;
        /// <summary>
        /// particleEffect and smokeEffect are separate clones of one shader, so each keeps its own
        /// SpriteTexture, size and duration values between draws.
        /// </summary>
        Effect particleEffect;
        Effect smokeEffect;
        /// <summary>
        /// Holds live and dead pieces, packed from index 0 by SetupPieces; null slots are free and
        /// PlacePieceAt fills the first one. Lookups skip nulls, and PieceAt also skips dead
        /// entries.
        /// </summary>
        GamePiece[] pieces = new GamePiece[64];
        Texture2D bpawn, wpawn, bbishop, wbishop, bqueen, wqueen, bking,
                  wking, bknight, wknight, brook, wrook;
        IPwnedLight lightManager;
        IPwnedCamera cameraManager;
        IPwnedSound pwnedSound;
        GameTime myGameTime;
        
        const float translationRate = 0.5f;
        /// <summary>
        /// Subtracted from the sprite scale while the status bar shows, both for board pieces and
        /// for captured figures.
        /// </summary>
        const float statusBarScaleReduction = 0.05f;
        
        IPwnedRender render;
        
        /// <summary>
        /// One model per piece type, shared by every piece of that type; the draw methods therefore
        /// set the effect and its parameters just before each mesh.Draw.
        /// </summary>
        Model queen, knight, rook, bishop, king, pawn;

        /// <summary>
        /// Size of the three pre-filled random tables. GetRand, GetRand2 and GetRand3 read them
        /// through the single cursor randPosition, so their reads interleave and the cursor wraps
        /// after 1000 reads.
        /// </summary>
        const int numRand = 1000;

        int randPosition = -1;
        float[] ourRand = new float[numRand];
        float[] ourRand2 = new float[numRand];
        float[] ourRand3 = new float[numRand];

        /// <summary>
        /// Opacity shared by every live piece, sent as the pieceAlpha shader parameter in 3D and as
        /// sprite alpha in 2D; Update lowers it while rank and file are shown.
        /// </summary>
        float pieceAlpha = 1;
        
        Random rand = new Random();
        IPwnedBoard board;
        
        // When a piece has finished animating, we fire the move event
        public event EventHandler<EventArgs> afterMove
        {
            add
            {
                afterMoveHandler += value;
            }
            remove
            {
                afterMoveHandler -= value;
            }
        }
        /// <summary>
        /// Set by Move, raised by Update once, 250 ms after a piece arrives, and then cleared.
        /// </summary>
        EventHandler<EventArgs> afterMoveHandler;
        
        /// <summary>
        /// finished and finishTime are shared by all pieces: an arriving piece sets them, and
        /// Update checks them on every pass through its piece loop.
        /// </summary>
        bool finished = false;
        double finishTime = 0;
        
        SpriteBatch spriteBatch;

        /// <summary>
        /// Distance to the target measured last frame, shared by all moving pieces; 1000 means no
        /// reading yet. A distance larger than this means the piece has passed its square.
        /// </summary>
        float lastLength = 1000;
        
        IPwnedStatusBar status;
        IPwnedCheck check;
        Rectangle boardRec;

        /// <summary>
        /// Square size in pixels for 2D, recomputed by Draw2DGameObject; it is zero, and boardRec
        /// is empty, until the first 2D draw.
        /// </summary>
        int sSize;

        Texture2D whiteBallTexture;
        Texture2D blackBallTexture;
        Texture2D smokeTexture;
        Texture2D fireTexture;
        VertexDeclaration vertexDeclaration;

        /// <summary>
        /// Recorded by DrawModel and passed to Explode by Capture and EnPassentCapture.
        /// </summary>
        GameTime lastGameTime;
        
        /// <summary>
        /// Figures shown beside the board, rebuilt from scratch by UpdateCaptured; they are new
        /// objects, not the dead entries in pieces.
        /// </summary>
        List<GamePiece> capturedpieces = new List<GamePiece>();
        /// <summary>
        /// Player of the last Move; Update reads that player's MoveAnimation setting.
        /// </summary>
        PlayerIndex thisPlayer;

        /// <summary>
        /// fadeState 0 is idle, 1 a linear fade and 2 a pulse; fadeStartTime 0 means the fade has
        /// not begun.
        /// </summary>
        double fadeStartTime = 0d;
        int fadeState = 0;
        
        /// <summary>
        /// Starts disabled and hidden, so the game loop neither updates nor draws this component
        /// until those flags are set.
        /// </summary>
        public PieceComponent(Game game)
            : base(game)
        {
            Enabled = false;
            Visible = false;
            
            game.Services.AddService(typeof(IPwnedPiece), this);
        }
        
        /// <summary>
        /// Must run after the other services are added, since GetService returns null for a service
        /// not yet registered. The tables hold ourRand 0 to 2.398 in steps of 0.002, ourRand2 0 to
        /// 0.009 in steps of 0.001, and ourRand3 whole numbers 0 to 99.
        /// </summary>
        public void PostInit()
        {
            for (int i = 0; i < numRand; i++)
            {
                ourRand[i] = (rand.Next(0, 1200) / 500.0f);
                ourRand2[i] = (rand.Next(0, 10) / 1000.0f);
                ourRand3[i] = rand.Next(0, 100);
            }
            pwnedSound = (IPwnedSound)Game.Services.GetService(typeof(IPwnedSound));
            lightManager = (IPwnedLight)Game.Services.GetService(typeof(IPwnedLight));
            cameraManager = (IPwnedCamera)Game.Services.GetService(typeof(IPwnedCamera));
            board = (IPwnedBoard)Game.Services.GetService(typeof(IPwnedBoard));
            render = (IPwnedRender)Game.Services.GetService(typeof(IPwnedRender));
            status = (IPwnedStatusBar)Game.Services.GetService(typeof(IPwnedStatusBar));
            check = (IPwnedCheck)Game.Services.GetService(typeof(IPwnedCheck));
        }

        /// <summary>
        /// Rotate all pieces by Y
        /// </summary>
        public void Yrot(float r)
        {
            // Every non-null slot is set, dead pieces included.
            foreach (GamePiece piece in pieces)
            {
                if (piece != null)
                {
                    piece.Yrot = r;
                }
            }
        }

        /// <summary>
        /// Swaps both the model and the type of the live piece standing on square pieceIndex. A
        /// King request, or any other value, leaves the piece unchanged. The square must hold a
        /// live piece, because PieceAt returns null otherwise.
        /// </summary>
        public void PromotePiece(int pieceIndex, Chess.PieceType p)
        {
            GamePiece piece = PieceAt(pieceIndex);
            if (p == Chess.PieceType.Queen)
            {
                piece.model = queen;
                piece.PieceType = Chess.PieceType.Queen;
            }
            else if (p == Chess.PieceType.Bishop)
            {
                piece.model = bishop;
                piece.PieceType = Chess.PieceType.Bishop;
            }
            else if (p == Chess.PieceType.Knight)
            {
                piece.model = knight;
                piece.PieceType = Chess.PieceType.Knight;
            }
            else if (p == Chess.PieceType.Rook)
            {
                piece.model = rook;
                piece.PieceType = Chess.PieceType.Rook;
            }
            else if (p == Chess.PieceType.Pawn)
            {
                piece.model = pawn;
                piece.PieceType = Chess.PieceType.Pawn;
            }
        }

        /// <summary>
        /// Linear scan that returns the first live piece whose Square equals id, or null. Square
        /// stays the origin during an animation, so a moving piece is still found on the square it
        /// left.
        /// </summary>
        public GamePiece PieceAt(int id)
        {
            foreach (GamePiece piece in pieces)
            {
                if (piece != null &&
                    piece.alive &&
                    piece.Square == id)
                {
                    return piece;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Load the models
        /// </summary>
        protected override void LoadContent()
        {
            // The exploding-piece shader is cloned twice so the smoke and debris passes keep
            // separate parameters; both clones use PointSpriteTechnique.
            ContentManager content = Game.Content;
            spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            effect = Game.Content.Load<Effect>(@"Shaders\piece_high");      
            Effect etp = content.Load<Effect>(@"Shaders\explodingpiece");
            particleEffect = etp.Clone(Game.GraphicsDevice);
            smokeEffect = etp.Clone(Game.GraphicsDevice);

            queen = content.Load<Model>(@"Models\queen");
            bqueen = content.Load<Texture2D>(@"Textures\pieces\bqueen");
            wqueen = content.Load<Texture2D>(@"Textures\pieces\wqueen");

            knight = content.Load<Model>(@"Models\knight");
            bknight = content.Load<Texture2D>(@"Textures\pieces\bknight");
            wknight = content.Load<Texture2D>(@"Textures\pieces\wknight");

            rook = content.Load<Model>(@"Models\rook");
            brook = content.Load<Texture2D>(@"Textures\pieces\brook");
            wrook = content.Load<Texture2D>(@"Textures\pieces\wrook");

            bishop = content.Load<Model>(@"Models\bishop");
            bbishop = content.Load<Texture2D>(@"Textures\pieces\bbishop");
            wbishop = content.Load<Texture2D>(@"Textures\pieces\wbishop");

            king = content.Load<Model>(@"Models\king");
            bking = content.Load<Texture2D>(@"Textures\pieces\bking");
            wking = content.Load<Texture2D>(@"Textures\pieces\wking");

            pawn = content.Load<Model>(@"Models\pawn");
            bpawn = content.Load<Texture2D>(@"Textures\pieces\bpawn");
            wpawn = content.Load<Texture2D>(@"Textures\pieces\wpawn");

            whiteBallTexture = content.Load<Texture2D>(@"Textures\whiteball");
            blackBallTexture = content.Load<Texture2D>(@"Textures\blackball");
            smokeTexture = content.Load<Texture2D>(@"Textures\smoke");
            fireTexture = content.Load<Texture2D>(@"Textures\explosion");
                        
            // Layout of ParticleVertex, set on the device by DrawExplodingObject before it draws
            // point lists.
            vertexDeclaration = new VertexDeclaration(Game.GraphicsDevice, ParticleVertex.VertexElements);

            particleEffect.CurrentTechnique = particleEffect.Techniques["PointSpriteTechnique"];
            smokeEffect.CurrentTechnique = smokeEffect.Techniques["PointSpriteTechnique"];
        }
        
        /// <summary>
        /// Puts pieces back in their final locations without the Y for animation.
        /// </summary>
        public void ResetPieces()
        {
            // Snaps each live piece at rest (Square equal to DestSquare) to the exact centre of
            // its square. A piece still sliding keeps its current Position, so calling this while
            // one piece animates does not disturb that piece.
            if (render != null)
            {
                render.Unresolve();
            }                       
            for (int boardSquare = 0; boardSquare < 64; boardSquare++)
            {
                GamePiece piece = PieceAt(boardSquare);
                // Square 10 gives x 2 and z 1, so the 3D Position becomes (7-2-4+0.5, 1.075,
                // -1+3.5) = (1.5, 1.075, 2.5). Square 0 lands at (3.5, 1.075, 3.5) and square 63
                // at (-3.5, 1.075, -3.5).
                int z = (boardSquare / 8);
                int x = (boardSquare % 8);
                if (piece != null && piece.Square == piece.DestSquare)
                {
			        if (render.Dimensions == Settings.DimensionsEnum.Three)
			        {
			            piece.Position = new Vector3(7 - x - 4, 0, -z);
			            piece.Position += new Vector3(0.5f,
			                                    pieceHeight,
			                                    3.5f);
			        }
			        else
			        {
			            // In 2D, Position holds column and row in square units; for example,
			            // square 10 becomes (2, 1, 0). Draw2DGameObject turns these units into
			            // pixels.
			            int xl = boardSquare % 8;
			            int zl = boardSquare / 8;
			            piece.Position = new Vector3(xl, zl, 0);
			        }
                }
            }
            // Captured figures are rebuilt as well, since their positions depend on the dimension
            // mode.
            UpdateCaptured();
        }
        
        /// <summary>
        /// Picks the shared model for the piece's type; an unmatched type leaves model as it was.
        /// </summary>
        private void SetModel(ref GamePiece piece)
        {
            switch(piece.PieceType)
            {
                    case Chess.PieceType.Bishop:
                        piece.model = bishop;
                        break;
                    case Chess.PieceType.King:
                        piece.model = king;
                        break;
                    case Chess.PieceType.Knight:
                        piece.model = knight;
                        break;
                    case Chess.PieceType.Pawn:
                        piece.model = pawn;
                        break;
                    case Chess.PieceType.Queen:
                        piece.model = queen;
                        break;
                    case Chess.PieceType.Rook:
                        piece.model = rook;
                        break;
            }
        }

        /// <summary>
        /// Places all of the pieces on the board for the first time.
        /// </summary>
        public void SetupPieces()
        {
            // Discards all old entries and rebuilds pieces from the engine's board. Occupied
            // squares fill the array from index 0 in square order.
            int arrayIndex = 0;
            pieces = new GamePiece[64];
            for (int boardSquare = 0; boardSquare < 64; boardSquare++)
            {
                Chess.PieceType p = GameLibrary.ChessGame.GameBoard.GetPieceAt(Chess.Util.Square(boardSquare));
                // Squares that report All are treated as empty and get no GamePiece.
                if (p != Chess.PieceType.All)
                {
                    GamePiece piece = new GamePiece();
                    piece.PieceType = p;
                    SetModel(ref piece);
	                piece.alive = true;
		
		            // one knight on screen is facing the wrong way for some reason, so we rotate him here.
		            if (p == Chess.PieceType.Knight &&
		                   GameLibrary.ChessGame.GameBoard.GetColorAt(Chess.Util.Square(boardSquare)) == Chess.PlayerColor.Black)
		            {
		                piece.Rotation = new Vector3(0.0f, MathHelper.ToRadians(180), 0.0f);
		            }
		            piece.Color = GameLibrary.ChessGame.GameBoard.GetColorAt( (Square)boardSquare);
					
		            // Now center the pieces on the board
		            int z = (boardSquare / 8);
		            int x = (boardSquare % 8);
			
		            if (render.Dimensions == Settings.DimensionsEnum.Three)
		            {
		                piece.Position = new Vector3(7-x-4, 0, -z);
		                piece.Position += new Vector3(0.5f,
		                                        pieceHeight,
		                                        3.5f);
		
		            }
		            else
		            {
		                int x2 = boardSquare % 8;
		                int z2 = boardSquare / 8;
		                piece.Position = new Vector3(x2, z2, 0);
		            }
                    // Equal Square and DestSquare mark the piece as at rest, so Update does not
                    // slide it.
                    piece.Square = boardSquare;
                    piece.DestSquare = boardSquare;
                    piece.Scale = 0.02f;
                    pieces[arrayIndex++] = piece;
                }
            }
            UpdateCaptured();
			render.Unresolve();

        }
        
        /// <summary>
        /// Puts a piece of the given type and colour back on capturedSquare. It reuses a dead entry
        /// already on that square, otherwise it fills the first null slot; if all 64 slots are
        /// taken, nothing is placed.
        /// </summary>
        public void PlacePieceAt(int capturedSquare,
                                 Chess.PieceType capturedPieceType,
                                 Chess.PlayerColor capturedPlayerColor)
        {
            GamePiece capturePiece = null; 
            foreach(GamePiece p in pieces)
            {
                if (p != null && p.Square == capturedSquare && !p.alive)
                {
                    capturePiece = p;
                    break;
                }
            }
            
            if (capturePiece == null)
            {
                // No usable GamePieces were found, so create one out of thin air...
                for (int i = 0; i < 64; i++)
                {
                    if (pieces[i] == null)
                    {
                        pieces[i] = new GamePiece();
                        pieces[i].Square = capturedSquare;
                        pieces[i].DestSquare = capturedSquare;
                        capturePiece = pieces[i];
                        break;
                    }
                }
            }
            
            if (capturePiece != null)
            {
                capturePiece.alive = true;
                capturePiece.Color = capturedPlayerColor;                
                
                switch(capturedPieceType)
                {
                    case Chess.PieceType.Bishop:
                        capturePiece.PieceType = PieceType.Bishop;                        
                        capturePiece.model = bishop;
                        break;
                    case Chess.PieceType.King:
                        capturePiece.PieceType = PieceType.King;
                        capturePiece.model = king;
                        break;
                    case Chess.PieceType.Knight:
                        capturePiece.PieceType = PieceType.Knight;
                        capturePiece.model = knight;
		                // Black knights get the same 180 degree turn as in SetupPieces.
		                if (capturedPlayerColor == Chess.PlayerColor.Black)
		                {
			                capturePiece.Rotation = new Vector3(0.0f, MathHelper.ToRadians(180), 0.0f);
		                }
                        break;
                    case Chess.PieceType.Pawn:
                        capturePiece.PieceType = PieceType.Pawn;
                        capturePiece.model = pawn;
                        break;
                    case Chess.PieceType.Queen:
                        capturePiece.PieceType = PieceType.Queen;
                        capturePiece.model = queen;
                        break;
                    case Chess.PieceType.Rook:
                        capturePiece.PieceType = PieceType.Rook;
                        capturePiece.model = rook;
                        break;
                }
                // Uses the same square-to-position mapping as ResetPieces and SetupPieces.
                int boardSquare = capturedSquare;
                int z = (boardSquare / 8);
                int x = (boardSquare % 8);

                if (render.Dimensions == Settings.DimensionsEnum.Three)
                {
                    capturePiece.Position = new Vector3(7 - x - 4, 0, -z);
                    capturePiece.Position += new Vector3(0.5f,
                                            pieceHeight,
                                            3.5f);            
                }
                else
                {
                    int xl = boardSquare % 8;
                    int zl = boardSquare / 8;
                    capturePiece.Position = new Vector3(xl, zl, 0);
                }
                capturePiece.Square = boardSquare;
                capturePiece.DestSquare = boardSquare;
                                
            }
        }

        /// <summary>
        /// Runs once per frame for each non-null piece: the pickup hop, the rank-and-file fade, the
        /// slide toward DestSquare, the delayed after-move event and any capture particles. A piece
        /// in its pickup hop skips the fade step, but the shared fade still advances on the other
        /// pieces' passes.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            myGameTime = gameTime;
            foreach (GamePiece p in pieces)
            {
                if (p != null)
                {
                    // Pickup is a one-shot flag; it becomes the start time of the hop.
                    if (p.Pickup == true)
                    {
                        p.PickupTime = gameTime.TotalGameTime.TotalSeconds;
                        p.Pickup = false;
                    }
                    if (p.PickupTime > 0)
                    {
                        // The hop lasts 25 ms: it rises by 0.01 per elapsed millisecond for 12.5
                        // ms, falls by the same amount, then Y snaps to pieceHeight. With 16 ms
                        // frames the first frame rises 0.16, the second falls 0.16 and the third
                        // snaps.
                        float time = (float)(gameTime.TotalGameTime.TotalSeconds - p.PickupTime);
                        if (time < 0.0125f)
                        {
                            p.Position = p.Position + new Vector3(0, (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.01f, 0);
                        }
                        else if (time < 0.025f)
                        {
                            p.Position = p.Position - new Vector3(0, (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.01f, 0);
                        }
                        else
                        {
                            p.PickupTime = 0;
                            p.Position = new Vector3(p.Position.X, pieceHeight, p.Position.Z);
                        }
                    }
                    else
                    {
                        if (board.ShowingRankAndFile)
                        {
                            // fadeStartTime and fadeState are shared by all pieces. The alpha is
                            // worked out from fadeStartTime, so running this inside the per-piece
                            // loop gives each piece the same alpha in a frame.
                            if (fadeStartTime == 0)
                            {
                                fadeState = 1;
                                fadeStartTime = gameTime.TotalGameTime.TotalSeconds;
                                pieceAlpha = 1;
                            }
                            else
                            {
                                if (fadeState == 1)
                                {
                                    // Linear fade: alpha drops 0.095 per second and goes below 0.3
                                    // after about 7.4 s (0.7 / 0.095).
                                    pieceAlpha = 1 - (float)(gameTime.TotalGameTime.TotalSeconds - fadeStartTime) * 0.095f;
                                    if (pieceAlpha < 0.3f)
                                    {
                                        fadeState = 2;
                                    }
                                }
                                if (fadeState == 2)
                                {
                                    // After the fade, alpha pulses around 0.3 between 0.205 and
                                    // 0.395, completing one cycle about every 7 s (2π / 0.0009
                                    // ms).
                                    pieceAlpha = 0.3f - (float)Math.Sin(gameTime.TotalGameTime.TotalMilliseconds * 0.0009f) * 0.095f;
                                }
                            }
                        }
                        else
                        {
                            // Leaving rank-and-file view resets the fade, so the next showing
                            // starts again from full opacity.
                            if (fadeState != 0)
                            {
                                fadeStartTime = 0;
                                fadeState = 0;
                                pieceAlpha = 1;
                            }
                        }
                    }
                    // Move starts an animation by making DestSquare differ from Square; Square
                    // keeps the origin until the piece arrives.
                    if (p.DestSquare != p.Square)
                    {
                        if (Pwned.SettingsFor(thisPlayer).MoveAnimation == Settings.MoveAnimationEnum.Yes)                         
                        {

							if (render.Dimensions == Settings.DimensionsEnum.Three)
							{
							
		                        // Target and origin centres use the 3D mapping with Y 1, so the
		                        // direction v is flat. For a move from square 12 to square 28 the
		                        // centres are (-0.5, 1, 2.5) and (-0.5, 1, 0.5), giving v = (0, 0,
		                        // -1).
		                        int zdest = p.DestSquare / 8;
		                        int xdest = p.DestSquare % 8;
		                        int zsrc = p.Square / 8;
		                        int xsrc = p.Square % 8;
		                        Vector3 pos = new Vector3(0.5f,
		                                    1,
		                                    3.5f);
		                        Vector3 pos2 = new Vector3(0.5f,
		                                    1,
		                                    3.5f);
		                        pos += new Vector3(7 - xdest - 4, 0, -zdest);
		                        pos2 += new Vector3(7 - xsrc - 4, 0, -zsrc);
		
		                        Vector3 v = Vector3.Normalize(pos - pos2);
		                        // Speed is 0.005 units per millisecond, doubled while the last
		                        // move is shown; a 16 ms frame moves 0.08, or 0.16.
		                        float ratio = 0.005f;
		                        if (board.ShowingLastMove)
		                        {
		                            ratio = 0.01f;
		                        }
		                        
		                        p.Position = p.Position + v * ratio * gameTime.ElapsedGameTime.Milliseconds;
		                        Vector3 a = pos - p.Position;
		                        // The piece rests at pieceHeight while pos has Y 1, so a always
		                        // keeps a 0.075 vertical part and the flat gap must fall below
		                        // about 0.066 to arrive. On arrival or overshoot, Square takes
		                        // DestSquare, finished starts the 250 ms delay and ResetPieces
		                        // places the piece exactly.
		                        if (a.Length() < 0.1f)
		                        {
		                            finished = true;
		                            finishTime = gameTime.TotalGameTime.TotalMilliseconds;
		                            p.Square = p.DestSquare;
		                            lastLength = 1000;
		                            ResetPieces();
		                        }
		                        else if (a.Length() > lastLength)
		                        {
		                            finished = true;
		                                finishTime = gameTime.TotalGameTime.TotalMilliseconds;
		                                p.Square = p.DestSquare;
		                                lastLength = 1000;
		                                ResetPieces();
		                        }
		                        else 
		                        {
		                            // Keeps this frame's distance for the overshoot test on the
		                            // next frame.
		                            lastLength = a.Length();
		                        }
								
							}
							else
							{
		                        int zdest = p.DestSquare / 8;
		                        int xdest = p.DestSquare % 8;
		                        int zsrc = p.Square / 8;
		                        int xsrc = p.Square % 8;
		                        Vector3 pos = new Vector3(xdest,
		                                    zdest,
		                                    0);
		                        Vector3 pos2 = new Vector3(xsrc,
		                                    zsrc,
		                                    0);
		
		                        // 2D steps a fixed 0.1 square per frame, or 0.2 while the last
		                        // move is shown, without scaling by elapsed time; a three-square
		                        // move takes about 30 frames.
		                        float ratioBoard = 0.1f;
		                        if (board.ShowingLastMove)
		                        {
		                            ratioBoard = 0.2f;
		                        }
		
		                        Vector3 v = Vector3.Normalize(pos - pos2);
		                        p.Position += v * ratioBoard;
		                        // Arrival uses the same rule as in 3D: within 0.1 of the target,
		                        // or farther away than on the previous frame.
		                        Vector3 a = pos - p.Position;
		                        if (a.Length() < 0.1f)
		                        {
		                            finished = true;
		                            finishTime = gameTime.TotalGameTime.TotalMilliseconds;
		                            p.Square = p.DestSquare;
		                            ResetPieces();
		                            lastLength = 1000;
		                        }
		                        else if (a.Length() > lastLength)
		                        {
		                            finished = true;
		                            finishTime = gameTime.TotalGameTime.TotalMilliseconds;
		                            p.Square = p.DestSquare;
		                            ResetPieces();
		                            lastLength = 1000;
		                        }
		                        else
		                        {
		                            lastLength = a.Length();
		                        }
							}
                        }
                        else // no animation
                        {
                           // Without animation, the 3D piece is placed straight at its target
                           // centre with Y 1; the 2D branch snaps the piece through ResetPieces
                           // instead.
                           if (render.Dimensions == Settings.DimensionsEnum.Three)
	                       {
	                           int zdest = p.DestSquare / 8;
	                            int xdest = p.DestSquare % 8;
	                            Vector3 pos = new Vector3(0.5f,
	                                        1,
	                                        3.5f);
	                            pos += new Vector3(7 - xdest - 4, 0, -zdest);
	                            p.Position = pos;
	                            finished = true;
	                            finishTime = gameTime.TotalGameTime.TotalMilliseconds;
	                            p.Square = p.DestSquare;
								
	                        }
	                        else
	                        {
	                            finished = true;
	                            finishTime = gameTime.TotalGameTime.TotalMilliseconds;
	                            p.Square = p.DestSquare;
	                            ResetPieces();
	                        }
                        }
                    }
                    // The event waits 250 ms after arrival. The check sits inside the piece loop,
                    // but finished is cleared on the first firing, so the handler runs once.
                    if (finished == true)
                    {
                        if (finishTime + 250 < gameTime.TotalGameTime.TotalMilliseconds)
                        {
                            finished = false;
                            finishTime = 0.0d;
                            // A handler added through the afterMove event accessor is replaced by
                            // the handler passed to Move on the next call, because Move assigns
                            // afterMoveHandler instead of combining it.
                            if (afterMoveHandler != null)
                            {
                                afterMoveHandler(this, new EventArgs());
                                afterMoveHandler = null;
                            }
                        }
                    }

                    // explodeTime accumulates elapsed milliseconds. Once it passes length, explode
                    // clears, and the piece, already dead, is no longer drawn by either draw path
                    // or the depth pass.
                    if (p.explode == true)
                    {
                        p.explodeTime += gameTime.ElapsedGameTime.Milliseconds;
                        UpdateParticles(p, gameTime);

                        if (p.explodeTime > p.length)
                        {
                            p.explode = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// All three readers advance the same cursor before reading. Because the cursor starts at
        /// -1, the first read returns index 0, and mixing calls skips entries in the other tables.
        /// </summary>
        private float GetRand()
        {
            randPosition++;
            if (randPosition >= numRand)
            {
                randPosition = 0;
            }
            return ourRand[randPosition];
        }

        private float GetRand2()
        {
            randPosition++;
            if (randPosition >= numRand)
            {
                randPosition = 0;
            }
            return ourRand2[randPosition];
        }
        /// <summary>
        /// Returns a whole number from 0 to 99 as a float; the spiral animations use it as a start
        /// offset in milliseconds.
        /// </summary>
        private float GetRand3()
        {
            randPosition++;
            if (randPosition >= numRand)
            {
                randPosition = 0;
            }
            return ourRand3[randPosition];
        }

        /// <summary>
        /// Advances the smoke (sparticles) and debris (particles) arrays of one exploding piece for
        /// the capture animation stored on it. In every case below, Time grows by the elapsed
        /// milliseconds.
        /// </summary>
        private void UpdateParticles(GamePiece p, GameTime gameTime)
        {
            Settings.CaptureAnimationEnum animation = p.animation;

            switch (animation)
            {
                case Settings.CaptureAnimationEnum.Gravity:
                    int numLoop = p.particles.Length;
                    for (int j = 0; j < p.sparticles.Length; j++)
                    {
                        // Smoke drifts by velocity × 0.05 per millisecond and keeps 82.5% of its
                        // speed each frame, so it slows to a stop whatever the frame length.
                        p.sparticles[j].Time += gameTime.ElapsedGameTime.Milliseconds;
                        p.sparticles[j].Position += p.sparticles[j].Velocity * (float)gameTime.ElapsedGameTime.Milliseconds * 0.05f;
                        p.sparticles[j].Velocity *= 0.825f;
                    }

                    for (int i = 0; i < numLoop; i++)
                    {
                        p.particles[i].Time += gameTime.ElapsedGameTime.Milliseconds;
                        // Gravity adds -0.005 to the Y velocity each frame. Below Y 0.75 the
                        // velocity is reflected about the up normal, which flips its Y sign, and a
                        // small random nudge varies each bounce.
                        p.particles[i].Velocity += new Vector3(0.0f, -0.005f, 0.0f);
                        p.particles[i].Position += p.particles[i].Velocity * (float)gameTime.ElapsedGameTime.Milliseconds * 0.05f;
                        if (p.particles[i].Position.Y < 0.75f)
                        {
                            p.particles[i].Velocity = Vector3.Reflect(p.particles[i].Velocity, new Vector3(0, 1, 0));
                            p.particles[i].Velocity += new Vector3((0.5f - (float)rand.NextDouble()) * 0.001f, (0.5f - (float)rand.NextDouble()) * 0.01f, (0.5f - (float)rand.NextDouble()) * 0.001f);
                        }
                    }
                    break;
                // Only ages the particles; nothing moves.
                case Settings.CaptureAnimationEnum.None:
                    int numLoop0 = p.particles.Length;
                    for (int i = 0; i < numLoop0; i++)
                    {
                        p.sparticles[i].Time += gameTime.ElapsedGameTime.Milliseconds;
                        p.particles[i].Time += gameTime.ElapsedGameTime.Milliseconds;
                    }
                    break;
                case Settings.CaptureAnimationEnum.Explosion:

                    int numLoop1 = p.particles.Length;
                    for (int i = 0; i < p.sparticles.Length; i++)
                    {
                        p.sparticles[i].Time += gameTime.ElapsedGameTime.Milliseconds;
                        p.sparticles[i].Position += p.sparticles[i].Velocity * (float)gameTime.ElapsedGameTime.Milliseconds * 0.05f;
                        p.sparticles[i].Velocity *= 0.825f;
                    }

                    for (int i = 0; i < numLoop1; i++)
                    {
                        p.particles[i].Time += gameTime.ElapsedGameTime.Milliseconds;
                        p.particles[i].Velocity += new Vector3(0.0f, -0.005f, 0.0f);
                        p.particles[i].Position += p.particles[i].Velocity * (float)gameTime.ElapsedGameTime.Milliseconds * 0.05f;
                        if (p.particles[i].Position.Y < 1)
                        {
                            p.particles[i].Velocity = Vector3.Reflect(p.particles[i].Velocity, new Vector3(0, 1, 0));
                            // Here the floor is at Y 1, and the nudge -0.005 + GetRand2() lies
                            // between -0.005 and 0.004 on X and Z.
                            p.particles[i].Velocity += new Vector3(-0.005f + GetRand2(), 0, -0.005f + GetRand2());
                        }
                    }
                    break;
                // Particles with Time 0 or less are waiting. Each frame only the first 25 waiting
                // particles start, with Time set to the elapsed time plus 0 to 99 ms, so the
                // spiral fills in over several frames.
                case Settings.CaptureAnimationEnum.SpiralOut:
                    int numLoop2 = 0;
                    int numTurn = 25;

                    for (int i = 0; i < p.sparticles.Length; i++)
                    {
                        p.sparticles[i].Time += gameTime.ElapsedGameTime.Milliseconds;
                        p.sparticles[i].Position += p.sparticles[i].Velocity * (float)gameTime.ElapsedGameTime.Milliseconds * 0.05f;
                        p.sparticles[i].Velocity *= 0.825f;
                    }

                    for (int i = 0; i < p.particles.Length; i++)
                    {
                        if (p.particles[i].Time > 0)
                        {
                            // u counts down from length/40 as the particle ages, so the target
                            // point (u cos u / 140, age/40/15, u sin u / 140) winds toward the
                            // piece while rising. For example, length 1500 at age 0 gives u 37.5
                            // and a radius of about 0.27.
                            float u = (p.length - p.particles[i].Time) / 40;
                            float v = p.particles[i].Time / 40;
                            p.particles[i].Time += gameTime.ElapsedGameTime.Milliseconds;

                            float x = (float)(u * Math.Cos(u) / 140.0f);
                            float y = v / 15.0f;
                            float z = (float)(u * Math.Sin(u) / 140.0f);

                            Vector3 a = p.Position + new Vector3(x, y, z) - p.particles[i].Position;
                            // Each frame the particle closes part of its gap to that point: ratio
                            // (0.25 to 2.648) × elapsed × 0.05, that is 0.2 to 2.12 of the gap at
                            // 16 ms. A factor above 1 carries it past the point.
                            float ratio = 0.25f + GetRand();
                            a = a * ratio * gameTime.ElapsedGameTime.Milliseconds * 0.05f;

                            p.particles[i].Position += a;
                        }
                        else
                        {
                            if (numLoop2 < numTurn)
                            {
                                p.particles[i].Time = gameTime.ElapsedGameTime.Milliseconds + GetRand3();
                            }
                            numLoop2++;
                        }
                    }
                    break;
                // Same scheme, but the radius grows with age (u = age/40) and y = u/20; only 2
                // waiting particles start per frame, with offsets of 0 to 198 ms.
                case Settings.CaptureAnimationEnum.SpiralIn:
                    int numLoop3 = p.particles.Length;
                    int numLoop4 = 0;
                    int numTurn2 = 2;

                    for (int i = 0; i < p.sparticles.Length; i++)
                    {
                        p.sparticles[i].Time += gameTime.ElapsedGameTime.Milliseconds;
                        p.sparticles[i].Position += p.sparticles[i].Velocity * (float)gameTime.ElapsedGameTime.Milliseconds * 0.05f;
                        p.sparticles[i].Velocity *= 0.825f;
                    }

                    for (int i = 0; i < numLoop3; i++)
                    {
                        if (p.particles[i].Time > 0)
                        {
                            float u = p.particles[i].Time / 40;
                            p.particles[i].Time += gameTime.ElapsedGameTime.Milliseconds;

                            float x = (float)(u * Math.Cos(u) / 140.0f);
                            float y = u / 20.0f;
                            float z = (float)(u * Math.Sin(u) / 140.0f);

                            Vector3 a = p.Position + new Vector3(x, y, z) - p.particles[i].Position;
                            float ratio = 0.25f + GetRand();
                            a = a * ratio * gameTime.ElapsedGameTime.Milliseconds * 0.05f;

                            p.particles[i].Position += a;
                        }
                        else
                        {
                            if (numLoop4 < numTurn2)
                            {
                                p.particles[i].Time = gameTime.ElapsedGameTime.Milliseconds + GetRand3() * 2;
                            }
                            numLoop4++;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Draws one piece into the caller's depth effect using its world matrix and that matrix's
        /// inverse transpose. This replaces the shared model's part effects, so a later colour draw
        /// must set them back, as DrawGameObject does.
        /// </summary>
        public void DrawGameObjectDepthMap(GamePiece gameobject, Effect effect)
        {
            effect.Parameters["g_matWorld"].SetValue(gameobject.World);
            effect.Parameters["g_matWorldIT"].SetValue(Matrix.Invert(Matrix.Transpose(gameobject.World)));
            foreach (ModelMesh mesh in gameobject.model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = effect;
                }
                mesh.Draw();
            }
        }
        
        /// <summary>
        /// Feeds the shadow-mapped piece shader the active camera, render's shadow map, four light
        /// positions and pieceAlpha, then draws every mesh of the piece's shared model with it.
        /// </summary>
        public void DrawGameObject(GamePiece gameobject)
        {          
            effect.CurrentTechnique = effect.Techniques["DrawWithShadowMap"];
            effect.Parameters["xWorld"].SetValue(gameobject.World);
            effect.Parameters["xView"].SetValue(cameraManager.ActiveCamera.View);
            effect.Parameters["xProjection"].SetValue(cameraManager.ActiveCamera.Projection);
            effect.Parameters["xCameraPos"].SetValue(cameraManager.ActiveCamera.Position);
            effect.Parameters["ShadowMap"].SetValue(render.ShadowMap);
            effect.Parameters["xLightPosition0"].SetValue(lightManager.Position[(int)LightComponent.LightName.backBlue]);
            effect.Parameters["xLightPosition1"].SetValue(lightManager.Position[(int)LightComponent.LightName.backOrange]);
            effect.Parameters["xLightPosition2"].SetValue(lightManager.Position[(int)LightComponent.LightName.frontYellow]);
            effect.Parameters["xLightPosition3"].SetValue(lightManager.Position[(int)LightComponent.LightName.target]);
            effect.Parameters["pieceAlpha"].SetValue(pieceAlpha);
            
            int backBufferWidth = GraphicsDevice.PresentationParameters.BackBufferWidth;
            int backBufferHeight = GraphicsDevice.PresentationParameters.BackBufferHeight;
            effect.Parameters["g_vRTDimensions"].SetValue(new Vector2(backBufferWidth, backBufferHeight));
            
            // target?
            if (lightManager.Direction[(int)LightComponent.LightName.target].Y < 0)
            {
                // targetOn is true only while the target light's direction has a negative Y,
                // meaning it points down.
                effect.Parameters["targetOn"].SetValue(true);
            }
            else
            {
                effect.Parameters["targetOn"].SetValue(false);
            }
            
            // draw
            foreach (ModelMesh mesh in gameobject.model.Meshes)
            {
                // Black uses dark gray 0.1 and white uses full white; a colour that is neither
                // keeps whatever value the previous draw left in the effect.
                if (gameobject.Color == PlayerColor.Black)
                {
                    effect.Parameters["xSolidColor"].SetValue(new Vector4(0.1f, 0.1f, 0.1f, 1.0f));
                    effect.Parameters["xSpecularPower"].SetValue(2.0f);
                }
                if (gameobject.Color == PlayerColor.White)
                {
                    effect.Parameters["xSolidColor"].SetValue(new Vector4(1, 1, 1, 1));
                    effect.Parameters["xSpecularPower"].SetValue(2.0f);
                }
                
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = effect;
                }
                mesh.Draw();
            }
            
        }

        /// <summary>
        /// Starts a move by storing the player and the handler, then setting DestSquare on the live
        /// piece at sourceSquare, so the next Update begins sliding it. A live piece must stand on
        /// sourceSquare, and the handler replaces any pending one.
        /// </summary>
        public void Move(PlayerIndex player,
                         int sourceSquare,
                         int destSquare,
                         EventHandler<EventArgs> afterMove)
        {
            thisPlayer = player; 
            afterMoveHandler = afterMove;
            PieceAt(sourceSquare).DestSquare = destSquare;
            render.Unresolve();
        }

        /// <summary>
        /// True while any non-null piece, dead ones included, has a DestSquare that differs from
        /// its Square.
        /// </summary>
        public bool AnythingMoving
        {
            get
            {
                foreach (GamePiece p in pieces)
                {
                    if (p != null && p.DestSquare != p.Square)
                    {
                        return true;
                    }
                }
                
                return false;
            }
        }

        /// <summary>
        /// Function to initiate a capture animation with the captured destroying
        /// itself
        /// </summary>
        public void Capture(PlayerIndex player,
                            int sourceSquare,
                            int destSquare,
                            Vector3 targetMouse,
                            EventHandler<EventArgs> afterMove)
        {
            // Move runs first, but because Square changes only on arrival, PieceAt(destSquare)
            // still finds the captured piece rather than the mover. Explode receives the frame
            // time from the most recent DrawModel.
            Move(player, sourceSquare, destSquare, afterMove);
            if (Pwned.SettingsFor(player).CaptureAnimation != Settings.CaptureAnimationEnum.None)
            {
                PieceAt(destSquare).Explode(Game.GraphicsDevice, lastGameTime, player);
            }
            // The captured piece stays in the array as a dead entry, which lookups skip and
            // PlacePieceAt can later reuse.
            PieceAt(destSquare).alive = false;
            UpdateCaptured();
        }

        /// <summary>
        /// Works like Capture, except the captured piece stands on capturedSquare, not destSquare,
        /// and UpdateCaptured runs before the move instead of after it.
        /// </summary>
        public void EnPassentCapture(PlayerIndex player,
                                     int sourceSquare,
                                     int destSquare,
                                     int capturedSquare,
                                     Vector3 targetMouse,
                                     EventHandler<EventArgs> afterMove)
        {
            UpdateCaptured();
            Move(player, sourceSquare, destSquare, afterMove);
            if (Pwned.SettingsFor(player).CaptureAnimation != Settings.CaptureAnimationEnum.None)
            {
                PieceAt(capturedSquare).Explode(Game.GraphicsDevice, lastGameTime, player);
            }
            PieceAt(capturedSquare).alive = false;
        }

        /// <summary>
        /// Draws a dying piece's smoke, then its debris, as point sprites. Depth testing stays on
        /// but depth writes are off, so particles are hidden behind pieces without hiding each
        /// other, and the alpha test drops fully transparent texels.
        /// </summary>
        public void DrawExplodingObject(GamePiece gameobject, GameTime gameTime)
        {
            GraphicsDevice.RenderState.PointSpriteEnable = true;
            GraphicsDevice.RenderState.PointSizeMax = 256;
            GraphicsDevice.RenderState.AlphaBlendEnable = true;
            GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            GraphicsDevice.RenderState.AlphaTestEnable = true;
            GraphicsDevice.RenderState.AlphaFunction = CompareFunction.Greater;
            GraphicsDevice.RenderState.ReferenceAlpha = 0;

            if (gameobject.Color == PlayerColor.White)
            {
                particleEffect.Parameters["SpriteTexture"].SetValue(whiteBallTexture);
            }
            else
            {
                particleEffect.Parameters["SpriteTexture"].SetValue(blackBallTexture);
            }
            smokeEffect.Parameters["SpriteTexture"].SetValue(smokeTexture);

            //specify our vertex format:
            GraphicsDevice.VertexDeclaration = vertexDeclaration;

            // The world matrix is identity because particle positions are computed in world space,
            // around the piece's Position.
            Matrix viewProjection = Matrix.Identity * cameraManager.ActiveCamera.View * cameraManager.ActiveCamera.Projection;

            smokeEffect.Parameters["ViewportHeight"].SetValue(GraphicsDevice.Viewport.Height);
            smokeEffect.Parameters["size"].SetValue(2f);
            smokeEffect.Parameters["Projection"].SetValue(cameraManager.ActiveCamera.Projection);
            smokeEffect.Parameters["shrinkByAge"].SetValue(1000f);
            smokeEffect.Parameters["duration"].SetValue(4000f);
            smokeEffect.Parameters["WVPMatrix"].SetValue(viewProjection);

            particleEffect.Parameters["ViewportHeight"].SetValue(GraphicsDevice.Viewport.Height);
            particleEffect.Parameters["size"].SetValue(0.05f);
            particleEffect.Parameters["Projection"].SetValue(cameraManager.ActiveCamera.Projection);
            particleEffect.Parameters["duration"].SetValue(gameobject.length);
            particleEffect.Parameters["shrinkByAge"].SetValue(3000f);
            particleEffect.Parameters["WVPMatrix"].SetValue(viewProjection);

            // The particle arrays change every Update, so both vertex buffers are refilled from
            // them on each draw.
            gameobject.smokeVertexBuffer.SetData<ParticleVertex>(gameobject.sparticles, 0, gameobject.sparticles.Length);
            gameobject.particleVertexBuffer.SetData<ParticleVertex>(gameobject.particles, 0, gameobject.particles.Length);

            GraphicsDevice.Vertices[0].SetSource(gameobject.smokeVertexBuffer, 0, ParticleVertex.SizeInBytes);

            smokeEffect.Begin();

            foreach (EffectPass pass in smokeEffect.CurrentTechnique.Passes)
            {
                pass.Begin();

                GraphicsDevice.DrawPrimitives(PrimitiveType.PointList, 0, gameobject.sparticles.Length);

                pass.End();
            }

            smokeEffect.End();

            GraphicsDevice.Vertices[0].SetSource(gameobject.particleVertexBuffer, 0, ParticleVertex.SizeInBytes);

            particleEffect.Begin();

            foreach (EffectPass pass in particleEffect.CurrentTechnique.Passes)
            {
                pass.Begin();

                GraphicsDevice.DrawPrimitives(PrimitiveType.PointList, 0, gameobject.particles.Length);

                pass.End();
            }

            particleEffect.End();
            
            // Returns the device to opaque drawing with depth writes on and point sprites off, so
            // the model draws that follow are not blended.
            GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            GraphicsDevice.RenderState.PointSpriteEnable = false;
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            GraphicsDevice.RenderState.SourceBlend = Blend.One;
            GraphicsDevice.RenderState.DestinationBlend = Blend.Zero;
            GraphicsDevice.RenderState.AlphaBlendEnable = false;
            GraphicsDevice.RenderState.AlphaTestEnable = false;
            
        }

        /// <summary>
        /// Rebuilds the side-of-board figures by replaying the whole move history. Each capture
        /// takes the next slot for its colour, eight per column, then fills a second column beside
        /// the first. 2D slots are pixels derived from boardRec and sSize; 3D slots are world
        /// positions.
        /// </summary>
        public void UpdateCaptured()
        {
            capturedpieces.Clear();
                        
            int capturedBlackCount = 0;
            int capturedWhiteCount = 0;

            // For example, with sSize 60 and a boardRec whose right is 700 and bottom is 540,
            // whitePos is (700, 480); blackPos sits one square left of the top-left corner.
            Vector2 whitePos = new Vector2(boardRec.Right, boardRec.Bottom - sSize);
            Vector2 blackPos = new Vector2(boardRec.Left - sSize, boardRec.Top);

            Vector3 v;
   
            foreach (Chess.Move m in ChessGame.MoveHistory) 
            {
                v = Vector3.Zero;

                // A captured type of All marks a move without a capture, so that move gets no
                // figure.
                if (m.CapturedPieceType != Chess.PieceType.All)
                {
                    if (m.CapturedPlayerColor == PlayerColor.Black)
                    {
                        if (Pwned.Settings().Dimensions == Settings.DimensionsEnum.Two)
                        {
                            if (cameraManager.ActiveCameraIndex == 1 || cameraManager.ActiveCameraIndex == 2)
                            {
                                v.X = blackPos.X;
                                v.Y = blackPos.Y;

                                // With the board flipped, captured black pieces stack downward
                                // from the top-left, beside the board; otherwise they stack upward
                                // from the bottom-right.
                                if (capturedBlackCount > 7)
                                {
                                    v.X += sSize;
                                    v.Y += sSize * ((capturedBlackCount - 8));
                                }
                                else
                                {
                                    v.Y += sSize * (capturedBlackCount);
                                }
                            }
                            else
                            {
                                // With the example numbers above, the fourth black capture (count
                                // 3) lands at (700, 300) and the tenth (count 9) at (760, 420).
                                v.X = whitePos.X;
                                v.Y = whitePos.Y;

                                if (capturedBlackCount > 7)
                                {
                                    v.X += sSize;
                                    v.Y -= sSize * ((capturedBlackCount - 8));
                                }
                                else
                                {
                                    v.Y -= sSize * (capturedBlackCount);
                                }
                            }
                        }
                        else
                        {
                            // The black 3D column starts at (-6, 1.075, -3.5) and steps +1 in Z,
                            // so count 3 gives Z -0.5; from the ninth capture on it moves to X -7.
                            Vector3 pos = new Vector3(-6.5f, 0, -7f);
                            pos += new Vector3(0.5f,
                                                    pieceHeight,
                                                    3.5f);

                            v = pos;
                            if (capturedBlackCount > 7)
                            {
                                v.X -= 1;
                                v.Z += (capturedBlackCount - 8);
                            }
                            else
                            {
                                v.Z += capturedBlackCount;
                            }
                        }

                        capturedBlackCount++;
                    }
                    else if (m.CapturedPlayerColor == PlayerColor.White)
                    {
                        if (Pwned.Settings().Dimensions == Settings.DimensionsEnum.Two)
                        {
                            // White takes whichever anchor black is not using under the current
                            // camera, so the two colours always sit on opposite sides; its second
                            // column steps sSize in the other direction.
                            if (cameraManager.ActiveCameraIndex == 1 || cameraManager.ActiveCameraIndex == 2)
                            {
                                v.X = whitePos.X;
                                v.Y = whitePos.Y;

                                if (capturedWhiteCount > 7)
                                {
                                    v.X -= sSize;
                                    v.Y -= sSize * ((capturedWhiteCount - 8));
                                }
                                else
                                {
                                    v.Y -= sSize * (capturedWhiteCount);
                                }
                            }
                            else
                            {
                                v.X = blackPos.X;
                                v.Y = blackPos.Y;

                                if (capturedWhiteCount > 7)
                                {
                                    v.X -= sSize;
                                    v.Y += sSize * ((capturedWhiteCount - 8));
                                }
                                else
                                {
                                    v.Y += sSize * (capturedWhiteCount);
                                }
                            }
                        }
                        else
                        {
                            // The white 3D column starts at (6, 1.075, 3.5) and steps -1 in Z, so
                            // count 2 gives Z 1.5; its second column is at X 7.
                            Vector3 pos2 = new Vector3(5.5f, 0, 0);
                            pos2 += new Vector3(0.5f,
                                                    pieceHeight,
                                                    3.5f);

                            v = pos2;
                            if (capturedWhiteCount > 7)
                            {
                                v.X += 1;
                                v.Z -= (capturedWhiteCount - 8);
                            }
                            else
                            {
                                v.Z -= capturedWhiteCount;
                            }
                        }
                        capturedWhiteCount++;
                    }
                    // A fresh GamePiece each time; it never enters pieces, so Update never
                    // animates it.
                    GamePiece g = new GamePiece();
                    g.PieceType = m.CapturedPieceType;
                    SetModel(ref g);
                    g.Color = m.CapturedPlayerColor;
                    // 2D drops Z and keeps the pixel X and Y.
                    if (Pwned.Settings().Dimensions == Settings.DimensionsEnum.Two)
                    {
                        g.Position = new Vector3(v.X, v.Y, 0);
                    }
                    else
                    {
                        g.Position = v;
                    }
                    capturedpieces.Add(g);
                }
            }
        }

        /// <summary>
        /// Draws every captured figure in 3D with the full piece shader.
        /// </summary>
        private void DrawDeadObjects()
        {
            foreach (GamePiece g in capturedpieces)
            {
                DrawGameObject(g);
            }
        }

        /// <summary>
        /// Draws captured figures as sprites when the setting shows them, scaled 0.4 at low
        /// resolution, 0.65 at medium and 1 otherwise.
        /// </summary>
        private void Draw2DDeadObjects()
        {
            if (Pwned.Settings().ShowCapturedPieces == Settings.CapturedPiecesEnum.Visible)
            {
                float ratio = 1;
                if (XNAUtil.Resolution == ResolutionEnum.Low)
                {
                    ratio = 0.4f;
                }
                else if (XNAUtil.Resolution == ResolutionEnum.Med)
                {
                    ratio = 0.65f;
                }

                if (status.Visible == true)
                {
                    // The scale shrinks by 0.05 while the status bar is visible. For example, a
                    // medium resolution then draws at 0.60.
                    ratio -= statusBarScaleReduction;
                }

                foreach (GamePiece g in capturedpieces)
                {
                    float rot = 0;
                    Color col = Color.White;
                    Texture2D tex = GetPieceTexture(g);
                    // The centred origin makes the stored pixel position the figure's centre; each
                    // sprite gets its own immediate-mode Begin and End.
                    Vector2 origin = new Vector2(tex.Width / 2, tex.Height / 2);
                    spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
                    spriteBatch.Draw(tex,
                        new Vector2(g.Position.X, g.Position.Y),
                        new Rectangle(0, 0, tex.Width, tex.Height),
                        col, rot, origin, ratio,
                        SpriteEffects.None, 0);
                    spriteBatch.End();
                }
            }
        }

        /// <summary>
        /// Captured sprites are drawn first, then live pieces, then exploding pieces last, so their
        /// spinning, shrinking sprites sit on top.
        /// </summary>
        public void Draw2DModel(GameTime gameTime)
        {
            Draw2DDeadObjects();
            foreach (GamePiece p in pieces)
            {
                if (p != null && p.explode == false && p.alive == true)
                {
                    Draw2DGameObject(p, false, gameTime);
                }
            }
            foreach (GamePiece p in pieces)
            {
                if (p != null && p.explode == true)
                {
                    Draw2DGameObject(p, true, gameTime);
                }
            }
        }

        /// <summary>
        /// Fits the board into the title-safe area, minus the status bar at the bottom and the
        /// check box at the top, then draws one piece sprite at its square centre.
        /// </summary>
        public void Draw2DGameObject(GamePiece piece, bool exploding, GameTime gameTime)
        {
            Rectangle safeArea = Game.GraphicsDevice.Viewport.TitleSafeArea;
            Rectangle bounds = new Rectangle(safeArea.Left, safeArea.Top, safeArea.Width, safeArea.Height);

            if (status.Visible == true)
            {
                bounds.Height -= status.Box.Height;
            }
            if (check.Visible == true)
            {
                bounds.Y += check.Box.Height;
                bounds.Height -= check.Box.Height;
            }
            // The square size is the smaller of width/8 and height/8, so the board stays square
            // and fits both ways.
            int squaresX = bounds.Width / 8;
            int squaresY = bounds.Height / 8;

            if (squaresX > squaresY)
            {
                sSize = squaresY;
            }
            else
            {
                sSize = squaresX;
            }

            int width = sSize * 8;
            int height = sSize * 8;

            // The half-square offset puts boardRec's corner at the centre of the first square,
            // matching the sprite's centred origin. For example, a 1280x720 area gives sSize 90
            // and a board 720 wide, so x = 280 + 45 = 325 and y = 45.
            int x = bounds.Left + (bounds.Width - width) / 2 + sSize / 2;
            int y = bounds.Top + (bounds.Height - height) / 2 + sSize / 2;

            boardRec = new Rectangle(x, y, width, height);

            // Captured 2D slots depend on boardRec and sSize, so they are rebuilt whenever the
            // layout changes, for example when the status bar appears.
            if (boardRec != oldBoardRec)
            {
                UpdateCaptured();
            }

            oldBoardRec = boardRec;

            Texture2D tex = GetPieceTexture(piece);
            
            Vector2 pos = new Vector2(piece.Position.X, piece.Position.Y);
            // Camera index 1 or 2 mirrors both axes; for example, column 2 row 1 is drawn at
            // column 5 row 6.
            if (cameraManager.ActiveCameraIndex == 1 || cameraManager.ActiveCameraIndex == 2)
            {
                pos.X = 7 - pos.X;
                pos.Y = 7 - pos.Y;
            }
            // The pixel centre is the boardRec origin plus column and row times sSize; fractional
            // positions during a slide are truncated to whole pixels.
            Vector2 val = new Vector2(boardRec.Left + (int)(pos.X * sSize), boardRec.Top + (int)(pos.Y * sSize));

            if (tex != null)
            {
                float rot = 0;
                float ratio = 1;
                
                if (XNAUtil.Resolution == ResolutionEnum.Low)
                {
                    ratio = 0.4f;
                }
                else if (XNAUtil.Resolution == ResolutionEnum.Med)
                {
                    ratio = 0.65f;
                }

                if (status.Visible == true)
                {
                    ratio -= statusBarScaleReduction;
                }
                float minratio = ratio;
                
                // An exploding sprite spins at explodeTime/100 radians and shrinks linearly over
                // 1500 ms, clamped between 0.1 and the normal scale. At 600 ms the scale is 0.6,
                // or 0.4 at low resolution; at 1400 ms it is 0.1.
                if (exploding && Pwned.SettingsFor(board.ThisPlayerIndex).CaptureAnimation != Settings.CaptureAnimationEnum.None)
                {
                    rot = piece.explodeTime / 100.0f;
                    ratio = (1500.0f - piece.explodeTime) / 1500.0f;
                    if (ratio < 0.1f)
                    {
                        ratio = 0.1f;
                    }
                    if (ratio > minratio)
                    {
                        ratio = minratio;
                    }
                }

                Vector2 origin = new Vector2(tex.Width / 2, tex.Height / 2);
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
                Color col = Color.White;
                // Update's fade sets the sprite opacity; at pieceAlpha 0.3 the alpha byte is 76.
                col.A = (byte)(pieceAlpha * 255);
                spriteBatch.Draw(tex,
                    val,
                    new Rectangle(0, 0, tex.Width, tex.Height),
                    col, rot, origin, ratio,
                    SpriteEffects.None, 0);
                spriteBatch.End();
            }
        }
        
        /// <summary>
        /// Layout from the previous call, compared against the new one to detect changes.
        /// </summary>
        Rectangle oldBoardRec;

        /// <summary>
        /// Maps type and colour to a 2D sprite; any colour other than white gets the black texture,
        /// and an unlisted type yields null.
        /// </summary>
        Texture2D GetPieceTexture(GamePiece piece)
        {
            Texture2D tex = null;

            switch(piece.PieceType)
            {
                case PieceType.Pawn:
                    if (piece.Color == PlayerColor.White)
                    {
                        tex = wpawn;
                    }
                    else
                    {
                        tex = bpawn;
                    }
                    break;
                case PieceType.Rook:
                    if (piece.Color == PlayerColor.White)
                    {
                        tex = wrook;
                    }
                    else
                    {
                        tex = brook;
                    }
                    break;
                case PieceType.Knight:
                    if (piece.Color == PlayerColor.White)
                    {
                        tex = wknight;
                    }
                    else
                    {
                        tex = bknight;
                    }
                    break;
                case PieceType.Bishop:
                    if (piece.Color == PlayerColor.White)
                    {
                        tex = wbishop;
                    }
                    else
                    {
                        tex = bbishop;
                    }
                    break;
                case PieceType.King:
                    if (piece.Color == PlayerColor.White)
                    {
                        tex = wking;
                    }
                    else
                    {
                        tex = bking;
                    }
                    break;
                case PieceType.Queen:
                    if (piece.Color == PlayerColor.White)
                    {
                        tex = wqueen;
                    }
                    else
                    {
                        tex = bqueen;
                    }
                    break;
            }
            return tex;
        }

        /// <summary>
        /// Draws all of the pieces into the depth map for shadow mapping.
        /// </summary>
        public void DrawDepthMap(Effect effect)
        {
            // Captured figures and live pieces at rest go into the shadow depth pass; moving and
            // exploding pieces are left out of the depth map.
            foreach (GamePiece p in capturedpieces)
            {
                DrawGameObjectDepthMap(p, effect);
            }
            foreach (GamePiece p in pieces)
            {
                if (p != null && p.explode == false && p.alive == true && p.Square == p.DestSquare)
                {
                    DrawGameObjectDepthMap(p, effect);
                }
            }
        }
        
        /// <summary>
        /// Stores the frame time for later capture explosions, then draws captured figures and live
        /// pieces, and finally particles, which come last so the pieces already in the depth buffer
        /// can hide them.
        /// </summary>
        public void DrawModel(GameTime gameTime)
        {
            lastGameTime = gameTime;
            DrawDeadObjects();
            foreach (GamePiece p in pieces)
            {
                if (p != null && p.explode == false && p.alive == true)
                {
                    DrawGameObject(p);
                }
            }

            foreach (GamePiece p in pieces)
            {
                if (p != null && p.explode == true)
                {
                    DrawExplodingObject(p, gameTime);
                }
            }
        }
    }
}
