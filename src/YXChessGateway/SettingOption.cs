/*
 * Holds the parameters that ChessGateway.Setting turns into the engine's startup commands, plus
 * the control used to marshal output events and the default search depth. Each property is a plain
 * get/set over a field with a default value, and with all defaults Setting sends every optional
 * setoption line.
 */
using System;
using System.Windows.Forms;

namespace YXChessGateway
{
    public class SettingOption
    {
        /// <summary>
        /// Null by default, which leaves event marshalling off.
        /// </summary>
        private Control parent;

        public Control Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        private Boolean newgame = true;

        public Boolean NewGame
        {
            get { return newgame; }
            set { newgame = value; }
        }

        private Boolean batch = true;

        public Boolean Batch
        {
            get { return batch; }
            set { batch = value; }
        }

        private Boolean usebook = true;

        public Boolean UseBook
        {
            get { return usebook; }
            set { usebook = value; }
        }

        private string selectivity = "large";

        public string Selectivity
        {
            get { return selectivity; }
            set { selectivity = value; }
        }

        private string style = "risky";

        public string Style
        {
            get { return style; }
            set { style = value; }
        }

        private Boolean loadbook = true;

        public Boolean Loadbook
        {
            get { return loadbook; }
            set { loadbook = value; }
        }

        private Boolean usemillisec = true;

        public Boolean UseMillisec
        {
            get { return usemillisec; }
            set { usemillisec = value; }
        }

        private int hashsize = 512;

        public int Hashsize
        {
            get { return hashsize; }
            set { hashsize = value; }
        }

        /// <summary>
        /// Read by ChessGateway.Depth when its argument is -1; Setting does not send it.
        /// </summary>
        private int defDepth = 15;

        public int Depth
        {
            get { return defDepth; }
            set { defDepth = value; }
        }
    }
}
