/*
 * Checks the text rewriting done by MirrorProgram.Current.MirrorMainProgram, which takes a stream
 * holding robot program source and returns a stream with the mirrored source. Each test writes
 * source text into a MemoryStream, passes it in, reads the result back as a string and compares it
 * with the expected text. Motion-free code, inline positions whose Y is 0, and MoveAbsJ lines with
 * named joint targets are expected back unchanged. Nonzero Y values in PaintL and MoveC positions,
 * and a SetBrush y parameter, are expected back negated. Every test goes through the same Current
 * instance and needs no setup or cleanup.
 */
using System.IO;
using System.Text;
using Dravevio.Robotics.Paint.Io.FileServiceShared;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace FileServicesTest
{
    [TestClass]
    public class MirrorProgramTest
    {
        /// <summary>
        /// An empty procedure exercises only the module and procedure framing, which must come back
        /// unchanged down to the CRLF line ends.
        /// </summary>
        [TestMethod]
        public void NoMotionMirror()
        {
            // Two trailing spaces after the module name are part of the expected output, so
            // mirroring must keep whitespace as written.
            var code = "MODULE M44  \r\n"+
                "    PROC mainM44()\r\n    ENDPROC\r\n" +
                "ENDMODULE\r\n";

            // The writer is flushed and the stream rewound so the mirror reads from the first
            // byte; without Flush the stream would still be empty.
            var codestream = new MemoryStream();
            var writer = new StreamWriter(codestream);
            writer.Write(code);
            writer.Flush();
            codestream.Seek(0, SeekOrigin.Begin);

            var mirroredStream = MirrorProgram.Current.MirrorMainProgram(codestream);

            // The returned stream is rewound before reading, since its position after mirroring is
            // not relied on.
            mirroredStream.Seek(0, SeekOrigin.Begin);
            var reader = new StreamReader(mirroredStream);
            Assert.AreEqual(code, reader.ReadToEnd());
        }

        /// <summary>
        /// Every position here has Y equal to 0 and the expected text equals the input, so
        /// mirroring a zero must leave it written as 0 rather than -0. The X and Z values of 100
        /// are left as they are.
        /// </summary>
        [TestMethod]
        public void MirrorPaintL()
        {
            // sollten nicht gemirrort werden
            var code = "MODULE M44  \r\n" +
                       "    PROC mainM44()\r\n        PaintL [[0,0,0],[1,0,0,0],[0,0,-1,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]],v1000,z50,tUserTool0;\r\n" +
                       "        PaintL [[100,0,0],[1,0,0,0],[0,0,-1,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]],v1000,z50,tUserTool0;\r\n"+
                       "        PaintL [[0,0,100],[1,0,0,0],[0,0,-1,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]],v1000,z50,tUserTool0;\r\n" +
                       "    ENDPROC\r\n" +
                       "ENDMODULE\r\n";
            var codestream = new MemoryStream();
            var writer = new StreamWriter(codestream);
            writer.Write(code);
            writer.Flush();
            codestream.Seek(0, SeekOrigin.Begin);

            var mirroredStream = MirrorProgram.Current.MirrorMainProgram(codestream);

            mirroredStream.Seek(0, SeekOrigin.Begin);
            var reader = new StreamReader(mirroredStream);
            Assert.AreEqual(code, reader.ReadToEnd());
        }

        /// <summary>
        /// The MoveAbsJ line refers to a named joint target with no inline coordinates and sits
        /// unindented between indented lines; the test expects both the line and its indentation to
        /// pass through unchanged.
        /// </summary>
        [TestMethod]
        public void MirrorWithMoveAbsJ()
        {
            var code = "MODULE M44  \r\n" +
                       "    PROC mainM44()\r\n        PaintL [[0,0,0],[1,0,0,0],[0,0,-1,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]],v1000,z50,tUserTool0;\r\n" +
                       "        PaintL [[100,0,0],[1,0,0,0],[0,0,-1,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]],v1000,z50,tUserTool0;\r\n" +
                       "        PaintL [[0,0,100],[1,0,0,0],[0,0,-1,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]],v1000,z50,tUserTool0;\r\n" +
                       "MoveAbsJ JointTarget_1,vPaint500,fine,tCHPGT_350\\WObj:=wobj0;\r\n" +
                       "    ENDPROC\r\n" +
                       "ENDMODULE\r\n";
            var codestream = new MemoryStream();
            var writer = new StreamWriter(codestream);
            writer.Write(code);
            writer.Flush();
            codestream.Seek(0, SeekOrigin.Begin);

            var mirroredStream = MirrorProgram.Current.MirrorMainProgram(codestream);

            mirroredStream.Seek(0, SeekOrigin.Begin);
            var reader = new StreamReader(mirroredStream);
            Assert.AreEqual(code, reader.ReadToEnd());
        }

        [TestMethod]
        public void MirrorPaintLWithYNot0()
        {
            // Only the second number of the position is negated, 500 becomes -500; X, Z, the
            // orientation and the other parameters stay the same.
            var code = "MODULE M44  \r\n" +
                       "    PROC mainM44()\r\n" +
                       "        PaintL [[0,500,0],[1,0,0,0],[0,0,-1,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]],v1000,z50,tUserTool0;\r\n" + 
                       "    ENDPROC\r\n" +
                       "ENDMODULE\r\n";
            var mirroredCode = "MODULE M44  \r\n" +
                       "    PROC mainM44()\r\n" +
                       "        PaintL [[0,-500,0],[1,0,0,0],[0,0,-1,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]],v1000,z50,tUserTool0;\r\n" +
                       "    ENDPROC\r\n" +
                       "ENDMODULE\r\n";
            var codestream = new MemoryStream();
            var writer = new StreamWriter(codestream);
            writer.Write(code);
            writer.Flush();
            codestream.Seek(0, SeekOrigin.Begin);

            var mirroredStream = MirrorProgram.Current.MirrorMainProgram(codestream);

            mirroredStream.Seek(0, SeekOrigin.Begin);
            var reader = new StreamReader(mirroredStream);
            Assert.AreEqual(mirroredCode, reader.ReadToEnd());
        }

        [TestMethod]
        public void MirrorSetBrush()
        {
            // The first SetBrush carries no y parameter and stays as it is. In the second, the
            // text holds two backslashes before y, so 100 becomes -100 while the cond parameter is
            // untouched.
            var code = "MODULE M44  \r\n" +
                       "    PROC mainM44()\r\n" +
                       "        SetBrush 1;\r\n" +
                       "        SetBrush 2 \\\\y:=100 \\cond:=true;\r\n" +
                       "    ENDPROC\r\n" +
                       "ENDMODULE\r\n";
            var mirroredCode = "MODULE M44  \r\n" +
                       "    PROC mainM44()\r\n" +
                       "        SetBrush 1;\r\n" +
                       "        SetBrush 2 \\\\y:=-100 \\cond:=true;\r\n" +
                       "    ENDPROC\r\n" +
                       "ENDMODULE\r\n";
            var codestream = new MemoryStream();
            var writer = new StreamWriter(codestream);
            writer.Write(code);
            writer.Flush();
            codestream.Seek(0, SeekOrigin.Begin);

            var mirroredStream = MirrorProgram.Current.MirrorMainProgram(codestream);

            mirroredStream.Seek(0, SeekOrigin.Begin);
            var reader = new StreamReader(mirroredStream);
            Assert.AreEqual(mirroredCode, reader.ReadToEnd());
        }

        [TestMethod]
        public void MirrorMoveCAndJointTarget()
        {
            // Both targets of a MoveC are mirrored; joint-target data is not.
            var jointTarget = "    CONST jointtarget jParkHood:=[[12,-35,20,0,45,0],[9E9,9E9,9E9,9E9,9E9,9E9]];\r\n";
            // The input has no MODULE or PROC wrapper, so the test expects mirroring to apply to
            // lines outside a procedure as well.
            var code = jointTarget + "        MoveC [[1300,120.5,900],[1,0,0,0]],[[1350,260,880],[1,0,0,0]],v500,z10,tool0;\r\n";
            // The Y values 120.5 and 260 become -120.5 and -260, keeping the decimal digits, while
            // the X and Z values 1300, 900, 1350 and 880 stay as written.
            var mirroredCode = jointTarget + "        MoveC [[1300,-120.5,900],[1,0,0,0]],[[1350,-260,880],[1,0,0,0]],v500,z10,tool0;\r\n";

            // The byte array is wrapped directly, so the stream already starts at position 0 and
            // needs no writer, flush or seek; GetBytes adds no byte order mark.
            var mirroredStream = MirrorProgram.Current.MirrorMainProgram(new MemoryStream(Encoding.UTF8.GetBytes(code)));

            // Unlike the other tests, the result is read without a Seek, so this assertion holds
            // only when the returned stream is positioned at its start.
            Assert.AreEqual(mirroredCode, new StreamReader(mirroredStream).ReadToEnd());
        }
    }
}
