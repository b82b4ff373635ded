/*
 * Builds the squares a piece could reach from a given square, without looking at other pieces, as
 * a list of rays. Generator is the innermost object: it owns the ArrayList and its Generate only
 * empties it. Each MoveDecorator wraps another generator, forwards Moves and MovesFar to it, and
 * in Generate first calls the wrapped one and then appends its own rays, so a chain shares one
 * list that is cleared once and filled by every layer. A square index is split into f = index / 8
 * and r = index % 8, and each ray is a List<ulong> of Util.Squares entries ordered outward from
 * the start.
 */
using System.Collections.Generic;
using System.Collections;

namespace Pwned.Chess.Pieces
{
    public sealed class Generator : IMoveGenerator
    {

        /// <summary>
        /// The single list every decorator in a chain reads and appends to; each entry is one
        /// List&lt;ulong&gt; ray, one per direction or jump.
        /// </summary>
        private ArrayList moves = new ArrayList();

        /// <summary>
        /// MovesFar selects rays that run on to the board edge; false limits each ray to its first
        /// step.
        /// </summary>
        public Generator(bool movesfar)
        {
            MovesFar = movesfar;
        }

        public Generator()
            : this(false)
        {
        }

        public ArrayList Moves
        {
            get { return moves; }
        }

        public bool MovesFar
        {
            get;
            set;
        }

        /// <summary>
        /// Base of the chain: leaves the list empty so the layers above start fresh. Because every
        /// decorator calls its inner Generate before adding, this clear happens before any rays are
        /// appended.
        /// </summary>
        public void Generate(Square sq)
        {
            if (moves.Count > 0)
            {
                moves.Clear();
            }
        }
    }

    public abstract class MoveDecorator : IMoveGenerator
    {
        /// <summary>
        /// The wrapped generator; calls and properties pass through it down to the shared list at
        /// the bottom.
        /// </summary>
        protected IMoveGenerator genr8r;

        public MoveDecorator(IMoveGenerator g)
        {
            genr8r = g;
        }

        #region IMoveGenerator Members

        /// <summary>
        /// Setting MovesFar on any layer sets it on the innermost Generator, so the whole chain
        /// shares one value.
        /// </summary>
        public bool MovesFar
        {
            get
            {
                return genr8r.MovesFar;
            }
            set
            {
                genr8r.MovesFar = value;
            }
        }

        public ArrayList Moves
        {
            get { return genr8r.Moves; }
        }

        public abstract void Generate(Square sq);
 
        #endregion
    }

    public class RankAndFileMove : MoveDecorator
    {
        public RankAndFileMove(IMoveGenerator g)
            : base(g)
        { }

        /// <summary>
        /// Appends up to four rays along the row and column. For square 0 with MovesFar one ray is
        /// 8, 16, 24, ..., 56 and another is 1, 2, ..., 7; the other two directions are skipped
        /// because f and r are both 0.
        /// </summary>
        public override void Generate(Square sq)
        {
            genr8r.Generate(sq);

            // Now handle this piece's special moves.
            int f = (int)sq / 8;
            int r = (int)sq % 8;

            // Move North
            if (f < 7)
            {
                // The adjacent square is always the first element; the loop below extends the ray
                // only when MovesFar is set.
                List<ulong> a = new List<ulong>();
                a.Add((ulong)Util.Squares[(int)sq + 8]);
                if (MovesFar)
                {
                    // i starts at the step already added and is incremented before each use, so
                    // the loop adds f+2 through 7. From f = 5 it adds only 7 after 6.
                    int i = f + 1;
                    while (i < 7)
                    {
                        ++i;
                        a.Add((ulong)Util.Squares[r + 8 * i]);
                    }
                }
                Moves.Add(a);
            }

            // Move South
            if (f > 0)
            {
                List<ulong> a = new List<ulong>();
                a.Add((ulong)Util.Squares[(int)sq - 8]);
                if (MovesFar)
                {
                    // Mirrors the loop above, adding f-2 down to 0 after the adjacent step.
                    int i = f - 1;
                    while (i > 0)
                    {
                        --i;
                        a.Add((ulong)Util.Squares[r + 8 * i]);
                    }
                }
                Moves.Add(a);
            }

            // Move East
            if (r < 7)
            {
                List<ulong> a = new List<ulong>();
                a.Add((ulong)Util.Squares[(int)sq + 1]);
                if (MovesFar)
                {
                    int i = r + 1;
                    while (i < 7)
                    {
                        ++i;
                        a.Add((ulong)Util.Squares[f * 8 + i]);
                    }
                }
                Moves.Add(a);
            }

            // Move West
            if (r > 0)
            {
                List<ulong> a = new List<ulong>();
                a.Add((ulong)Util.Squares[(int)sq - 1]);
                if (MovesFar)
                {
                    int i = r - 1;
                    while (i > 0)
                    {
                        --i;
                        a.Add((ulong)Util.Squares[f * 8 + i]);
                    }
                }
                Moves.Add(a);
            }
        }
    }

