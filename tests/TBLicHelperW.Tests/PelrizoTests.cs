/*
 * Pins the PELRIZO helpers by example: lenient number and date parsing, delimiter splitting,
 * section strings, a list that adds only new values, path joining and splitting, one-time folder
 * creation and width folding of text. Only the folder test touches the disk, under a unique
 * temporary name that it removes.
 */
using System;
using System.IO;
using PELRIZO;
using Xunit;

namespace TBLicHelperW.Tests
{
    public class PelrizoTests
    {
        [Fact]
        public void ParseNumbersAndDates()
        {
            // Non-digits are dropped from "12a34", yet "1-2.3" gives 0, as does null.
            Assert.Equal(1234, PelrizoUtil.ParseInt("12a34"));
            Assert.Equal(0, PelrizoUtil.ParseInt("1-2.3"));
            Assert.Equal(0, PelrizoUtil.ParseInt((object)null));
            Assert.Equal(1.5, PelrizoUtil.ParseDouble("x1.5"));
            Assert.Equal(0.0, PelrizoUtil.ParseDouble((object)null));
            Assert.Equal(new DateTime(2020, 1, 2), PelrizoUtil.ParseDateTime("2020/01/02"));
            // Empty or unparsable text yields OldestDate rather than an exception.
            Assert.Equal(PelrizoUtil.OldestDate, PelrizoUtil.ParseDateTime(""));
            Assert.Equal(PelrizoUtil.OldestDate, PelrizoUtil.ParseDateTime("text"));
        }

        [Fact]
        public void ParseDelimitersListHonoursQuotesEscapesAndFlags()
        {
            // The quoted field keeps its comma, and the second "a" is left out.
            Assert.Equal(new[] { "a", "b,c" }, PelrizoUtil.ParseDelimitersList("a,\"b,c\",a", ","));
            // A backslash before the delimiter keeps it inside the field.
            Assert.Equal(new[] { "a,b", "c" }, PelrizoUtil.ParseDelimitersList("a\\,b,c", ","));
            // With the third argument false, the empty field and the repeated "a" both stay.
            Assert.Equal(new[] { "a", "", "a" }, PelrizoUtil.ParseDelimitersList("a,,a", ",", false));
            // The fourth argument true drops the empty field.
            Assert.Equal(new[] { "a", "b" }, PelrizoUtil.ParseDelimitersList("a,,b", ",", true, true));
            Assert.Equal(new[] { "a" }, PelrizoUtil.ParseDelimitersList("a,", ","));
        }

        /// <summary>
        /// "1.1.2" gives 1 and 2 only; "0.1" and "abc" give nothing.
        /// </summary>
        [Theory]
        [InlineData("1.2.3", new[] { 1, 2, 3 })]
        [InlineData("1.1.2", new[] { 1, 2 })]
        [InlineData("0.1", new int[0])]
        [InlineData("abc", new int[0])]
        public void ParseSectionString(string text, int[] expected)
        {
            Assert.Equal(expected, PelrizoUtil.ParseSectionString(text));
        }

        [Fact]
        public void PelrizoListAddsOnlyNewValues()
        {
            var list = new PelrizoList<string>();
            // An empty list answers null from Begin and End instead of throwing.
            Assert.Null(list.Begin());
            Assert.Null(list.End());
            Assert.True(list.AddIf("a"));
            Assert.False(list.AddIf("a"));
            // True because "b" is new; the next merge adds nothing and returns false.
            Assert.True(list.MergeIf(new PelrizoList<string> { "a", "b" }));
            Assert.False(list.MergeIf(new PelrizoList<string> { "b" }));
            Assert.Equal(1, list.Find("b"));
            Assert.Equal(-1, list.Find("c"));
            Assert.Equal("a", list.Begin());
            Assert.Equal("b", list.End());
        }

        [Fact]
        public void PathsJoinAndSplit()
        {
            // The join keeps a single separator and adds a backslash when neither side has one.
            Assert.Equal("a\\b", PelrizoPath.ConnectPathString("a\\", "\\b"));
            Assert.Equal("a/b", PelrizoPath.ConnectPathString("a/", "b"));
            Assert.Equal("a\\b", PelrizoPath.ConnectPathString("a", "b"));
            // Both slash kinds count as separators.
            Assert.Equal("f.txt", PelrizoPath.TakeOutFileName("c:\\d/e\\f.txt"));
            Assert.Equal("f.txt", PelrizoPath.TakeOutFileName("f.txt"));
            Assert.Equal("txt", PelrizoPath.TakeOutSuffix("d\\f.txt"));
            Assert.Equal("f", PelrizoPath.TakeOutSuffix("f"));
            // The base name keeps its folder and loses only the suffix.
            Assert.Equal("d\\f", PelrizoPath.TakeOutBaseName("d\\f.txt"));
            Assert.Equal("f", PelrizoPath.TakeOutBaseName("f"));
            Assert.Equal("d/e", PelrizoPath.TakeOutPath("d/e/f.txt"));
            // With no separator the whole input comes back.
            Assert.Equal("f.txt", PelrizoPath.TakeOutPath("f.txt"));
        }

        [Fact]
        public void CreateDirectoryIfCreatesOnce()
        {
            string dir = Path.Combine(Path.GetTempPath(), "TBLicHelperW.Tests." + Guid.NewGuid().ToString("N"));
            Assert.True(PelrizoPath.CreateDirectoryIf(dir));
            // The second call finds the folder present and returns false.
            Assert.False(PelrizoPath.CreateDirectoryIf(dir));
            Assert.True(PelrizoPath.IsFolderExist(dir));
            Directory.Delete(dir);
        }

        [Fact]
        public void ArrangeNarrowsLettersWidensKanaAndFoldsSpace()
        {
            // Full-width letters and digits become ASCII, half-width katakana becomes full-width,
            // and the ideographic space and the double space each become one space.
            Assert.Equal("ABC123 アイウ x", PelrizoStringArranger.Arrange("ＡＢＣ１２３　ｱｲｳ  x"));
            // Inner runs fold and the leading space goes, but the trailing one stays.
            Assert.Equal("a b ", PelrizoStringArranger.TrimSpace(" a  b "));
        }
    }
}
