/*
 * Runs BotErsetzen.Change end to end on a freshly generated game folder, then checks the files it
 * leaves on disk. Each test builds the folder with a bash script, calls Change through a helper
 * that keeps its message boxes from blocking, and deletes the folder when it passes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace SHC_AI_Changer.Tests
{
    public class BotErsetzenTests
    {
        // Makes a stand-in game folder with stubs/game.sh.
        static string NeuerOrdner()
        {
            string Ordner = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // The script path is resolved four directories above the test binary folder, so it
            // depends on the build output layout.
            string Skript = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/game.sh"));
            using (var Prozess = Process.Start(new ProcessStartInfo("bash", "\"" + Skript + "\" \"" + Ordner + "\"") { UseShellExecute = false }))
            {
                Prozess.WaitForExit();
                // A failed script stops the test here, before Change runs on an incomplete folder.
                Assert.Equal(0, Prozess.ExitCode);
            }
            return Ordner;
        }

        // Calls Change and closes the MessageBox that it shows.
        static void Tauschen(string Ordner, string Bot)
        {
            var Uhr = new Timer { Interval = 100 };
            // ToList copies the open forms first, because closing a form changes
            // Application.OpenForms during the loop.
            Uhr.Tick += (s, e) => { foreach (Form Fenster in Application.OpenForms.Cast<Form>().ToList()) Fenster.Close(); };
            Uhr.Start();
            try
            {
                BotErsetzen.Change(Ordner, "wf", "WF", Bot, 2);
            }
            finally
            {
                Uhr.Dispose();
            }
        }

        [Fact]
        public void ChangeSchreibtExeTextlisteUndTex()
        {
            string Ordner = NeuerOrdner();
            Tauschen(Ordner, "Wolf");

            byte[] Exe = File.ReadAllBytes(Path.Combine(Ordner, "Stronghold Crusader.exe"));
            int[] Positionen = File.ReadAllLines(Path.Combine(Ordner, "Modfiles/Positions/2/SoundPosition2.txt")).Select(int.Parse).ToArray();
            // The empty last entry means a fifth position is checked for "wf" alone; index 0
            // expects "wf_natural.bik" plus a NUL.
            string[] Stimmen = { "_natural.bik\0", "_nervous.bik\0", "_anger.bik\0", "_taunt.bik\0", "" };
            for (int index = 0; index < Positionen.Length; index++)
            {
                byte[] Erwartet = Encoding.ASCII.GetBytes("wf" + Stimmen[index]);
                Assert.Equal(Erwartet, Exe.Skip(Positionen[index]).Take(Erwartet.Length));
            }
            Positionen = File.ReadAllLines(Path.Combine(Ordner, "Modfiles/Positions/2/AIVPosition2.txt")).Select(int.Parse).ToArray();
            for (int index = 0; index < Positionen.Length; index++)
            {
                // For index 0 the expected bytes are "WF1.aiv" followed by eight zero bytes.
                byte[] Erwartet = Encoding.ASCII.GetBytes("WF" + (index + 1) + ".aiv\0\0\0\0\0\0\0\0");
                Assert.Equal(Erwartet, Exe.Skip(Positionen[index]).Take(Erwartet.Length));
            }

            string[] Zeilen = File.ReadAllLines(Path.Combine(Ordner, "Modfiles/Crusader2.txt"));
            Assert.Equal("Text 1413", Zeilen[1413]);
            Assert.Equal("Wolf line 0", Zeilen[1414]);
            Assert.Equal("Wolf line 7", Zeilen[1421]);
            Assert.Equal("Wolf line 9", Zeilen[1546]);
            Assert.Equal("Wolf line 19", Zeilen[1660]);
            Assert.Equal("Wolf line 54", Zeilen[3928]);
            Assert.Equal("Text 3929", Zeilen[3929]);

            // Slot 1 points behind the first marker (line 40); slot 4 behind the marker after the
            // empty entry of slot 3.
            byte[] Tex = File.ReadAllBytes(Path.Combine(Ordner, "c2.tex"));
            Assert.Equal(1, BitConverter.ToInt32(Tex, 4));
            foreach (int Slot in new[] { 1, 4 })
            {
                string Text = Zeilen[40 + 41 * (Slot - 1) + 1];
                // The offset at byte Slot*4 counts UTF-16 characters from byte 1040, so an offset
                // of 10 gives byte 1060.
                int Stelle = 1040 + 2 * BitConverter.ToInt32(Tex, Slot * 4);
                // Two extra characters are read to require two NULs after the text.
                Assert.Equal(Text + "\0\0", Encoding.Unicode.GetString(Tex, Stelle, Text.Length * 2 + 4));
            }
            Directory.Delete(Ordner, true);
        }

        // A bot name with a line break, and an empty line in a replaced range (as left by an
        // earlier bot with an empty line there): the swap still completes.
        [Fact]
        public void ChangeMitZeilenumbruchImBotUndLeererZeile()
        {
            string Ordner = NeuerOrdner();
            string Textliste = Path.Combine(Ordner, "Modfiles/Crusader2.txt");
            string[] Zeilen = File.ReadAllLines(Textliste);
            Zeilen[1415] = "";
            File.WriteAllLines(Textliste, Zeilen);

            Tauschen(Ordner, "Wolf\r\n");

            Assert.Equal("Wolf line 1", File.ReadAllLines(Textliste)[1415]);
            Assert.True(File.Exists(Path.Combine(Ordner, "c2.tex")));
            Directory.Delete(Ordner, true);
        }
    }
}
