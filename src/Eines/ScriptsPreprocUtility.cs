using System.Text;
using System;
using System.Collections.Generic;

namespace ODB_UI.Eines
{
    static class ScriptsPreprocUtility
    {
        public static string[] Find_and_repace(string[] text, string old_word, string new_word) {
            List<string> and_repaced = new List<string>();

            foreach (string script in text)
            {
                and_repaced.Add(script.Replace(old_word, new_word));
            }

            return and_repaced.ToArray();
        }
        /// <summary>
        /// Splits a script on GO, comment-header or blank lines; lines in one batch are
        /// joined with line breaks.
        /// </summary>
        public static string[] Parse_to_single_query(string [] query_script) {
            List<string> single_line_querys = new List<string>();
            StringBuilder sb = new StringBuilder();
            foreach(string script in query_script)
            {
                // GO matches only with no surrounding spaces and exact case.
                if (script.Equals("GO") || script.Contains("/***") || script.Trim().Equals(""))
                {
                    // A separator line that is not blank pushes the current batch even when it is
                    // empty, so two GO lines in a row add an empty query.
                    if (!script.Trim().Equals("") || sb.Length > 0)
                    {
                        single_line_querys.Add(sb.ToString());
                    }
                  
                    // A blank line adds the lines gathered so far, if any.
                    sb = new StringBuilder();
                }
                else
                {
                    sb.AppendLine(script);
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
