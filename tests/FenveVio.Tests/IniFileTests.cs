/*
 * Checks IniFile.Read against one Result.ini, covering a found value and the three ways Read
 * returns "".
 */
using System.IO;
using PelreNix_ToolNamespace;
using Xunit;

namespace FenveVio.Tests
{
    public class IniFileTests : WorkFolderTest
    {
        [Fact]
        public void Read_GivesTheValue_OrEmptyWhenFileSectionOrKeyIsMissing()
        {
            // The same key in [Other] must be skipped because of its section, and the spaces
            // around '=' are trimmed, which leaves ./Progress.ini.
            File.WriteAllText("Result.ini", "[Other]\r\nfilename=wrong\r\n[GC573]\r\nfilename = ./Progress.ini\r\n");
            var oResultIni = new IniFile("Result.ini");

            Assert.Equal("./Progress.ini", oResultIni.Read("filename", "GC573"));
            Assert.Equal("", oResultIni.Read("Progress", "GC573"));
            Assert.Equal("", oResultIni.Read("filename", "GC570"));
            Assert.Equal("", new IniFile("Missing.ini").Read("filename", "GC573"));
        }
    }
}
