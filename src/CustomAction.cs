/*
 * Installer custom action: after the base install steps, it copies the installed PkCal.sqlite3
 * into C:\PakkunTool, the folder DBManage opens, creating that folder when it is absent.
 */
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;


namespace CalPrin
{
    // カスタムアクション
    // Setup.msiビルド時、MSIファイルへ組み込みます
    // インストール時に実行させることで、DBを初期化します

    [RunInstaller(true)]
    public class CustomAction : Installer
    {
        public override void Install(IDictionary stateSaver)
        {
            // インストール時にDBをC:\PakkunTool下にコピーする

            base.Install(stateSaver);

            string destPath = @"C:\PakkunTool";
            string srcPath = @"C:\Program Files\Zaltalia\Yakureki Pakkun\PkCal.sqlite3";
            string fName = destPath + @"\PkCal.sqlite3";


            if (!Directory.Exists(destPath))
            {
                Directory.CreateDirectory(destPath);
            }

            // File.Copy without overwrite throws if the target exists, so any earlier database is
            // deleted first and each install starts from the shipped file.
            if (File.Exists(fName))
            {
                File.Delete(fName);
            }

            File.Copy(srcPath, fName);
        }
    }
}
