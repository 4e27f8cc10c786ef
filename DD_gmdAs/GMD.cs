using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DD_gmdAs
{
    /// <summary>
    /// Puts the Korean strings of the installer's gmd.txt into GMD files.
    /// </summary>
    public class GMD
    {
        // Original string -> Korean text.
        private Dictionary<string, string> korean = new Dictionary<string, string>();

        /// <summary>
        /// gmd.txt holds one pair a line: the original string, a tab, its Korean text.
        /// </summary>
        public GMD()
        {
            string table = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "Korean_temp\\gmd.txt");
            foreach (string line in table.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = line.Split(new[] { '\t' }, 2);
                korean[pair[0]] = pair[1];
            }
        }

        /// <summary>
        /// Rewrites the file in place with each string that the table holds in Korean. A file that
        /// DD_Header rejects is left as it is.
        /// </summary>
        public void Build(string fileName)
        {
            byte[] org = File.ReadAllBytes(fileName);
            BinaryReader br = new BinaryReader(new MemoryStream(org));
            DD_Header header = new DD_Header(br);
            if (header.numOfHeaders == 0)
            {
                br.Close();
                return;
            }

            MemoryStream strings = new MemoryStream();
            int replaced = 0;
            br.BaseStream.Position = header.headerSize;
            long stringPos = header.positionOfStrings;
            for (int i = 0; i < header.numOfHeaders; i++)
            {
                TextData text = new TextData(br, ref stringPos);
                string newText;
                if (korean.TryGetValue(text.id_Text, out newText))
                {
                    replaced++;
                }
                else
                {
                    newText = text.id_Text;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(newText + "\0");
                strings.Write(bytes, 0, bytes.Length);
            }
            br.Close();

            BinaryWriter bw = new BinaryWriter(new MemoryStream());
            bw.Write(org, 0, header.positionOfStrings);
            strings.WriteTo(bw.BaseStream);
            bw.Write(org, (int)stringPos, org.Length - (int)stringPos);
            bw.BaseStream.Position = header.sizeOfStrings_FilePOS;
            bw.Write(header.sizeOfStrings + (int)(strings.Length - (stringPos - header.positionOfStrings)));
            File.WriteAllBytes(fileName, ((MemoryStream)bw.BaseStream).ToArray());
            bw.Close();

            File.AppendAllText("log.txt", fileName + "\t" + replaced + Environment.NewLine);
        }
    }
}
