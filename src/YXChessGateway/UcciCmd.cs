/*
 * Pairs a command line for the engine with a flag that makes ChessGateway.Send append an extra
 * CRLF; the one-argument constructor leaves the flag false.
 */
namespace YXChessGateway
{
    public class UcciCmd
    {
        private string _cmd = "";
        private bool _newLine = false;

        public string Command
        {
            get { return _cmd; }
            set { _cmd = value; }
        }

        public bool NewLine
        {
            get { return _newLine; }
            set { _newLine = value; }
        }

        public UcciCmd(string cmd)
        {
            _cmd = cmd;
        }

        public UcciCmd(string cmd,bool newline)
        {
            _cmd = cmd;
            _newLine = newline;
        }
    }
}
