/*
 * Runs ChessGateway either against a real engine process, checking its replies, or against cat,
 * which echoes each line back so a test can compare the exact command lines the gateway writes.
 * Run wraps a gateway and collects every line given to EngineDataReceived under a lock. A test can
 * then block until a line with a given prefix arrives. Each wait consumes the lines up to its
 * match, so successive Until calls read the output in order. Echo sends a trailing "end" marker so
 * that the echoed lines have a known last line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace YXChessGateway.Tests
{
    /// <summary>
    /// Drives ChessGateway as a caller does, against Debian's fairy-stockfish, or against cat, which echoes what was sent.
    /// </summary>
    public class ChessGatewayTests
    {
        const string Engine = "/usr/games/fairy-stockfish";
        const string Cat = "/bin/cat";

        /// <summary>
        /// Every option is switched off or cleared, so Setting sends only "ucci", as the second
        /// assertion in SettingSendsASetoptionLineForEachOptionSet expects.
        /// </summary>
        static readonly SettingOption NothingSet = new SettingOption
        {
            NewGame = false, Batch = false, UseBook = false, Selectivity = null, Style = null,
            Loadbook = false, UseMillisec = false, Hashsize = 0
        };

        /// <summary>A started gateway and the lines its EngineDataReceived has been given.</summary>
        class Run
        {
            public readonly ChessGateway Gateway;
            readonly List<string> lines = new List<string>();
            /// <summary>
            /// Index of the first collected line that no Until call has returned yet.
            /// </summary>
            int seen = 0;

            public Run(string path, SettingOption option = null)
            {
                Gateway = new ChessGateway(path);
                // The handler runs on whatever thread delivers engine output; PulseAll wakes a
                // test blocked in Until. A null Data marks the end of output.
                Gateway.EngineDataReceived = (sender, e) => { lock (lines) { lines.Add(e.Data); Monitor.PulseAll(lines); } };
                Gateway.Setting(option ?? new SettingOption());
            }

            /// <summary>The lines that came after the last wait, up to and including the first that starts with prefix (null: the end of output).</summary>
            public List<string> Until(string prefix)
            {
                DateTime deadline = DateTime.Now.AddSeconds(30);
                lock (lines)
                {
                    while (true)
                    {
                        // A null prefix matches only a null line, which is the end of output;
                        // otherwise any non-null line starting with prefix matches. Example: lines
                        // ["ucci", "ucciok"], seen 0, prefix "ucciok" gives i = 1, so both lines
                        // are returned and seen becomes 2.
                        int i = lines.FindIndex(seen, l => l == prefix || (l != null && prefix != null && l.StartsWith(prefix)));
                        if (i >= 0)
                        {
                            List<string> got = lines.GetRange(seen, i + 1 - seen);
                            seen = i + 1;
                            return got;
                        }
                        TimeSpan left = deadline - DateTime.Now;
                        // Fails once 30 seconds have passed, showing the last five lines received.
                        Assert.True(left > TimeSpan.Zero, "no '" + prefix + "' line after: " + string.Join(" | ", lines.Skip(lines.Count - 5)));
                        // Wait releases the lock so the handler can add lines, and returns on a
                        // pulse or when the remaining time runs out; the loop then searches again
                        // from seen.
                        Monitor.Wait(lines, left);
                    }
                }
            }
        }

        static List<string> Echo(SettingOption option, Action<ChessGateway> send)
        {
            Run cat = new Run(Cat, option);
            send(cat.Gateway);
            // cat echoes "end" after every earlier line, so waiting for it collects everything
            // that was sent.
            cat.Gateway.Send("end");
            return cat.Until("end");
        }

        static int Deepest(List<string> lines)
        {
            // Reads the third space-separated word of each "info depth" line, e.g. "info depth 6
            // score 12" gives 6. Max throws if no such line was seen.
            return lines.Where(l => l.StartsWith("info depth ")).Max(l => int.Parse(l.Split(' ')[2]));
        }

        [Fact]
        public void OpeningAMissingEngineThrows()
        {
            Assert.Throws<FileNotFoundException>(() => new ChessGateway("/no/such/engine"));
            Assert.Throws<FileNotFoundException>(() => new ChessGateway("name", "/no/such/engine"));
        }

        [Fact]
        public void SettingStartsTheEngine()
        {
            new Run(Engine).Until("ucciok");
        }

        [Fact]
        public void SettingSendsASetoptionLineForEachOptionSet()
        {
            Assert.Equal(new[] { "ucci", "setoption newgame", "setoption batch true", "setoption usebook true",
                "setoption selectivity large", "setoption style risky", "setoption loadbook", "setoption usemillisec true", "setoption hashsize 512", "end" },
                Echo(new SettingOption(), g => { }));
            Assert.Equal(new[] { "ucci", "end" }, Echo(NothingSet, g => { }));
        }

        [Fact]
        public void SendPutsEachCommandOnItsOwnLine()
        {
            // The expected echo shows that a true flag, on Send or on UcciCmd, adds an empty line
            // after that command.
            Assert.Equal(new[] { "ucci", "a", "", "b", "c", "", "d", "e", "f", "g", "h", "end" }, Echo(NothingSet, g =>
            {
                g.Send("a", true);
                g.Send(new UcciCmd("b"));
                g.Send(new List<UcciCmd> { new UcciCmd("c", true), new UcciCmd("d") });
                g.Send(new UcciCmd("e"), new UcciCmd("f"));
                g.Send("g", "h");
            }));
        }

        [Fact]
        public void PositionAndBanmovesChangeTheBestMove()
        {
            Run engine = new Run(Engine);
            engine.Gateway.PositionStartPos("h2e2");
            engine.Gateway.Go("depth 5");
            // Black is to move, so the best move starts on black's half of the board (ranks 5 to 9).
            Assert.InRange(engine.Until("bestmove").Last()[10], '5', '9');

            engine.Gateway.PositionFen("4k4/R8/9/9/9/9/9/9/1R7/3K5 w - - 0 1");
            engine.Gateway.Go("depth 5");
            Assert.Equal("bestmove b1b9", engine.Until("bestmove").Last());

            // Banning the move found above must make the engine pick a different one from the same
            // position.
            engine.Gateway.Banmoves("b1b9");
            engine.Gateway.Go("depth 5");
            Assert.DoesNotContain("b1b9", engine.Until("bestmove").Last());
            engine.Gateway.Close();
        }

        [Fact]
        public void EachSearchEndsInABestMove()
        {
            Run engine = new Run(Engine, new SettingOption { Depth = 6 });
            engine.Gateway.PositionStartPos("");
            engine.Gateway.Go("depth 2");
            engine.Until("bestmove");
            engine.Gateway.Time(300);
            engine.Until("bestmove");
            engine.Gateway.Depth(3);
            // Depth(3) limits the search to depth 3; Depth() with no argument uses the Depth of 6
            // given in the SettingOption.
            Assert.Equal(3, Deepest(engine.Until("bestmove")));
            engine.Gateway.Depth();
            Assert.Equal(6, Deepest(engine.Until("bestmove")));

            engine.Gateway.Go("ponder time 300");
            engine.Until("info");
            // Ponderhit turns the ponder search into a normal one, which must then end in a
            // bestmove line.
            engine.Gateway.Ponderhit("draw");
            engine.Until("bestmove");
            engine.Gateway.Close();
        }

        [Fact]
        public void StopEndsAnInfiniteSearch()
        {
            Run engine = new Run(Engine);
            engine.Gateway.PositionStartPos("");
            engine.Gateway.Infinite();
            engine.Until("info");
            engine.Gateway.Stop();
            engine.Until("bestmove");
            engine.Gateway.Close();
        }

        [Fact]
        public void IsreadyIsAnsweredAndNewGameIsSent()
        {
            Run engine = new Run(Engine);
            engine.Gateway.Isready();
            engine.Until("readyok");
            engine.Gateway.Close();
            Assert.Equal(new[] { "ucci", "setoption newgame", "end" }, Echo(NothingSet, g => g.NewGame()));
        }

        [Fact]
        public void CloseEndsTheEngine()
        {
            Run engine = new Run(Engine);
            engine.Until("ucciok");
            engine.Gateway.Close();
            // After Close the engine exits, and the handler's final null line is what Until(null)
            // waits for.
            engine.Until(null);
        }
    }
}
