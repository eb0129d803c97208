/*
 * Reads an executable path, a class prefix and one more parameter from the command line, falling
 * back to defaults, and passes them together with the rejoined argument string to
 * RegEditUtil.SetClassesRoot. Any failure is printed and logged.
 */
using System;
using Utils;
using System.Linq;
using System.IO;

namespace NorlenexEditorTool
{
    public class Program
    {
        public static readonly string MainExeName = "NorlenexEditor.exe";
        public static readonly string FileClass = "pl";

        static void Main(string[] args)
        {
            try
            {
                string ExePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, MainExeName);
                string PerfixClassName = FileClass;
                string OtherParam = null;
                string Params = "";
                // With fewer than three arguments the defaults stay and Params stays empty.
                if (args != null && args.Length > 2)
                {
                    if (!string.IsNullOrWhiteSpace(args[0])) ExePath = args[0].Trim('"');
                    if (!string.IsNullOrWhiteSpace(args[1])) PerfixClassName = args[1];
                    OtherParam = args[2]; if (OtherParam != null) OtherParam = OtherParam.Trim('"');
                    // Arguments 0 and 2 are rewritten with exactly one pair of quotes, so Params
                    // carries them quoted while ExePath and OtherParam hold them unquoted.
                    if (args[0] != null) args[0] = string.Format("\"{0}\"", args[0].Trim('"'));
                    if (args[2] != null) args[2] = string.Format("\"{0}\"", args[2].Trim('"'));
                    Params = string.Join(" ", args);
                }
                RegEditUtil.SetClassesRoot(ExePath, PerfixClassName, OtherParam,Params);
            }
            catch (Exception exp)
            {
                // The exception is not rethrown, so the program ends normally after printing and
                // logging it.
                Console.WriteLine(exp.Message);
                LogUtil.Log(exp, "");
            }
        }
    }
}
