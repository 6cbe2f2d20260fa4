/*
 * Runs a chess engine executable as a hidden child process and talks to it with text commands over
 * redirected standard input and output. A constructor only checks that the executable exists.
 * Setting then configures and starts the process, attaches the output handler, and sends "ucci"
 * followed by the chosen setoption lines. Every other method builds a command string and funnels
 * it through Send(UcciCmd), which writes to the engine's input, so Setting must run before any of
 * them. Engine replies arrive line by line through EngineDataReceived.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace YXChessGateway
{
    public class ChessGateway
    {
        /// <summary>
        /// A single process instance shared by all methods; Setting is the only method that
        /// configures and starts it.
        /// </summary>
        System.Diagnostics.Process chessApp = new System.Diagnostics.Process();

        private string _engineName = null;
        private string _enginePath = null;

        /// <summary>
        /// Must be assigned before Setting, because Setting attaches whatever delegate is stored
        /// here at that moment; a later assignment is not attached to the process.
        /// </summary>
        public DataReceivedEventHandler EngineDataReceived = null;

        /// <summary>
        /// Holds the defaults until Setting replaces it; Depth(-1) reads its Depth value.
        /// </summary>
        private SettingOption _option = new SettingOption();

        public ChessGateway(string engineName, string enginePath)
        {
            FileInfo f = new FileInfo(enginePath);
            // FileInfo.Exists is false for a directory as well as for a missing path, so both
            // cases throw.
            if (f.Exists)
            {
                _engineName = engineName;
                _enginePath = enginePath;
            }
            else
            {
                throw new FileNotFoundException("engine application not found，" + enginePath);
            }
        }

        public ChessGateway(string enginePath)
        {
            FileInfo f = new FileInfo(enginePath);
            if (f.Exists)
            {
                // Name is the file name with its extension but without the directory part.
                _engineName = f.Name;
                _enginePath = enginePath;
            }
            else
            {
                throw new FileNotFoundException("engine application not found，" + enginePath);
            }
        }

        /// <summary>
        /// 设置引擎参数
        /// </summary>
        /// <param name="option"></param>
        public void Setting(SettingOption option)
        {
            _option = option;

            // With a control here, output event handlers run on that control's thread; with null
            // they run on a background thread.
            chessApp.SynchronizingObject = option.Parent;
            chessApp.StartInfo.FileName = _enginePath;
            chessApp.EnableRaisingEvents = true;
            chessApp.StartInfo.CreateNoWindow = true;
            chessApp.StartInfo.LoadUserProfile = false;
            chessApp.StartInfo.UseShellExecute = false;
            chessApp.StartInfo.RedirectStandardOutput = true;//数据是否从标准输出流而不是从控制台接受
            chessApp.StartInfo.RedirectStandardError = true;
            chessApp.StartInfo.RedirectStandardInput = true;//数据是否从标准输入流而不是从控制台输入

            // Attaching before BeginOutputReadLine means no output line is read before a handler
            // is in place.
            chessApp.OutputDataReceived += this.EngineDataReceived;
            chessApp.Start();
            // Starts asynchronous line reading; without it OutputDataReceived is never raised.
            chessApp.BeginOutputReadLine();

            // The handshake goes first, so the engine receives the setoption lines only after it.
            this.Send("ucci");

            if (option.NewGame)
            {
                this.Send("setoption newgame");
            }

            if (option.Batch)
            {
                this.Send("setoption batch true");
            }

            if (option.UseBook)
            {
                this.Send("setoption usebook true");
            }

            // A null Selectivity or Style is skipped; otherwise the text is sent as given, so the
            // default sends "setoption selectivity large".
            if (option.Selectivity != null)
            {
                this.Send("setoption selectivity " + option.Selectivity);
            }

            if (option.Style != null)
            {
                this.Send("setoption style " + option.Style);
            }

            if (option.Loadbook)
            {
                this.Send("setoption loadbook");
            }

            if (option.UseMillisec)
            {
                this.Send("setoption usemillisec true");
            }

            // Zero or negative sizes are left out; the default of 512 sends "setoption hashsize
            // 512".
            if (option.Hashsize > 0)
            {
                this.Send("setoption hashsize " + option.Hashsize);
            }
        }

        public void Send(string cmd, bool newLine = false)
        {
            Send(new UcciCmd(cmd, newLine));
        }

        public void Send(UcciCmd cmd)
        {
            // WriteLine already ends the line, so NewLine adds a second CRLF and the engine sees
            // an empty line after the command; for example, "quit" with NewLine becomes "quit\r\n"
            // plus the terminator.
            chessApp.StandardInput.WriteLine(cmd.Command + (cmd.NewLine ? "\r\n" : ""));
        }

        public void Send(List<UcciCmd> cmdList)
        {
            // A null list sends nothing; each element goes out as its own line, in list order.
            if (null != cmdList)
            {
                foreach (UcciCmd cmd in cmdList)
                {
                    Send(cmd);
                }
            }
        }

        public void Send(params UcciCmd[] cmds)
        {
            if (null != cmds)
            {
                foreach (UcciCmd cmd in cmds)
                {
                    Send(cmd);
                }
            }
        }

        public void Send(params string[] cmds)
        {
            if (null != cmds)
            {
                foreach (string cmd in cmds)
                {
                    // Strings sent this way never get the extra empty line.
                    Send(new UcciCmd(cmd));
                }
            }
        }

        /// <summary>
        /// 指定搜索条件
        /// 要求引擎根据指定的搜索条件进行搜索，并输出最佳着法。
        /// </summary>
        /// <param name="cmd"></param>
        public void Go(string cmd)
        {
            Send("go " + cmd);
        }

        public void Go(string cmd, bool newLine = false)
        {
            Send("go " + cmd, newLine);
        }

        /// <summary>
        /// 指定搜索局面允许的最大限时。
        /// 要求引擎根据指定的搜索条件进行搜索，并输出最佳着法。
        /// </summary>
        public void Time(int time)
        {
            Send("go time " + time, true);
        }

        /// <summary>
        /// 指定搜索局面走1着时的最大允许搜索深度。深度=-1则为设置选项中的默认深度。
        /// </summary>
        /// <param name="depth"></param>
        public void Depth(int depth = -1)
        {
            // With the default option, Depth() and Depth(-1) send "go depth 15", while Depth(8)
            // sends "go depth 8".
            Send("go depth " + (depth == -1 ? _option.Depth : depth), true);
        }

        /// <summary>
        /// 告诉引擎需要应对的棋盘局面，以便引擎能通过棋盘的合理性判断，开始输出伸着。
        /// </summary>
        /// <param name="fen"></param>
        public void PositionFen(string fen)
        {
            Send("position fen " + fen, true);
        }

        /// <summary>
        /// 指定红方开局标准下的着法。引擎收到该指令后必须重新设置内部局面。
        /// </summary>
        /// <param name="moves"></param>
        public void PositionStartPos(string moves)
        {
            Send("position startpos moves " + moves);
        }

        /// <summary>
        /// 指定轮到走棋的一方禁走着法。
        /// </summary>
        /// <param name="moves"></param>
        public void Banmoves(string moves)
        {
            Send("banmoves " + moves);
        }

        /// <summary>
        /// 通知引擎后台思考命中，draw为附加参数。
        /// </summary>
        /// <param name="draw"></param>
        public void Ponderhit(string draw)
        {
            Send("ponderhit " + draw);
        }

        /// <summary>
        /// 一直搜索和思考下去。
        /// </summary>
        public void Infinite()
        {
            Send("go infinite");
        }

        /// <summary>
        /// 要求引擎清除搜索内存(hash)中的数据，开始搜索一个新局面。
        /// </summary>
        public void NewGame()
        {
            Send("setoption newgame");
        }

        /// <summary>
        /// 询问引擎是否已准备就绪。
        /// </summary>
        public void Isready()
        {
            Send("isready");
        }

        /// <summary>
        /// 停止思考。
        /// 注意：走子指令收到引擎的确认后才算执行完毕，否则走子指令还没执行完的话，不能再发送其他指令。
        /// </summary>
        public void Stop()
        {
            Send("stop");
        }

        /// <summary>
        /// 引擎程序结束运行，返回操作系统。
        /// </summary>
        public void Close()
        {
            // Stop is sent before quit so that a running search is halted first; neither call
            // waits for the engine to exit.
            Send("stop", true);
            Send("quit", true);
        }
    }
}
