using System;
using System.Windows.Forms;

namespace SHC_AI_Changer
{
    static class Program
    {
        // The start: SHC_AI_Changer.exe <game folder> <sound shortcut> <AIV shortcut> <bot name> <AI number>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length != 5)
            {
                MessageBox.Show("Usage: SHC_AI_Changer.exe <game folder> <sound shortcut> <AIV shortcut> <bot name> <AI number>");
                return;
            }
            BotErsetzen.Change(args[0], args[1], args[2], args[3], int.Parse(args[4]));
        }
    }
}