    public class DiagonalMove : MoveDecorator
    {
        public DiagonalMove(IMoveGenerator g)
            : base(g)
        { }

        /// <summary>
        /// Appends up to four diagonal rays. Each direction checks both edges before its first
        /// step, since a diagonal step changes f and r together.
        /// </summary>
        public override void Generate(Square sq)
        {
            genr8r.Generate(sq);
            
            // Now handle this piece's special moves.
            int f = (int)sq / 8;
            int r = (int)sq % 8;

            // Move Northwest
            if (f < 7)
            {
                if (r < 7)
                {
                    List<ulong> a = new List<ulong>();
                    // +9 raises both f and r by one; +7 below raises f and lowers r.
                    a.Add((ulong)Util.Squares[(int)sq + 9]);
                    if (MovesFar)
                    {
                        int ai = r + 1;
                        int i = f + 1;

                        // done is decided before the loop so a first step already on the last f or
                        // r adds nothing more. For square 0 with MovesFar the ray is 9, 18, 27,
                        // 36, 45, 54, 63, stopping when both reach 7.
                        bool done = false;
                        if (i == 7 || ai == 7) done = true;
                        while (!done)
                        {
                            ++i;
                            ++ai;
                            a.Add((ulong)Util.Squares[i * 8 + ai]);
                            if (i >= 7 || ai >= 7)
                            {
                                done = true;
                            }
                            else
                            {
                                done = false;
                            }
                        }
                    }
                    Moves.Add(a);
                }

                // Move Northeast
                if (r > 0)
                {
                    List<ulong> a = new List<ulong>();
                    a.Add((ulong)Util.Squares[(int)sq + 7]);
                    if (MovesFar)
                    {
                        int ai = r - 1;
                        int i = f + 1;

                        bool done = false;
                        // Here r counts down, so the stop test is r reaching 0 rather than 7.
                        if (i == 7 || ai == 0) done = true;
                        while (!done)
                        {
                            ++i;
                            --ai;
                            a.Add((ulong)Util.Squares[i * 8 + ai]);
                            if (i >= 7 || ai <= 0)
                            {
                                done = true;
                            }
                            else
                            {
                                done = false;
                            }
                        }
                    }
                    Moves.Add(a);
                }
            }

            if (f > 0)
            {
                // Move Southwest
                if (r < 7)
                {
                    List<ulong> a = new List<ulong>();
                    // -7 lowers f and raises r; -9 below lowers both.
                    a.Add((ulong)Util.Squares[(int)sq - 7]);
                    if (MovesFar)
                    {
                        int ai = r + 1;
                        int i = f - 1;

                        bool done = false;
                        if (i == 0 || ai == 7) done = true;
                        while (!done)
                        {
                            --i;
                            ++ai;
                            a.Add((ulong)Util.Squares[i * 8 + ai]);

                            if (i <= 0 || ai >= 7)
                            {
                                done = true;
                            }
                            else
                            {
                                done = false;
                            }
                        }
                    }
                    Moves.Add(a);
                }

                // Move Southeast
                if (r > 0)
                {
                    List<ulong> a = new List<ulong>();
                    a.Add((ulong)Util.Squares[(int)sq - 9]);
                    if (MovesFar)
                    {
                        int ai = r - 1;
                        int i = f - 1;

                        bool done = false;
                        if (i == 0 || ai == 0) done = true;
                        while (!done)
                        {
                            --i;
                            --ai;
                            a.Add((ulong)Util.Squares[i * 8 + ai]);
                            if (i <= 0 || ai <= 0)
                            {
                                done = true;
                            }
                            else
                            {
                                done = false;
                            }
                        }
                    }
                    Moves.Add(a);
                }
            }
        }
    }

