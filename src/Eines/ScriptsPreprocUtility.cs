using System.Text;
using System;
using System.Collections.Generic;

namespace ODB_UI.Eines
{
    static class ScriptsPreprocUtility
    {
        public static string[] Find_and_repace(string[] text, string old_word, string new_word) {
            List<string> replaced_lines = new List<string>();

            foreach (string line in text)
            {
                replaced_lines.Add(line.Replace(old_word, new_word));
            }

            return replaced_lines.ToArray();
        }
        /// <summary>
        /// Splits a script on GO, comment-header or blank lines; lines in one batch are
        /// joined with line breaks.
        /// </summary>
        public static string[] Parse_to_single_query(string [] query_script) {
            List<string> single_line_querys = new List<string>();
            StringBuilder sb = new StringBuilder();
            foreach(string line in query_script)
            {
                // GO matches only with no surrounding spaces and exact case.
                if (line.Equals("GO") || line.Contains("/***") || line.Trim().Equals(""))
                {
                    // A separator line that is not blank pushes the current batch even when it is
                    // empty, so two GO lines in a row add an empty query.
                    if (!line.Trim().Equals("") || sb.Length > 0)
                    {
                        single_line_querys.Add(sb.ToString());
                    }
                  
                    // A blank line adds the lines gathered so far, if any.
                    sb = new StringBuilder();
                }
                else
                {
                    sb.AppendLine(line);
                }
            }
            // if last line not have GO in the end, perform it.
            if (!sb.ToString().Trim().Equals(""))
            {
                single_line_querys.Add(sb.ToString());
            }

            return single_line_querys.ToArray();
        }
    }
}
