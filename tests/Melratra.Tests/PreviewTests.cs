using System.Collections.Generic;
using Xunit;

namespace Melratra.Tests
{
    public class RenameRuleDataTests
    {
        [Fact]
        public void FileRuleKeepsItsExpressionFolderRuleStartsFromCurrentPath()
        {
            var file = new RenameRuleData(true, 0, "~ (##)");
            var folder = new RenameRuleData(false, 0, "~");
            Assert.Equal("~ (##)", file.Expression);
            Assert.Equal("$CurrentPath", folder.Expression);
            Assert.True(file.IsActive && file.IsEnabled && folder.IsActive);
        }

        [Theory]
        [InlineData(0, RuleTypeEnum.Simple, "# Seqential number")]
        [InlineData(1, RuleTypeEnum.RegEx, "RegEx Replace Pattern")]
        [InlineData(2, RuleTypeEnum.MP3, "$Artist")]
        [InlineData(3, RuleTypeEnum.Image, "$Resolution \n$Color")]
        [InlineData(4, RuleTypeEnum.Video, "$FourCC")]
        [InlineData(5, RuleTypeEnum.Document, "$Pages")]
        public void IndexPicksTheRuleTypeAndItsHelpText(int index, RuleTypeEnum type, string help)
        {
            var rule = new RenameRuleData(true, index);
            Assert.Equal(type, rule.RuleType);
            Assert.Contains(help, rule.TagCloud);
        }

        [Fact]
        public void IndexOutsideTheListFallsBackToSimpleAndKeepsTheLastHelpText()
        {
            var rule = new RenameRuleData(true, 2);
            Assert.Equal(RuleTypeEnum.MP3, rule.RuleType);
            rule.SelectedRuleTypeIndex = 9;
            Assert.Equal(RuleTypeEnum.Simple, rule.RuleType);
            Assert.Contains("$Artist", rule.TagCloud);
        }

        [Fact]
        public void ChangingTheTypeReactivatesTheRuleAndNotifiesTheTypeOnlyOnRealChange()
        {
            var rule = new RenameRuleData(true, 0);
            rule.IsActive = false;
            rule.IsEnabled = false;
            var changed = new List<string>();
            rule.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            rule.SelectedRuleTypeIndex = 0;
            Assert.Empty(changed);

            rule.SelectedRuleTypeIndex = 1;
            Assert.Equal(new[] { "IsActive", "IsEnabled", "SelectedRuleTypeIndex", "RuleType" }, changed);
            Assert.True(rule.IsActive && rule.IsEnabled);

            // A binding reading RuleType after its change gets the new help text, announced too.
            changed.Clear();
            Assert.Equal(RuleTypeEnum.RegEx, rule.RuleType);
            Assert.Equal(new[] { "TagCloud" }, changed);
        }
    }
}