    public class KnightMove : MoveDecorator
    {
        public KnightMove(IMoveGenerator g)
            : base(g)
        { }

        /// <summary>
        /// Adds each knight jump that stays on the board as its own one-square ray, so MovesFar has
        /// no effect. The guards on f and r keep a jump from wrapping past an edge: from square 0
        /// only 10 and 17 survive.
        /// </summary>
        public override void Generate(Square sq)
        {
            genr8r.Generate(sq);
            
            // Now handle this piece's special moves.
            int f = (int)sq / 8;
            int r = (int)sq % 8;

            // Each guard pair allows a change of 1 in f with 2 in r, or 2 in f with 1 in r.
            if (f > 0)
            {
                if (r > 1)
                {
                    List<ulong> a = new List<ulong>();
                    a.Add((ulong)Util.Squares[(f - 1) * 8 + r - 2]);
                    Moves.Add(a);
                }

                if (r < 6)
                {
                    List<ulong> a = new List<ulong>();
                    a.Add((ulong)Util.Squares[(f - 1) * 8 + r + 2]);
                    Moves.Add(a);
                }
            }

            if (f > 1)
            {
                if (r > 0)
                {
                    List<ulong> a = new List<ulong>();
                    a.Add((ulong)Util.Squares[(f - 2) * 8 + r - 1]);
                    Moves.Add(a);
                }

                if (r < 7)
                {
                    List<ulong> a = new List<ulong>();
                    a.Add((ulong)Util.Squares[(f - 2) * 8 + r + 1]);
                    Moves.Add(a);
                }
            }

            if (f < 7)
            {
                if (r > 1)
                {
                    List<ulong> a = new List<ulong>();
                    a.Add((ulong)Util.Squares[(f + 1) * 8 + r - 2]);
                    Moves.Add(a);
                }

                if (r < 6)
                {
                    List<ulong> a = new List<ulong>();
                    a.Add((ulong)Util.Squares[(f + 1) * 8 + r + 2]);
                    Moves.Add(a);
                }
            }

            if (f < 6)
            {
                if (r > 0)
                {
                    List<ulong> a = new List<ulong>();
                    a.Add((ulong)Util.Squares[(f + 2) * 8 + r - 1]);
                    Moves.Add(a);
                }

                if (r < 7)
                {
                    List<ulong> a = new List<ulong>();
                    a.Add((ulong)Util.Squares[(f + 2) * 8 + r + 1]);
                    Moves.Add(a);
                }
            }
        }
    }

    public class PawnMove : MoveDecorator
    {
        public PawnMove(IMoveGenerator g)
            : base(g)
        { }

        /// <summary>
        /// Adds only the two diagonal squares ahead, each as a one-square ray; no straight move is
        /// generated here. When f is 0 or 7 the list is left empty after the inner Generate.
        /// </summary>
        public void Generate(Square sq, PlayerColor c)
        {
            genr8r.Generate(sq);

            // Now handle this piece's special moves.
            int f = (int)sq / 8;
            int r = (int)sq % 8;

            if (f == 0 || f == 7)
            {
                return;
            }

            int i;          // Move to the northwest if working from the white perspective
            int j;          // Move to the northeast if working from the white perspective.

            // Check to see which direction this pawn is going.
            if (c == PlayerColor.Black)
            {
                // Moving southward. Move to the southeast and southwest.
                i = 7;
                // i always lowers r by one and j raises it, in both colours, which is why i pairs
                // with the r > 0 guard and j with r < 7. A Black pawn on square 12 yields 19 and
                // 21; a White pawn there yields 3 and 5.
                j = 9;
            }
            else
            {
                // Moving northward. Move to the northeast and northwest.
                i = -9;
                j = -7;
            }

            if (r > 0)
            {
                List<ulong> a = new List<ulong>();
                a.Add((ulong)Util.Squares[(int)sq + i]);
                Moves.Add(a);
            }

            if (r < 7)
            {
                List<ulong> a = new List<ulong>();
                a.Add((ulong)Util.Squares[(int)sq + j]);
                Moves.Add(a);
            }
        }

        public override void Generate(Square sq)
        {
            // The one-argument form always generates Black's squares; White needs the two-argument
            // overload.
            Generate(sq, PlayerColor.Black);
        }
        
    }
}
