/*
 * Checks that Install overwrites any existing file at the database path with the shipped database,
 * leaving it readable with no users registered.
 */
using System.IO;
using Xunit;

namespace CalPrin.Tests
{
    public class CustomActionTests : WorkFolder
    {
        // 配布DBなしの例外はWorkFolderで毎回確認している
        [Fact]
        public void Install_ReplacesAnOldDatabaseWithTheShippedOne()
        {
            File.WriteAllText(DbFile, "old");

            Install();

            Assert.True(Directory.Exists(@"C:\PakkunTool"));
            Assert.Equal(File.ReadAllBytes(Shipped), File.ReadAllBytes(DbFile));
            Assert.Equal(0, new DBManage().select_user("nobody"));
        }
    }
}
