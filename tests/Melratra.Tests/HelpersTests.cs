/*
 * Checks the static path helpers of cHelperFiles against literal inputs: tidying a typed path,
 * stepping up to a parent folder, spotting characters that a name or a path may not hold,
 * splitting a path into folder and name, and expanding environment variables.
 */
using System;
using Xunit;

namespace Melratra.Tests
{
    public class HelperFilesTests
    {
        [Fact]
        public void CleanPath_TidiesTypedPathsAndKeepsRootsAndNetworkPrefix()
        {
            // Surrounding spaces are trimmed, forward slashes become backslashes, a doubled
            // separator shrinks to one and a trailing separator is dropped.
            Assert.Equal(@"C:\Users\me", cHelperFiles.CleanPath(@" C:/Users//me\ "));
            // A bare drive gains its separator, and a drive root keeps its own, so a root never
            // comes back as "C:".
            Assert.Equal(@"C:\", cHelperFiles.CleanPath("C:"));
            Assert.Equal(@"C:\", cHelperFiles.CleanPath(@"C:\"));
            // The leading double backslash of a network path survives, though the doubled
            // separator inside it is collapsed.
            Assert.Equal(@"\\server\share", cHelperFiles.CleanPath(@"\\server\\share\"));
        }

        [Fact]
        public void GetParent_GoesUpOneLevelAndStopsAtRoots()
        {
            Assert.Equal(@"C:\a", cHelperFiles.GetParent(@"C:\a\b\"));
            Assert.Equal(@"C:\", cHelperFiles.GetParent(@"C:\a"));
            // A root has no parent, so GetParent returns the root itself.
            Assert.Equal(@"C:\", cHelperFiles.GetParent(@"C:\"));
            // For a network path the server is the top level, and its parent is itself.
            Assert.Equal(@"\\server", cHelperFiles.GetParent(@"\\server\share"));
            Assert.Equal(@"\\server", cHelperFiles.GetParent(@"\\server"));
        }

        [Fact]
        public void InvalidCharacters_NamesRefuseSeparatorsButNotTheirFolderPart()
        {
            Assert.False(cHelperFiles.ContainsInvalidFilenameCharacters("report 2024.txt"));
            Assert.True(cHelperFiles.ContainsInvalidFilenameCharacters("a:b"));
            Assert.True(cHelperFiles.ContainsInvalidFilenameCharacters("what?"));
            // A backslash inside the name is not flagged, while ':' and '?' are.
            Assert.False(cHelperFiles.ContainsInvalidFilenameCharacters(@"sub\name.txt"));
            Assert.True(cHelperFiles.ContainsInvalidPathCharacters(@"C:\a|b"));
            // GetPathClean swaps each character that is not allowed for an underscore: both '/'
            // and '?' become '_'.
            Assert.Equal("a_b_c", cHelperFiles.GetPathClean("a/b?c"));
        }

        [Fact]
        public void ExtractDirAndFilename_SplitAtTheLastSeparator()
        {
            Assert.Equal(@"C:\a", cHelperFiles.ExtractDir(@"C:\a\b.txt"));
            Assert.Equal("b.txt", cHelperFiles.ExtractFilename(@"C:\a\b.txt"));
            // With no separator ExtractDir gives an empty string, not null.
            Assert.Equal("", cHelperFiles.ExtractDir("b.txt"));
        }

        [Fact]
        public void TranslateEnvironmentPath_ExpandsKnownVariablesOnly()
        {
            Environment.SetEnvironmentVariable("MELRATRA_TEST_DIR", @"D:\work");
            Assert.Equal(@"D:\work\x", cHelperFiles.TranslateEnvironmentPath(@"%MELRATRA_TEST_DIR%\x"));
            // A variable that is not set stays as written, percent signs included.
            Assert.Equal(@"%MELRATRA_NO_SUCH%\x", cHelperFiles.TranslateEnvironmentPath(@"%MELRATRA_NO_SUCH%\x"));
        }
    }
}
