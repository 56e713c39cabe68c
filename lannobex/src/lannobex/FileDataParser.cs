using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;


namespace lannobex
{
    /// <summary>
    /// Reads key='value' lines from a settings file into a table, lets values change, and writes
    /// the whole table back.
    /// </summary>
    class FileDataParser
    {
        private Hashtable table;
        private String file_name;
        public FileDataParser(String file_name) 
        {
            // The table is filled right away, so a missing file leaves it empty and text() then
            // returns keys unchanged.
            this.table = new Hashtable(1000);
            this.file_name = file_name;
            this.loadFile();
        }
       

        private void loadFile()
        {
            String line=null;
            StreamReader sr = null;
            int count = 0;
            
            try
            {
                sr = new StreamReader(this.file_name);
                line = sr.ReadLine();
                count++;
                while (line != null)
                {
                    // The line counter starts at 1, so the reported number matches the line in the
                    // file.
                    if (!this.parseText(line))
                        System.Windows.Forms.MessageBox.Show("Error at data file '" + this.file_name + "' on line " + count + "!");
                    line = sr.ReadLine();
                    count++;
                }
            }
            catch (DirectoryNotFoundException)
            {
                System.Windows.Forms.MessageBox.Show("DIRECTORY with data definition not found!");

            }
            catch (FileNotFoundException)
            {
                System.Windows.Forms.MessageBox.Show("FILE with data definition not found!");
            }
            finally
            {
                // Only missing-directory and missing-file errors are caught; the file is closed
                // either way.
                if (sr != null) sr.Close();
            }

        }

        public void saveFile()
        {
            StreamWriter sr = null;
            IEnumerator keys = null;
            String tmp = null;

            try
            {
                // Overwrites the whole file. Entries come out in Hashtable order, not load order,
                // and only the comment header is written before them.
                sr = new StreamWriter(this.file_name);
                sr.WriteLine("# Configuration file for EMA");
                sr.WriteLine("# DO NOT CHANGE this file");
                sr.WriteLine("");
                keys = this.table.Keys.GetEnumerator();
                while (keys.MoveNext())
                {
                    tmp = (String)keys.Current;
                    // Values are written between single quotes so parseText can read them back.
                    sr.WriteLine(tmp + "='" + this.table[tmp] + "'");
                }
                sr.Close();
            }
            catch (DirectoryNotFoundException)
            {
                System.Windows.Forms.MessageBox.Show("DIRECTORY with data definition not found!");

            }
            catch (FileNotFoundException)
            {
                System.Windows.Forms.MessageBox.Show("FILE with data definition not found!");
            }
        }
        /// <summary>
        /// Adds the key when it is absent, so saveFile also writes keys that were never in the
        /// file.
        /// </summary>
        public void updateValue(String key,String val)
        {
            this.table[key] = val;
        }
        private bool parseText(String s)
        {
            String[] spl = null;
            String arr = "='";
            // Empty lines and lines starting with '#' count as valid and are skipped.
            if (s.Length == 0)
            {
                return true;
            }
            if (s[0] == '#')
            {
                return true;
            }
            // Splits at the first '=' and quote only. For example, key='val' gives
            // ["key","","val'"], so the value is at index 2 up to its closing quote and may itself
            // contain = and '.
            spl = s.Split(arr.ToCharArray(), 3);
            if (spl.Length == 3 && (spl[0] != "" & spl[2].Length > 1 & spl[2].EndsWith("'")))
            {
                // A key that repeats in the file keeps its last value.
                table[spl[0]] = spl[2].Remove(spl[2].Length - 1);
                return true;
            }
            return false;
        }
        /// <summary>
        /// An unknown key comes back as itself, so a missing entry stays visible instead of
        /// failing.
        /// </summary>
        public String text(String key)
        {
            if (this.table.Contains(key))
            {
                return this.table[key].ToString();
            }
            else
            {
                return key;
            }
        
        }
    }
}
