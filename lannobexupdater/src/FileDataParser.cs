/*
 * Keeps settings read from a text file of key='value' lines in a hashtable, lets callers read and
 * change them, and writes them all back to the same file. The constructor reads the file at once,
 * so text works right after construction. updateValue changes only memory, so saveFile must follow
 * for a change to reach the disk. A line that fails to parse is reported in a message box and
 * skipped. A missing file or folder leaves the table empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace lannobexupdater
{
    class FileDataParser
    {
        /// <summary>
        /// Holds the parsed keys and values; when a key is repeated in the file, its last value
        /// wins.
        /// </summary>
        Hashtable table;
        string file_name; 

        public FileDataParser(string file_name)
        {
            table = new Hashtable(1000);
            this.file_name = file_name;
            loadFile();
        }

        private void loadFile()
        {
            StreamReader sr = null;
            string line = null;
            int row = 0;

            try
            {
                sr = new StreamReader(file_name);

                line = sr.ReadLine();
                row++;

                // parse file
                while (line != null)
                {
                    // A bad line only raises a message box with its 1-based row, and reading goes
                    // on with the next line.
                    if (parseText(line) == false)
                        MessageBox.Show("Error at data file '" + file_name + "' on line "+row+"!");
                    line = sr.ReadLine();
                    row++;
                }
            }
            catch (DirectoryNotFoundException)
            {
                MessageBox.Show("DIRECTORY with data definition not found!");
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("FILE with data definition not found!");
            }
            finally
            {
                if (sr != null) sr.Close();
            }
        }

        public void saveFile()
        {
            StreamWriter sr = null;
            IEnumerator enu;
            string key = null;

            try
            {
                // Overwrites the whole file, so the file's comment lines and order are lost. Keys
                // come out in hashtable order, which is unspecified.
                sr = new StreamWriter(file_name);
                sr.WriteLine("# Configuration file for EMA");
                sr.WriteLine("# DO NOT CHANGE this file");
                sr.WriteLine("");
                enu = table.Keys.GetEnumerator();
                while (enu.MoveNext())
                {
                    key = (string)enu.Current;
                    sr.WriteLine(key + "='" + table[key] + "'");
                }
                sr.Close();
            }
            catch (DirectoryNotFoundException)
            {
                MessageBox.Show("DIRECTORY with data definition not found!");
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("FILE with data definition not found!");
            }
        }

        public void updateValue(string key, string val)
        {
            table[key] = val;
        }


        private bool parseText(string s)
        {
            const String seperators = "='";
            string[] item = null;
            bool ret = false;


            // Empty lines and lines starting with # are accepted but store nothing. A line of only
            // spaces is neither, so it is reported as an error.
            if (s.Length == 0)
            {
                return true;
            }
            else if (s[0] == '#')
            {
                return true; 	
            }
            else
            {
                // split at the first = and ' only: the value runs to the closing quote and may hold both
                item = s.Split(seperators.ToCharArray(), 3);
                // Example: VER_EMASOFT='11882' splits into VER_EMASOFT, an empty piece between the
                // = and the quote, and 11882', whose trailing quote is cut to store 11882. An
                // empty value '' leaves only a quote of length 1 and is rejected.
                if (item.Length == 3 && item[0] != "" & item[2].Length > 1 & item[2].EndsWith("'"))
                {
                    table[item[0]] = item[2].Remove(item[2].Length - 1);
                    ret = true;
                }
                else ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Returns the stored value, or the key itself when it is absent, never null. A missing
        /// numeric key therefore reaches int.Parse as its own name and fails there.
        /// </summary>
        public String text(string key)
        {
            string text;
            if (table.Contains(key))
                text = table[key].ToString();
            else
                text = key;
            return text;

        }
 
    }
}
