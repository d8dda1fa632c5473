using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Dravevio.Robotics.Paint.Io.FileServiceShared
{
    /// <summary>
    /// Mirrors a RAPID paint program in the XZ plane for the robot on the other side of the booth:
    /// the y of every position written as [[x,y,z],...] on a line and each \y:= argument are
    /// negated, except the values on lines with joint-target data (MoveAbsJ lines and jointtarget
    /// declarations). Everything else, the text's layout included, stays as written.
    /// </summary>
    public class MirrorProgram
    {
        static readonly MirrorProgram _current = new MirrorProgram();
        static readonly Regex RobTargetY = new Regex(@"(\[\[[^,\]]+,\s*)([^,\]]+)");
        static readonly Regex YArgument = new Regex(@"(\\y:=\s*)([-+0-9.Ee]+)", RegexOptions.IgnoreCase);

        public static MirrorProgram Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Returns the mirrored program in a new stream, positioned at its start.
        /// </summary>
        public Stream MirrorMainProgram(Stream program)
        {
            string[] lines = Regex.Split(new StreamReader(program).ReadToEnd(), @"(?<=\n)");
            MemoryStream result = new MemoryStream();
            StreamWriter writer = new StreamWriter(result);
            foreach (string line in lines)
            {
                string mirrored = line.TrimStart().StartsWith("MoveAbsJ") || Regex.IsMatch(line, @"\bjointtarget\b") ? line : RobTargetY.Replace(line, Negate);
                writer.Write(YArgument.Replace(mirrored, Negate));
            }
            writer.Flush();
            result.Seek(0, SeekOrigin.Begin);
            return result;
        }

        static string Negate(Match match)
        {
            string value = match.Groups[2].Value.Trim();
            double number;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) && number == 0)
                return match.Value;
            return match.Groups[1].Value + (value.StartsWith("-") ? value.Substring(1) : "-" + value);
        }
    }
}
