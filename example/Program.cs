using System;
using System.Windows.Forms;
using YXChessGateway;

namespace Example
{
    /// <summary>
    /// A Windows Forms caller of the library: lists the lines a UCCI engine prints while it searches.
    /// Arguments: the engine's path, then, if given, the moves played from the start position ("h2e2 h9g7").
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form form = new Form { Text = "YXChessGateway", Width = 900, Height = 500 };
            ListBox list = new ListBox { Dock = DockStyle.Fill };
            form.Controls.Add(list);
            ChessGateway gateway = null;
            bool ended = false;

            form.Shown += (sender, e) =>
            {
                // args[0] must name an existing file, or the constructor throws
                // FileNotFoundException. The form is passed as Parent below, so output events run
                // on the UI thread and can touch the list.
                gateway = new ChessGateway(args[0]);
                // Assign this before Setting, because Setting subscribes the handler held at that
                // moment and ignores later assignments.
                gateway.EngineDataReceived = (s, line) =>
                {
                    // A null Data marks the end of the engine's output stream.
                    if (line.Data != null)
                    {
                        // Add returns the new item's index, so this scrolls to the newest line.
                        list.TopIndex = list.Items.Add(line.Data);
                    }
                    else
                    {
                        ended = true;
                        form.Close();
                    }
                };
                gateway.Setting(new SettingOption { Parent = form });
                gateway.PositionStartPos(args.Length > 1 ? args[1] : "");
                gateway.Depth();
            };

            // The engine's last, null, line reaches the form: keep it until then.
            form.FormClosing += (sender, e) =>
            {
                // Cancel the first close and ask the engine to quit. Its null line then closes the
                // form again with ended set.
                if (!ended)
                {
                    e.Cancel = true;
                    gateway.Close();
                }
            };

            Application.Run(form);
        }
    }
}
