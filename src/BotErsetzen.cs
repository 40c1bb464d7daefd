/*
 * Patches the game executable and regenerates c2.tex for the chosen computer-player slot. Change
 * writes the bot's short codes into the executable at offsets read by LesePositionen, copies the
 * bot's speech lines into Crusader2.txt with ErsetzeZeilen, and then rebuilds c2.tex from that
 * file. Two writers stay open together until the end, so the executable is still locked while the
 * texture file is being built.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Text;

namespace SHC_AI_Changer
{
    class BotErsetzen
    {


        /// <summary>
        /// Nummer picks the slot folder and file names. For example, 3 gives
        /// Modfiles\Positions\3\SoundPosition3.txt and AIVPosition3.txt. Kurzel must encode to at
        /// least two bytes, because exactly two are written at each sound offset.
        /// </summary>
        internal static void Change(string Path, string Kurzel, string AIVKurzel, string Bot, int Nummer)
        {
            string PfadKomplett = Path;
            string CrusLocation = PfadKomplett + @"\Stronghold Crusader.exe";


            // The shortcut of the computer player is written into the Crusader.exe.

            string KurzelText = Kurzel.Replace("\n", "").Replace("\r", "");
            byte[] KurzelHex = System.Text.Encoding.Default.GetBytes(KurzelText);

            string AIVText = AIVKurzel.Replace("\n", "").Replace("\r", "");
            byte[] AIVKurzelHex = System.Text.Encoding.Default.GetBytes(AIVText);

            const string BikAlt1 = "_natural.bik";
            const string BikAlt2 = "_nervous.bik";
            const string BikAlt3 = "_anger.bik";
            const string BikAlt4 = "_taunt.bik";
            const string Endung = ".aiv";

            string BotName = Bot.Replace("\n", "").Replace("\r", "");

            string BotDateiAnfang = @"\" + BotName;

            byte[] Bik1Hex = System.Text.Encoding.Default.GetBytes(BikAlt1);
            byte[] Bik2Hex = System.Text.Encoding.Default.GetBytes(BikAlt2);
            byte[] Bik3Hex = System.Text.Encoding.Default.GetBytes(BikAlt3);
            byte[] Bik4Hex = System.Text.Encoding.Default.GetBytes(BikAlt4);
            byte[] AIVHex = System.Text.Encoding.Default.GetBytes(Endung);
            // The bytes of the double zero, which is eight zero bytes, used as padding.
            byte[] Nullen = BitConverter.GetBytes(0d);

            string SoundDatei = PfadKomplett + @"\Modfiles\Positions\" + Nummer + @"\SoundPosition" + Nummer + ".txt";
            string AIVDatei = PfadKomplett + @"\Modfiles\Positions\" + Nummer + @"\AIVPosition" + Nummer + ".txt";


            // Writes into the Crusader.exe - the changes for the Sounds.
            System.Windows.Forms.MessageBox.Show(CrusLocation);
            // File.OpenWrite does not truncate the file, so every byte outside the patched offsets
            // stays unchanged.
            using var Crusader = new BinaryWriter(File.OpenWrite(CrusLocation));

            foreach (int Stelle in LesePositionen(SoundDatei))
            {
                Crusader.BaseStream.Position = Stelle;
                Crusader.BaseStream.Write(KurzelHex, 0, 2);
            }

            byte[][] BikHex = { Bik1Hex, Bik2Hex, Bik3Hex, Bik4Hex };
            int[] NullLaenge = { 5, 5, 5, 8 };
            int[] SoundPositionen = LesePositionen(SoundDatei);
            // Only the first four sound offsets get a file suffix. For example, offset Stelle
            // receives two code bytes, "_natural.bik" (12 bytes) at Stelle+2, and five zero bytes
            // from Stelle+14.
            for (int index = 0; index < SoundPositionen.Length && index < BikHex.Length; index++)
            {
                int Stelle = SoundPositionen[index];
                Crusader.BaseStream.Position = Stelle;
                Crusader.BaseStream.Write(KurzelHex, 0, 2);
                Crusader.BaseStream.Position = Stelle + 2;
                Crusader.BaseStream.Write(BikHex[index], 0, BikHex[index].Length);
                Crusader.BaseStream.Position = Stelle + 2 + BikHex[index].Length;
                Crusader.BaseStream.Write(Nullen, 0, NullLaenge[index]);
            }

            int[] AIVPositionen = LesePositionen(AIVDatei);
            for (int index = 0; index < AIVPositionen.Length; index++)
            {
                // The entry number starts at 1 and is written as decimal text. For example, with
                // AIV code "ab", entry 10 becomes "ab10.aiv" followed by eight zero bytes.
                byte[] NummerHex = System.Text.Encoding.Default.GetBytes((index + 1).ToString());
                int Stelle = AIVPositionen[index];
                Crusader.BaseStream.Position = Stelle;
                Crusader.BaseStream.Write(AIVKurzelHex, 0, AIVKurzelHex.Length);
                Stelle += AIVKurzelHex.Length;
                Crusader.BaseStream.Position = Stelle;
                Crusader.BaseStream.Write(NummerHex, 0, NummerHex.Length);
                Stelle += NummerHex.Length;
                Crusader.BaseStream.Position = Stelle;
                Crusader.BaseStream.Write(AIVHex, 0, AIVHex.Length);
                Stelle += AIVHex.Length;
                Crusader.BaseStream.Position = Stelle;
                Crusader.BaseStream.Write(Nullen, 0, Nullen.Length);
            }

            // Replaces the speech lines of the computer player in the text list.
            string TextDatei = PfadKomplett + @"\Modfiles\Crusader2.txt";
            string[] Zeilen = File.ReadAllLines(TextDatei, System.Text.Encoding.Default);
            // The bot's lines come from Modfiles\<BotName>\<BotName>Lines.txt.
            string[] BotZeilen = File.ReadAllLines(PfadKomplett + @"\Modfiles\" + BotName + BotDateiAnfang + "Lines.txt", System.Text.Encoding.Default);
            // Four blocks of Crusader2.txt are overwritten from BotZeilen indices 0–7, 9–17, 19
            // and 21–54, so the bot file needs at least 55 lines and the text list needs at least
            // 3929.
            ErsetzeZeilen(Zeilen, BotZeilen, 1414, 1422, 0);
            ErsetzeZeilen(Zeilen, BotZeilen, 1546, 1555, 9);
            ErsetzeZeilen(Zeilen, BotZeilen, 1660, 1661, 19);
            ErsetzeZeilen(Zeilen, BotZeilen, 3895, 3929, 21);
            File.WriteAllLines(TextDatei, Zeilen, System.Text.Encoding.Default);

            // Builds the c2.tex from the text list: offset table first, then the texts.
            using var Tex = new BinaryWriter(File.Create(PfadKomplett + @"\c2.tex"));
            string[] TexZeilen = File.ReadAllLines(TextDatei, System.Text.Encoding.Default);
            byte Null = 0;
            // Each slot is four bytes wide, so entry n is stored at byte n*4. Slot 0 is never
            // written, and more than 260 marker lines make Tabelle[Eintrag] throw.
            int[] Tabelle = new int[261];
            for (int eintrag = 0; eintrag < Tabelle.Length; eintrag++)
            {
                Tabelle[eintrag] = eintrag * 4;
            }
            const int TextStart = 1040;
            int Zeichen = 0;
            int Eintrag = 0;
            int naechste;

            // The loop stops two lines before the end so that zeile+1 is always a valid index.
            for (int zeile = 40; zeile < TexZeilen.Length - 2; zeile++)
            {
                if (TexZeilen[zeile].Contains(">") & TexZeilen[zeile + 1] == "")
                {
                    // Together with the loop's own increment, this moves ahead three lines, so the
                    // marker, the empty line and the line after it are skipped. The second loop
                    // skips exactly the same lines.
                    naechste = zeile + 2;
                }
                else
                {
                    naechste = zeile;
                    if (!TexZeilen[zeile].Contains(">"))
                    {
                        // The count is in two-byte units. A text line adds its length plus 2,
                        // which matches its UTF-16 bytes plus the four zero bytes written in the
                        // second loop.
                        Zeichen += TexZeilen[zeile].Length + 2;
                    }
                }
                if (TexZeilen[zeile].Contains(">"))
                {
                    // A marker adds one unit, matching the two zero bytes it gets in the text
                    // area. The value is written as a four-byte int at the entry's slot.
                    Zeichen++;
                    Eintrag++;
                    Tex.BaseStream.Position = Tabelle[Eintrag];
                    Tex.Write(Zeichen);
                }
                zeile = naechste;
            }

            var Unicode = new UnicodeEncoding();
            // The text area begins at byte 1040. All writes from here are sequential, so the order
            // must match the first loop exactly.
            Tex.BaseStream.Position = TextStart;
            for (int zeile = 40; zeile < TexZeilen.Length - 2; zeile++)
            {
                if (TexZeilen[zeile].Contains(">") & TexZeilen[zeile + 1] == "")
                {
                    naechste = zeile + 2;
                    Tex.Write(Null);
                    Tex.Write(Null);
                }
                else
                {
                    naechste = zeile;
                    if (!TexZeilen[zeile].Contains(">"))
                    {
                        Tex.Write(Unicode.GetBytes(TexZeilen[zeile]));
                        Tex.Write(Null);
                        Tex.Write(Null);
                        Tex.Write(Null);
                        Tex.Write(Null);
                    }
                    else
                    {
                        Tex.Write(Null);
                        Tex.Write(Null);
                    }
                }
                zeile = naechste;
            }

            Crusader.Close();
            Tex.Close();

        }

        /// <summary>
        /// Each line must hold one decimal integer. A blank or non-numeric line makes int.Parse
        /// throw.
        /// </summary>
        static int[] LesePositionen(string Datei)
        {
            var Positionen = new List<int>();
            using (var Leser = new StreamReader(Datei))
            {
                string Zeile;
                while ((Zeile = Leser.ReadLine()) != null)
                {
                    Positionen.Add(int.Parse(Zeile));
                }
            }
            return Positionen.ToArray();
        }

        /// <summary>
        /// Copies Neu from index Start onward into Zeilen from Von up to, but not including, Bis.
        /// For example, the range 1414 to 1422 with Start 0 fills eight lines from Neu[0] through
        /// Neu[7].
        /// </summary>
        static void ErsetzeZeilen(string[] Zeilen, string[] Neu, int Von, int Bis, int Start)
        {
            for (int zeile = Von; zeile < Bis; zeile++)
            {
                Zeilen[zeile] = Neu[Start];
                Start++;
            }
        }
    }
}
