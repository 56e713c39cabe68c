/*
 * Loads the interface texts for one language from languages\<name>.lng, a file of key='text' lines
 * parsed the same way as the configuration file, and hands them out by key. Problems reading or
 * parsing the file are shown in warning boxes instead of being thrown. An absent file therefore
 * leaves the table empty, and text then returns each key itself. Dispose has nothing to release.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;

namespace lannobexupdater
{
    public class Languages : IDisposable
    {
        // language file at format:
        // {key}='{text}'

        Hashtable lng;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lng">Language name, used as the language file name</param>
        public Languages(string lng)
        {
            this.lng = new Hashtable();
            // The name is lowercased, so LANGUAGE='EN' and LANGUAGE='en' both read
            // languages\en.lng.
            loadLanguage("languages\\"+lng.ToLower()+".lng");
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Can be called again to add texts from another file; keys already present are replaced by
        /// the new file's values.
        /// </summary>
        public void loadLanguage(string lan)
        {
            StreamReader sr = null;
            string line = null;
            int row = 0;

            try
            {
                sr = new StreamReader(lan);

                line = sr.ReadLine();
                row++;

                // parse file
                while (line != null)
                {
                    if (parseText(line) == false)
                        MessageBox.Show("Error at language file '" + lan + "' on line " + row + "!", "Warnig");
                    line = sr.ReadLine();
                    row++;
                }
            }
            catch (DirectoryNotFoundException)
            {
                MessageBox.Show("DIRECTORY with language definition not found!", "Warning");
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("FILE with language definition not found!", "Warning");
            }
            catch (Exception)
            {
                // Any other read error reports the row reached so far, and keys parsed before it
                // are kept.
                MessageBox.Show("FILE with language definition may be corrupted at "+Convert.ToString(row) + " line!", "Warning");
            }
            finally
            {
                if (sr != null) sr.Close();
            }

        }

        private bool parseText(string s)
        {
            const String seperators = "='";
            string[] item = null;
            bool ret = false;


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
                // split at the first = and ' only: the text runs to the closing quote and may hold both
                item = s.Split(seperators.ToCharArray(), 3);
                // As in FileDataParser, the text must be non-empty and end with a quote, and a
                // later line with the same key replaces the earlier text.
                if (item.Length == 3 && item[0] != "" & item[2].Length > 1 & item[2].EndsWith("'"))
                {
                    this.lng[item[0]] = item[2].Remove(item[2].Length - 1);
                    ret = true;
                }
                else ret = false;
            }

            return ret;
        }
 
        /// <summary>
        /// Get language text from input key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public String text(string key)
        {
            // A missing key returns the key itself, so an untranslated label shows its key name.
            if (lng.Contains(key))
            {
                // Each tilde becomes a space followed by a line break, so Line~Next shows as Line
                // and then Next on the following line.
                return lng[key].ToString().Replace("~", " "+Environment.NewLine);
            }
            return key;


        }
    }
}
