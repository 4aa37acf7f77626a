/*
 * Collects text tagged with numeric modes, wraps it to a box's pixel width and draws the newest
 * lines that fit its height, colouring each run by its mode. Text moves through three Data
 * buffers: Add parses input into toAdd, and Update appends toAdd to natural (lines split only at
 * line feeds) and wraps just the new part into forDraw. Update then trims forDraw to the box
 * height and trims natural to what forDraw still shows. UpdateSize must set a positive width
 * first; until then adds, switches, updates and draws are ignored. A Data.Calculator measures and
 * draws text, and a Mode maps mode numbers to colours.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace IXMETRA.IO
{
    public class ScrollBox
    {
        /// <summary>
        /// Shared default palette, used by the Draw and Update overloads that take no Mode.
        /// </summary>
        public static Standard TheStandard = new Standard();
        
        //================================================================
        //--- Membership.

        private Font font = null;
        /// <summary>
        /// Parsed text not yet merged into natural; each Update that has new data empties it.
        /// </summary>
        private Data toAdd = null;
        /// <summary>
        /// Lines as entered, split only at line feeds; kept trimmed to the lines that still back
        /// something in forDraw.
        /// </summary>
        private Data natural = null;
        /// <summary>
        /// The wrapped lines that are actually drawn; after each Update they fill at most the box
        /// height.
        /// </summary>
        private Data forDraw = null;
        private Size size;
        /// <summary>
        /// Set when the width differs from the previous one; only Update clears it, after
        /// rewrapping.
        /// </summary>
        private bool widthChanged = false;
        /// <summary>
        /// Set by Add and Reset so that the next Update merges toAdd.
        /// </summary>
        private bool newData = false;
        /// <summary>
        /// Number of Add calls and successful switches since the last Update or Reset.
        /// </summary>
        private int count = 0;

        //================================================================
        //--- Constructor.

        public ScrollBox()
        {
            toAdd = new Data();
            natural = new Data();
            forDraw = new Data();
            size = new Size(0, 0);
            widthChanged = false;
            newData = false;
            count = 0;
        }

        //================================================================
        //--- Management.

        public bool IsValid()
        {
            // A box with no width cannot wrap text, so every public operation checks this first.
            return (size.Width > 0);
        }

        public int GetUpdateCount()
        {
            return count;
        }

        /// <summary>
        /// The return value reports whether a rewrap is pending, not only whether this call changed
        /// the width. After the width goes from 0 to 300, a second call with 300 still returns true
        /// until Update runs.
        /// </summary>
        public bool UpdateSize(int width, int height )
        {
            if (size.Width != width)
            {
                widthChanged = true;
            }
            size.Width = width;
            size.Height = height;

            return widthChanged;
        }

        public bool Reset()
        {
            toAdd.Reset();
            natural.Reset();
            forDraw.Reset();
            // newData is set even though toAdd is empty, so the next Update takes the append path;
            // with natural empty, that path rebuilds forDraw from nothing.
            newData = true;
            count = 0;

            return (IsValid());
        }

        public void Add(int mode, int escapeMode, Bytes bytes)
        {
            if (!IsValid())
            {
                return;
            }
            
            // Parses the input into toAdd at once; nothing is wrapped until Update.
            toAdd.Update(mode, escapeMode, bytes);
            newData = true;
            count++;
        }

        public void Add(int mode, int escapeMode, string text)
        {
            if (!IsValid())
            {
                return;
            }

            toAdd.Update(mode, escapeMode, text);
            newData = true;
            count++;
        }

        /// <summary>
        /// Recolours the trailing run of blocks whose mode is from or escapeFrom, working back from
        /// the newest text.
        /// </summary>
        public void SwitchLast(int from, int escapeFrom, int to, int escapeTo)
        {
            if (!IsValid())
            {
                return;
            }

            bool carryOn = false;
            bool switched = false;

            // toAdd holds the newest text, so it is searched first. carryOn comes back true only
            // when every block in it matched, or it was empty, which means the run may continue
            // into older text.
            if (toAdd.SwitchLast(from, escapeFrom, to, escapeTo, ref carryOn))
            {
                switched = true;
            }
            if (carryOn)
            {
                if (natural.SwitchLast(from, escapeFrom, to, escapeTo, ref carryOn))
                {
                    switched = true;
                    // forDraw changes only when natural did, which keeps the wrapped copy's
                    // colours in step with its source; the carryOn it returns is not used.
                    forDraw.SwitchLast(from, escapeFrom, to, escapeTo, ref carryOn);
                }
            }
            
            if (switched)
            {
                count++;
            }
        }

        //================================================================
        //--- Draw.

        public void Draw( int x, int y, Data.Calculator calc )
        {
            // Brings the buffers up to date before drawing, so every earlier Add shows. startAtTop
            // places a short history at the top of the box rather than at its bottom.
            if (!IsValid())
            {
                return;
            }

            //---
            //--- Update the data.

            Update(calc);

            //---
            //--- Now, we can draw.

            forDraw.Draw(calc, x, y, size.Height, true);
        }

        public void Draw(Graphics g, int x, int y)
        {
            Draw(g, x, y, TheStandard);
        }

        public void Draw(Graphics g, int x, int y, Mode mode)
        {
            // A new calculator is built on each call, so it picks up the current font and palette;
            // all heights and widths come from the font set through TheFont.
            GraphicsCalculator calc = new GraphicsCalculator(g, mode, font);
            Draw(x, y, calc);
        }

        public void Update(Data.Calculator calc)
        {
            if (!IsValid())
            {
                return;
            }

            //---
            //--- We want minumum effort.
            //---
            //--- There are a few interesting cases where we
            //--- do better than creating a new buffer from
            //--- scratch:
            //---
            //--- a) When the width doesn't change, it means
            //--- we can start from where we last left off.
            //---
            //--- b) If the width changed, we can simply
            //--- start breaking lines from the top again.
            //---
            //--- c) When data was appended, it gets broken
            //--- into lines. This new data is then added
            //--- to whatever was broken already.
            //---
            //--- d) In all cases, should now go from the
            //--- broken lines back to just the necessary
            //--- amount of lines.
            //---

            if (widthChanged)
            {
                // A width change rewraps all of natural from scratch into forDraw, which Break
                // clears first.
                natural.Break(calc, size.Width, forDraw);
                widthChanged = false;
            }

            if (newData)
            {
                int width = size.Width;

                // Zero is never handed out as a line ident, so lastID 0 after GetLastLocation
                // means natural was empty.
                int lastID = 0;
                int lastChar = 0;
                // The location must be taken before Append, because Append may extend that same
                // last line; lastChar then marks where the new characters in it begin. Example:
                // with an open last line "abc" and toAdd "de", lastChar is 3, and only "de" is
                // wrapped onto that line's existing wrapped tail.
                natural.GetLastLocation(ref lastID, ref lastChar);
                natural.Append(toAdd);
                natural.BreakFrom(calc, width, forDraw, lastID, lastChar);

                toAdd.Reset();
                // Trimming forDraw decides which wrapped lines survive. natural is then cut back
                // to only the text behind them, so a later rewrap after a width change covers only
                // what can still be seen.
                forDraw.TrimToHeight(size.Height);
                natural.TrimToBroken(forDraw);
                newData = false;
            }

            // The update count is cleared even when nothing changed.
            count = 0;
        }

        public void Update( Graphics g )
        {
            Update(g, TheStandard);
        }

        public void Update(Graphics g, Mode mode)
        {
            GraphicsCalculator calc = new GraphicsCalculator(g, mode, font);
            Update(calc);
        }

        public Font TheFont
        {
            set
            {
                font = value;
            }
        }

        //================================================================
        //---

        public void AddText(Bytes bytes)
        {
            // Mode 0 with no escape mode: tabs become three spaces, carriage returns vanish and
            // other control bytes show as dots.
            Add(0, -1, bytes);
        }

        public void AddText(string text)
        {
            Add(0, -1, text);
        }

        public void AddInput(Bytes bytes)
        {
            // Mode 1. Tab, CR and LF markers become separate blocks in mode 11, and other control
            // bytes appear inline as their decimal value in angle brackets.
            Add(1, 11, bytes);
        }

        public void AddInput(string text)
        {
            Add(1, 11, text);
        }

        public void AddInputDot(Bytes bytes)
        {
            // Mode 1 like AddInput, but with no escape mode, so control bytes are shown as in
            // AddText.
            Add(1, -1, bytes);
        }

        public void AddInputDot(string text)
        {
            Add(1, -1, text);
        }

        public void AddOutput(Bytes bytes)
        {
            // Mode 2 with escape mode 12, escaped in the same way as AddInput.
            Add(2, 12, bytes);
        }

        public void AddOutput(string text)
        {
            Add(2, 12, text);
        }

        public void AddGood(Bytes bytes)
        {
            // Uses the same mode pair as AddInput, 1 and 11.
            Add(1, 11, bytes);
        }

        public void AddGood(string text)
        {
            Add(1, 11, text);
        }

        public void AddBad(Bytes bytes)
        {
            // Mode 3 with escape mode 13.
            Add(3, 13, bytes);
        }

        public void AddBad(string text)
        {
            Add(3, 13, text);
        }

        public void AddUnknown(Bytes bytes)
        {
            // Mode 4 with escape mode 14; SwitchToGood or SwitchToBad can recolour such text
            // later.
            Add(4, 14, bytes);
        }

        public void AddUnknown(string text)
        {
            Add(4, 14, text);
        }

        public void SwitchToGood()
        {
            // Turns the trailing run of mode 4 and 14 blocks into 1 and 11; escape blocks stay
            // escape blocks.
            SwitchLast(4, 14, 1, 11);
        }

        public void SwitchToBad()
        {
            // Like SwitchToGood, but the target modes are 3 and 13.
            SwitchLast(4, 14, 3, 13);
        }

        //================================================================
        //---

        public class Data
        {
            //================================================================
            //--- Membership.

            private int nextID = 1;
            /// <summary>
            /// One entry per Line. In forDraw, several consecutive entries share one ident when a
            /// natural line wrapped into several pieces.
            /// </summary>
            private List<Line> line = new List<Line>();

            //================================================================
            //--- Construction and management.

            public Data()
            {
                // Idents start at 1; 0 serves as the empty-buffer marker that GetLastLocation
                // returns.
                nextID = 1;
                line = new List<Line>();
            }

            public bool IsEmpty
            {
                get { return (line.Count == 0); }
            }

            public int NmrLine
            {
                get { return line.Count; }
            }

            public Line GetLine(int i)
            {
                return line[i];
            }

            public void Reset()
            {
                nextID = 1;
                line.Clear();
            }

            public void Copy(Data data)
            {
                // Copying the counter keeps later idents from reusing ones that were copied in.
                nextID = data.nextID;

                line.Clear();
                int n = data.line.Count;
                for (int i = 0; i < n; i++)
                {
                    // Copies line by line, so the two buffers can change independently afterwards.
                    line.Add(new Line(data.line[i]));
                }
            }

            //================================================================
            //--- Data preparation.

            public bool IsPrint(char ch)
            {
                // The char is truncated to its low 8 bits; only 32 to 126 count as printable.
                byte b = (byte)ch;
                if ( b < 32 )
                {
                    return false;
                }
                if (b > 126)
                {
                    return false;
                }
                return true;
            }

            public void Update(int mode, int escapeMode, Bytes bytes)
            {
                int n = bytes.Length;
                // A capacity of five characters per byte covers the widest expansion, such as
                // "<tab>" or "<255>".
                StringBuilder s = new StringBuilder(5 * n);

                for (int i = 0; i < n; i++)
                {
                    char ch = (char)bytes.GetByte(i);
                    byte b = (byte)ch;
                    // Code 169 is passed through as it is, in addition to the printable range.
                    if (IsPrint(ch) || ch == 169)
                    {
                        s.Append(ch);
                        continue;
                    }
                    switch (ch)
                    {
                        case '\t':
                            {
                                // When the escape mode equals the text mode, the marker stays
                                // inline in the same block.
                                if (escapeMode == mode)
                                {
                                    s.Append("<tab>");
                                }
                                else
                                {
                                    if (escapeMode >= 0)
                                    {
                                        // Pending text is flushed first, so the marker becomes its
                                        // own block in escapeMode between the text around it.
                                        AddToLine(mode, s.ToString());
                                        AddToLine(escapeMode, "<tab>");
                                        s.Length = 0;
                                    }
                                    else
                                    {
                                        // With no escape mode, a tab is written as three spaces.
                                        s.Append("   ");
                                    }
                                }
                            }
                            break;

                        case '\r':
                            {
                                if (escapeMode == mode)
                                {
                                    s.Append("<cr>");
                                }
                                else
                                {
                                    // With no escape mode, a carriage return is dropped entirely.
                                    if (escapeMode >= 0)
                                    {
                                        AddToLine(mode, s.ToString());
                                        AddToLine(escapeMode, "<cr>");
                                        s.Length = 0;
                                    }
                                }
                            }
                            break;

                        case '\n':
                            {
                                if (escapeMode == mode)
                                {
                                    s.Append("<lf>");
                                }
                                else
                                {
                                    if (escapeMode >= 0)
                                    {
                                        AddToLine(mode, s.ToString());
                                        AddToLine(escapeMode, "<lf>");
                                        s.Length = 0;
                                    }
                                }

                                // Any marker is placed before the line is ended, so it sits at the
                                // end of this line and the next text starts a new Line.
                                EndLine(mode, s.ToString());
                                s.Length = 0;
                            }
                            break;

                        default:
                            {
                                if (escapeMode < 0)
                                {
                                    // Other control bytes show as "." or, with an escape mode,
                                    // inline in the current mode as their decimal value; for
                                    // example, byte 7 becomes "<7>".
                                    s.Append(".");
                                }
                                else
                                {
                                    s.Append("<" + b.ToString() + ">");
                                }
                            }
                            break;
                    }                    
                }

                // Flushes the rest; an empty remainder adds nothing, so no empty blocks appear.
                AddToLine(mode, s.ToString());
            }

            public void Update(int mode, int escapeMode, string text)
            {
                // The text is turned into Bytes first, so both overloads share one escaping path.
                Bytes bytes = new Bytes();
                bytes.Add(text);
                Update(mode, escapeMode, bytes);
            }

            //================================================================
            //--- Appending.

            public bool SwitchLast(int from, int escapeFrom, int to, int escapeTo, ref bool carryOn)
            {
                bool switched = false;

                int nLine = NmrLine;
                // Walks lines newest first. Each Line switches its trailing matching blocks and
                // clears carryOn at the first block that does not match.
                for (int i = nLine - 1; i >= 0; i--)
                {
                    if (line[i].SwitchLast(from, escapeFrom, to, escapeTo, ref carryOn))
                    {
                        switched = true;
                    }
                    
                    if (!carryOn)
                    {
                        return switched;
                    }
                }

                // Reached only when every line matched throughout, or there were no lines, so the
                // caller may carry on into older text.
                carryOn = true;

                return switched;
            }

            public void Append(Data toAdd)
            {
                int nSrc = toAdd.NmrLine;
                if (nSrc == 0)
                {
                    return;
                }

                int nDst = NmrLine;
                if (nDst == 0)
                {
                    // An empty buffer takes a full copy, idents and ident counter included.
                    Copy(toAdd);
                    return;
                }

                int iFirst = 0;
                Line dstLastLine = line[line.Count - 1];
                // An unended last line is still open. The first incoming line's blocks join it
                // under its existing ident, and that line's ended flag carries over.
                if (!dstLastLine.HasEnded())
                {
                    dstLastLine.Append(toAdd.line[0]);
                    iFirst = 1;
                }

                for (int i = iFirst; i < nSrc; i++)
                {
                    // The remaining lines get fresh idents from this buffer's counter, so idents
                    // stay distinct here and FindLine finds the right line.
                    line.Add(new Line(NextID(), toAdd.line[i]));
                }
            }

            //================================================================
            //--- Line location.

            public int FindLine(int ident)
            {
                // Linear search that returns the first match, or -1.
                int n = NmrLine;
                for (int i = 0; i < n; i++)
                {
                    if (line[i].GetIdent() == ident)
                    {
                        return i;
                    }
                }

                return -1;
            }

            //================================================================
            //--- Data.

            public void GetLastLocation(ref int ident, ref int nChar)
            {
                //---
                //--- Note:
                //---
                //--- This is the real number of characters so far.
                //--- Other lines with the same ident may exist,
                //--- but they fall under this count.
                //---

                int nLine = NmrLine;
                if (nLine == 0)
                {
                    ident = 0;
                    nChar = 0;
                    return;
                }

                // Gives the last line's ident and its full text length, or 0 and 0 for an empty
                // buffer.
                Line last = line[line.Count - 1];
                ident = last.GetIdent();
                nChar = last.GetTextLength();
            }

            public void GetFirstLocation(ref int ident, ref int nChar)
            {
                //---
                //--- Note:
                //---
                //--- This is the real number of characters so far.
                //--- Other lines with the same ident may exist,
                //--- but they fall under this count.
                //---

                int nLine = NmrLine;
                if (nLine == 0)
                {
                    ident = 0;
                    nChar = 0;
                    return;
                }

                //---
                //--- Sort out the ident.
                //---

                ident = line[0].GetIdent();
                // On forDraw, this sums the pieces at the top that came from one natural line.
                // Example: pieces of 15 and 10 characters with ident 7 give ident 7 and 25.
                nChar = line[0].GetTextLength();
                for (int i = 1; i < nLine; i++)
                {
                    Line n = line[i];
                    if (n.GetIdent() != ident)
                    {
                        break;
                    }

                    nChar += n.GetTextLength();
                }
            }

            public void Break(Data.Calculator calc, int width, Data broken)
            {
                // The target is cleared, so this always rebuilds it completely. InitMode(true)
                // tells the calculator it is measuring, not drawing.
                broken.Reset();
                calc.InitMode(true);

                int n = NmrLine;
                for (int i = 0; i < n; i++)
                {
                    Line l = GetLine(i);
                    l.Break(calc, width, broken);
                }
            }

            public void BreakFrom(Data.Calculator calc, int width, Data broken, int lastID, int lastChar)
            {
                // lastID 0 means this buffer was empty before the append, so everything is wrapped
                // afresh.
                if (lastID == 0)
                {
                    Break(calc, width, broken);
                    return;
                }

                int iLine = FindLine(lastID);
                // If the recorded line is no longer present, broken is left as it is and nothing
                // new is wrapped.
                if (iLine < 0)
                {
                    return;
                }

                calc.InitMode(true);
                Line last = line[iLine];
                // The line grew only if Append extended an open last line. Wrapping then resumes
                // on broken's last piece, taken as that line's tail, starting from that piece's
                // recorded width.
                if (last.GetTextLength() > lastChar)
                {
                    Line brokenLast = broken.line[broken.line.Count - 1];
                    int usedWidth = brokenLast.GetWidth();

                    int iBlock = last.FindBlock(lastChar);
                    Line.Block block = last.GetBlock(iBlock);
                    // Only the part of this block from lastChar on is new. Example: 12 old
                    // characters plus 8 appended in the same mode make one block [0,20), giving a
                    // cut of 8 characters from 12. A different mode would have started a new block
                    // at 12, which is found here instead.
                    int nChar = block.End() - lastChar;

                    if (nChar > 0)
                    {
                        Line.Block cut = new Line.Block(block.GetMode(), lastChar, nChar);
                        last.BreakBlock(calc, width, cut, ref usedWidth, brokenLast, broken);
                    }

                    // Later blocks of the same line are wrapped whole.
                    last.BreakContinue(calc, width, iBlock + 1, ref usedWidth, brokenLast, broken);
                }

                //---
                //--- Done.
                //---

                int n = NmrLine;
                // Every line after it came from the append and is wrapped as a new line.
                for (int i = iLine + 1; i < n; i++)
                {
                    Line l = GetLine(i);
                    l.Break(calc, width, broken);
                }
            }

            public void TrimToHeight(int height)
            {
                int n = NmrLine;
                int i = n;
                for ( int totalHeight = height;  i > 0 && totalHeight > 0; i-- )
                {
                    Line l = GetLine(i - 1);
                    totalHeight -= l.GetMaxHeight();
                }

                // i = 0 means every line fits.
                if (i == 0)
                {
                    return;
                }

                line.RemoveRange(0, i);
            }

            public void TrimToBroken(Data broken)
            {
                // Nothing is drawn, so no natural text is kept.
                if (broken.IsEmpty)
                {
                    Reset();
                    return;
                }

                int ident = 0;
                int nChar = 0;
                broken.GetFirstLocation(ref ident, ref nChar);
                // The ident of the top wrapped piece names the natural line it came from.
                int i = FindLine(ident);
                if (i < 0)
                {
                    //---
                    //--- Bizarre.
                    //---
                    return;
                }

                if (i > 0)
                {
                    line.RemoveRange(0, i);
                }

                //---
                //--- May need additional trimming.
                //---

                Line n = line[0];
                // Keeps only the last nChar characters, the part the surviving pieces show.
                // Example: a 40-character line wrapped as 15, 15 and 10, whose first piece was
                // trimmed, gives nChar 25, so its first 15 characters go.
                n.ShortenTo(nChar);
            }

            public void Draw(Data.Calculator calc, int x, int y, int height, bool startAtTop)
            {
                //---
                //--- We want to draw as many as will
                //--- fit in the intended area.
                //---

                int nLine = NmrLine;
                int i = nLine;
                int availHeight = height;
                // Uses the same bottom-up count as TrimToHeight. Afterwards availHeight is the
                // free space above the first drawn line; it is negative when that line only partly
                // fits, so the line starts above y.
                for (; i > 0 && availHeight > 0; i--)
                {
                    Line l = GetLine(i - 1);
                    availHeight -= l.GetMaxHeight();
                }

                // With startAtTop, lines that do not fill the box are drawn from y downwards
                // instead of sitting at its bottom.
                if (startAtTop && availHeight > 0)
                {
                    availHeight = 0;
                }

                //---
                //--- Looks like we can draw.
                //---

                calc.InitMode(false);
                // Example: height 50 with five lines of 20 leaves availHeight at -10 and i = 2, so
                // the lines are drawn at y-10, y+10 and y+30.
                for (int ii = i; ii < nLine; ii++)
                {
                    Line n = GetLine(ii);
                    int lineHeight = n.GetMaxHeight();
                    calc.Move(x, y + availHeight);
                    int currHeight = 0;
                    int nBlock = n.NmrBlock();
                    for (int jj = 0; jj < nBlock; jj++)
                    {
                        Line.Block b = n.GetBlock(jj);
                        calc.SetMode(b.GetMode(), false);

                        // A block whose font height is less than the line's tallest is moved down
                        // by the difference, so they share a bottom edge; currHeight tracks the
                        // offset already applied.
                        int height1 = (n.GetMaxHeight() - calc.GetHeight());
                        if (height1 != currHeight)
                        {
                            int height2 = height1 - currHeight;
                            calc.MoveRel(0, height2);
                            currHeight = height1;
                        }

                        // DrawText advances x itself, so the blocks follow one another across the
                        // line.
                        calc.DrawText(n.GetText(b));
                    }

                    availHeight += lineHeight;
                }
            }

            public override string ToString()
            {
                StringBuilder s = new StringBuilder();
                // Debug listing: a leading blank line, then one Line per line.
                s.AppendLine();

                for (int i = 0; i < line.Count; i++)
                {
                    s.Append(line[i].ToString());
                    s.AppendLine();
                }

                return s.ToString();
            }

            //================================================================
            //--- Internal.

            private void AddToLine(int mode, string text)
            {
                // Empty text is ignored, so no zero-length blocks are created.
                if (text == string.Empty)
                {
                    return;
                }

                int n = NmrLine;
                Line l;
                if (n == 0)
                {
                    l = new Line(NextID());
                    line.Add(l);
                    l.Append(mode, text);
                    return;
                }

                Line last = line[line.Count - 1];
                // An ended line is closed; text after a line feed starts a new line with a new
                // ident.
                if (last.HasEnded())
                {
                    l = new Line(NextID());
                    line.Add(l);
                    l.Append(mode, text);
                    return;
                }

                last.Append(mode, text);
            }

            private void EndLine(int mode, string text)
            {
                // The text is flushed first, so it belongs to the line being ended.
                AddToLine(mode, text);

                int n = line.Count;
                Line l;
                if (n == 0)
                {
                    // With no open line to end, an empty ended line is added; this records a blank
                    // line, such as one from two line feeds in a row.
                    l = new Line(NextID());
                    line.Add(l);
                    l.End();
                    return;
                }

                Line last = line[line.Count - 1];
                if (last.HasEnded())
                {
                    l = new Line(NextID());
                    line.Add(l);
                    l.End();
                    return;
                }

                last.End();
            }

            private int NextID()
            {
                int ret = nextID;
                // Idents run from 1 to 10000 and then wrap back to 1, so 0 is never issued.
                if ((nextID = nextID + 1) > 10000)
                {
                    nextID = 1;
                }
                return ret;
            }

            //================================================================
            //--- 

            public abstract class Calculator
            {
                /// <summary>
                /// forCalcOnly is true while wrapping and false while drawing; mode is the number
                /// that was passed to Add.
                /// </summary>
                public abstract void SetMode(int mode, bool forCalcOnly);

                /// <summary>
                /// Called with true before each wrap and with false before drawing; the default
                /// does nothing.
                /// </summary>
                public virtual void InitMode(bool forCalcOnly)
                {

                }

                public abstract int GetHeight();

                /// <summary>
                /// As BreakBlock uses it: returns true when the text must break, with nChar leading
                /// characters that fit and their width in actual. Returns false when the whole text
                /// fits, with its width in actual.
                /// </summary>
                public abstract bool CalcTextBreak(string text,
                                                int availWidth,
                                                ref int nChar,
                                                ref int actual);

                /// <summary>
                /// Move, MoveRel and DrawText work on a cursor that the calculator keeps.
                /// </summary>
                public abstract void Move(int x, int y);

                public abstract void MoveRel(int dx, int dy);

                public abstract void DrawText(string text);
            }

            //================================================================
            //---

            public class Line
            {
                //================================================================
                //--- Membership.

                private List<Block> block;
                /// <summary>
                /// Shared by a natural line and by every piece wrapped from it.
                /// </summary>
                private int ident;
                /// <summary>
                /// Null until the first append; blocks cover it end to end, in order.
                /// </summary>
                private string text;
                private bool hasEnded;
                /// <summary>
                /// Tallest font height among the blocks placed on this line, used for vertical
                /// layout.
                /// </summary>
                private int maxHeight;
                /// <summary>
                /// Pixel width set while wrapping; BreakFrom continues from it.
                /// </summary>
                private int width;

                //================================================================
                //---

                public Line(int _ident)
                {
                    // The text stays null until the first Append.
                    block = new List<Block>();
                    ident = _ident;
                    hasEnded = false;
                    maxHeight = 0;
                }

                /// <summary>
                /// Copies, then replaces the ident; Append uses this for lines moved in from toAdd.
                /// </summary>
                public Line(int _ident, Line line)
                {
                    block = new List<Block>();
                    Copy(line);
                    ident = _ident;
                }

                public Line(Line line)
                {
                    block = new List<Block>();
                    Copy(line);
                }

                public void Copy(Line line)
                {
                    block.Clear();
                    int n = line.NmrBlock();
                    for (int i = 0; i < n; i++)
                    {
                        block.Add(new Block(line.block[i]));
                    }

                    ident = line.ident;
                    // Strings are immutable, so sharing text is enough; blocks are copied one by
                    // one.
                    text = line.text;
                    hasEnded = line.hasEnded;
                    maxHeight = line.maxHeight;
                    width = line.width;
                }

                public int GetIdent()
                {
                    return ident;
                }

                public void Append(int mode, string extra)
                {
                    // Appending nothing leaves the blocks unchanged.
                    int add = extra.Length;
                    if (add == 0)
                    {
                        return;
                    }

                    //---
                    //--- In case of the null case,
                    //--- add the length to the text
                    //--- afterwards.
                    //---

                    if (string.IsNullOrEmpty(text))
                    {
                        // The first text gets a single block starting at offset 0.
                        block.Add(new Block(mode, 0, add));
                    }
                    else
                    {
                        if (block.Count <= 0)
                        {
                            // Existing text with no blocks gets one block covering it, in the
                            // incoming mode.
                            block.Add(new Block(mode, 0, this.text.Length));
                        }

                        Block b = block[block.Count - 1];
                        if (b.GetMode() == mode)
                        {
                            // Adjacent text in the same mode merges into one block. Example: "ab"
                            // then "cd" in mode 0 give block (0, 0, 4); a following "e" in mode 1
                            // adds block (1, 4, 1).
                            b.ExtendBy(add);
                        }
                        else
                        {
                            block.Add(new Block(mode, b.End(), add));
                        }
                    }

                    text += extra;
                }

                public void Append(Line line)
                {
                    int n = line.NmrBlock();
                    for (int i = 0; i < n; i++)
                    {
                        Block b = line.block[i];
                        // Replays block by block, so a same-mode run merges with this line's last
                        // block.
                        Append(b.GetMode(), line.GetText(b));
                    }

                    if (line.HasEnded())
                    {
                        End();
                    }
                }

                public void SetHeight(int height)
                {
                    // Keeps the largest height seen.
                    if (height > maxHeight)
                    {
                        maxHeight = height;
                    }
                }

                public void SetWidth(int _width)
                {
                    width = _width;
                }

                public void ShortenTo(int size)
                {
                    // Keeps the last size characters by cutting shift characters from the front.
                    int shift = GetTextLength() - size;
                    if (shift <= 0)
                    {
                        return;
                    }

                    text = text.Remove(0, shift);
                    // FindBlock works on the old offsets here. Blocks wholly before the cut are
                    // dropped, and ShiftBy clips the block that holds the cut point. Example:
                    // blocks (0,0,10) and (1,10,5) shortened to 8 give shift 7; nothing is
                    // dropped, and the blocks become (0,0,3) and (1,3,5).
                    int iBlock = FindBlock(shift);
                    if (iBlock > 0)
                    {
                        block.RemoveRange(0, iBlock);
                    }

                    int n = NmrBlock();
                    for (int i = 0; i < n; i++)
                    {
                        Block b = block[i];
                        b.ShiftBy(-shift);
                    }
                }

                public void End()
                {
                    hasEnded = true;
                }

                public bool HasEnded()
                {
                    return hasEnded;
                }

                public int NmrBlock()
                {
                    return block.Count;
                }

                public Block GetBlock(int i)
                {
                    return block[i];
                }

                public int GetMaxHeight()
                {
                    return maxHeight;
                }

                public int GetTextLength()
                {
                    // Null text counts as length 0.
                    if (!string.IsNullOrEmpty(text))
                    {
                        return text.Length;
                    }
                    return 0;
                }

                public int GetWidth()
                {
                    return width;
                }

                public override string ToString()
                {
                    // Debug form: the ident padded to two digits, the quoted text and an ended
                    // marker.
                    return string.Format("{0:D2} '{1}' {2}",
                                            ident,
                                            text,
                                            (hasEnded ? "<ended>" : ""));
                }

                public string GetText()
                {
                    return text;
                }

                public string GetText(Block block)
                {
                    return text.Substring(block.Offset(), block.Length());
                }

                public int FindBlock(int index)
                {
                    // Ranges are half-open, so an index equal to the text length gives -1.
                    int n = NmrBlock();
                    for (int i = 0; i < n; i++)
                    {
                        if (block[i].Contains(index))
                        {
                            return i;
                        }
                    }

                    return -1;
                }

                public void Break(Data.Calculator calc, int width, Data broken)
                {
                    // Every wrapped piece starts under the source line's ident, which
                    // GetFirstLocation and TrimToBroken rely on.
                    Line added = new Line(ident);
                    broken.line.Add(added);
                    int usedWidth = 0;
                    int n = NmrBlock();
                    for (int i = 0; i < n; i++)
                    {
                        Block b = GetBlock(i);
                        BreakBlock(calc, width, b, ref usedWidth, added, broken);
                    }
                }

                public void BreakContinue(Data.Calculator calc,
                                          int width,
                                          int iBlock,
                                          ref int usedWidth,
                                          Line added,
                                          Data broken)
                {
                    int n = NmrBlock();
                    // BreakFrom uses this to wrap the rest of a line onto an already partly filled
                    // piece.
                    for (int i = iBlock; i < n; i++)
                    {
                        Block b = GetBlock(i);
                        BreakBlock(calc, width, b, ref usedWidth, added, broken);
                    }
                }

                public void BreakBlock(Data.Calculator calc,
                                       int width,
                                       Block block,
                                       ref int usedWidth,
                                       Line added,
                                       Data broken)
                {
                    string t = GetText(block);
                    // Setting the block's mode first makes the measurements use it.
                    calc.SetMode(block.GetMode(), true);
                    int height = calc.GetHeight();
                    // Each piece records the tallest mode placed on it.
                    added.SetHeight(height);

                    int nChar = 0;
                    int textWidth = 0;
                    // Each pass fills the current piece with what fits in the remaining width,
                    // then opens a fresh piece with the same ident and the full width.
                    // GraphicsCalculator returns true only with nChar above zero, so each pass
                    // removes text.
                    while (calc.CalcTextBreak(t, (width - usedWidth), ref nChar, ref textWidth))
                    {
                        string subText = t.Substring(0, nChar);
                        added.Append(block.GetMode(), subText);
                        added.SetWidth(usedWidth + textWidth);

                        added = new Line(ident);
                        broken.line.Add(added);
                        added.SetHeight(height);

                        usedWidth = 0;
                        t = t.Remove(0, nChar);
                    }

                    // The leftover fits on the current piece, and the piece's width grows by its
                    // measured width.
                    if (!string.IsNullOrEmpty(t))
                    {
                        // Here textWidth holds the width that CalcTextBreak reported for the
                        // leftover text, which fitted.
                        usedWidth += textWidth;
                        added.Append(block.GetMode(), t);
                        added.SetWidth(usedWidth);
                    }
                }

                public bool SwitchLast(int from, int escapeFrom, int to, int escapeTo, ref bool carryOn)
                {
                    bool switched = false;
                    int n = NmrBlock();

                    // Newest block first. The first block whose mode is neither from nor
                    // escapeFrom ends the run and clears carryOn.
                    for (int i = n - 1; i >= 0; i--)
                    {
                        if (block[i].Switch(from, escapeFrom, to, escapeTo))
                        {
                            switched = true;
                        }
                        else
                        {
                            carryOn = false;
                            return switched;
                        }
                    }

                    // All blocks matched, or there were none, so the run may continue into the
                    // previous line.
                    carryOn = true;
                    return switched;
                }

                //================================================================
                //---

                public class Block
                {
                    //================================================================
                    //--- Membership.

                    private int mode;
                    /// <summary>
                    /// Start of the block within the owning line's text.
                    /// </summary>
                    private int offset;
                    /// <summary>
                    /// Character count.
                    /// </summary>
                    private int nChar;

                    //================================================================
                    //---

                    public Block(int _mode, int _offset, int _nChar)
                    {
                        mode = _mode;
                        offset = _offset;
                        nChar = _nChar;
                    }

                    public Block(Block block)
                    {
                        mode = block.mode;
                        offset = block.offset;
                        nChar = block.nChar;
                    }

                    public int GetMode()
                    {
                        return mode;
                    }

                    public int Offset()
                    {
                        return offset;
                    }

                    public int Length()
                    {
                        return nChar;
                    }

                    public int End()
                    {
                        // The end is exclusive.
                        return offset + nChar;
                    }

                    public bool Contains(int index)
                    {
                        return (index >= offset && index < End());
                    }

                    public bool Switch(int from, int escapeFrom, int to, int escapeTo)
                    {
                        // A plain block becomes to and an escape block becomes escapeTo, so the
                        // two kinds keep distinct colours.
                        if (mode == from)
                        {
                            mode = to;
                        }
                        else if (mode == escapeFrom)
                        {
                            mode = escapeTo;
                        }
                        else
                        {
                            return false;
                        }

                        return true;
                    }

                    public void ExtendBy(int extra)
                    {
                        nChar += extra;
                    }

                    public void ShiftBy(int delta)
                    {
                        offset += delta;
                        // A block moved to start before 0 is clipped to its remaining part, which
                        // ShortenTo relies on.
                        if (offset < 0)
                        {
                            nChar += offset;
                            offset = 0;
                        }
                    }
                }
            }
        }

        //================================================================
        //--- 

        public abstract class Mode
        {
            /// <summary>
            /// Maps a mode number to the colour its text is drawn in.
            /// </summary>
            public abstract Color GetColor(int mode);
        }

        //================================================================
        //--- 

        public class Standard : Mode
        {
            //================================================================
            //--- Membership.

            Color text;
            Color input;
            Color inputGrey;
            Color output;
            Color outputGrey;
            private Color bad;
            private Color badGrey;
            private Color unknown;
            private Color unknownGrey;

            //================================================================
            //---

            public Standard()
            {
                // Plain text is black; each other kind gets a named colour and a greyed variant.
                text = Color.Black;
                SetInputColor("Green");
                SetOutputColor("Blue");
                SetBadColor("Red");
                SetUnknownColor("Orange");
            }

            //================================================================
            //--- Colors.

            public override Color GetColor(int mode)
            {
                // Modes 1 to 4 are the main kinds and 11 to 14 are their greyed escape variants;
                // any other number draws black.
                switch (mode)
                {
                    case 0:
                        return text;
                    case 1:
                        return input;
                    case 2:
                        return output;
                    case 3:
                        return bad;
                    case 4:
                        return unknown;
                    
                    case 11:
                        return inputGrey;
                    case 12:
                        return outputGrey;
                    case 13:
                        return badGrey;
                    case 14:
                        return unknownGrey;
                }

                return Color.Black;
            }

            //================================================================
            //---

            private static Color FindColorFromName(string name)
            {
                // Uses System.Drawing's known colour names.
                return Color.FromName(name);
            }

            public void SetInputColor(string name)
            {
                this.input = FindColorFromName(name);
                // The grey variant mixes one part colour with three parts Color.Gray, so it lies
                // closer to grey than the main colour.
                this.inputGrey = MixColors(1, input, 3, Color.Gray);
            }

            public void SetOutputColor(string name)
            {
                this.output = FindColorFromName(name);
                this.outputGrey = MixColors(1, output, 3, Color.Gray);
            }

            public void SetBadColor(string name)
            {
                this.bad = FindColorFromName(name);
                this.badGrey = MixColors(1, bad, 3, Color.Gray);
            }

            public void SetUnknownColor(string name)
            {
                this.unknown = FindColorFromName(name);
                this.unknownGrey = MixColors(1, unknown, 3, Color.Gray);
            }

            //================================================================
            //---

            public Color MixColors(int nOne, Color one, int nTwo, Color two)
            {
                int n = nOne + nTwo;
                // Takes a weighted mean per channel with integer division, at full alpha. Example:
                // Green (0,128,0) with three parts Gray (128,128,128) gives (96,128,96).
                int r = (nOne * one.R + nTwo * two.R) / n;
                int g = (nOne * one.G + nTwo * two.G) / n;
                int b = (nOne * one.B + nTwo * two.B) / n;
                return Color.FromArgb(r, g, b);
            }
        }

        //================================================================
        //--- 

        public class GraphicsCalculator : Data.Calculator
        {
            Graphics g;
            Mode mode;
            Font font;
            /// <summary>
            /// Brush for the current mode, replaced whenever the mode changes.
            /// </summary>
            Brush brush;
            /// <summary>
            /// Starts at mode 0, with a brush to match.
            /// </summary>
            int theMode;
            int x;
            int y;

            public GraphicsCalculator(Graphics _g, Mode _mode, Font _font)
            {
                g = _g;
                mode = _mode;
                font = _font;
                theMode = 0;
                brush = new SolidBrush(mode.GetColor(theMode));
                x = 0;
                y = 0;
            }

            public override void SetMode(int _mode, bool forCalcOnly)
            {
                // The same mode keeps the existing brush; forCalcOnly is not used here.
                if (theMode == _mode)
                {
                    return;
                }

                theMode = _mode;
                brush = new SolidBrush(mode.GetColor(theMode));
            }

            public override int GetHeight()
            {
                // One font serves all modes, so every mode reports the same height.
                return font.Height;
            }

            public override bool CalcTextBreak(string text,
                                               int availWidth,
                                               ref int nChar,
                                               ref int actual)
            {
                //---
                //--- The idea is to estimate the breaking
                //--- point as a proportion of the available
                //--- width (see the code below), then
                //--- fine tune it.
                //---

                int textWidth = GetTextWidth(text);
                // The whole text fits, so this reports false and there is nothing to break.
                if (textWidth < availWidth)
                {
                    nChar = text.Length;
                    actual = textWidth;
                    return false;
                }

                int n = text.Length;
                // Proportional first guess. Example: 40 characters measuring 400 px with 150 px
                // available give 15.
                nChar = (availWidth * n) / textWidth;
                textWidth = GetTextWidth(text, nChar);
                if (textWidth < availWidth)
                {
                    //---
                    //--- We have not found the limit
                    //--- at which the text does not fit.
                    //---
                    //--- Go up.
                    //---

                    actual = textWidth;
                    // Grows by one character while the next length still fits; actual keeps the
                    // width of the last fitting length.
                    textWidth = GetTextWidth(text, nChar + 1);
                    while (textWidth < availWidth)
                    {
                        nChar += 1;
                        actual = textWidth;
                        textWidth = GetTextWidth(text, nChar + 1);
                    }
                }
                else
                {
                    //---
                    //--- We went too far.
                    //---
                    //--- Go down.
                    //---

                    textWidth = GetTextWidth(text, nChar -= 1);
                    // Shrinks until the prefix fits within availWidth.
                    while (textWidth > availWidth)
                    {
                        textWidth = GetTextWidth(text, nChar -= 1);
                    }
                    actual = textWidth;
                }

                //---
                //--- Done.
                //---

                return (nChar > 0 ? true : false);
            }

            public int GetTextWidth(string text)
            {
                // Adding 0.99 before truncating rounds the measured width up, so 12.3 becomes 13
                // while 12.0 stays 12.
                return (int)(Utility.MeasureString(g, text, font).Width + 0.99);
            }

            public int GetTextWidth(string text, int size)
            {
                // Measures only the first size characters.
                return (int)(Utility.MeasureString(g, text.Substring(0, size), font).Width + 0.99);

            }

            public override void Move(int _x, int _y)
            {
                x = _x;
                y = _y;
            }

            public override void MoveRel(int dx, int dy)
            {
                x += dx;
                y += dy;
            }

            public override void DrawText(string text)
            {
                Utility.DrawString(g, text, font, brush, x, y);
                // Advances the cursor, so the next block starts where this text ends.
                x += GetTextWidth(text);
            }
        }
    }
}
