/*
 * Runs each DBManage operation in the order a screen would, and prints the affected table after
 * each step. A WinForms timer closes every message box the calls raise, so the run never waits for
 * a click. Users are registered first because select_user supplies the UserID that the history
 * record and the later single-row delete depend on. Print opens and closes its own connection for
 * every query.
 */
using System;
using System.Data.SQLite;
using System.Windows.Forms;

namespace CalPrin
{
    // DBManageの使用例
    // 画面と同じ呼び出し方で各処理を実行し、その都度DBの内容を表示します
    // READMEの手順でDBをインストールした作業フォルダで実行します
    internal class Program
    {
        static void Main()
        {
            DBManage _db = new DBManage();

            // OKボタンを押す代わりに、表示されたメッセージボックスを1秒後に閉じる
            Timer _ok = new Timer { Interval = 1000 };
            // Each tick prints and closes only the first entry of OpenForms. When nothing is open,
            // the tick does nothing.
            _ok.Tick += (s, e) =>
            {
                if (Application.OpenForms.Count > 0)
                {
                    Console.WriteLine("MessageBox: " + Application.OpenForms[0].Text);
                    Application.OpenForms[0].Close();
                }
            };
            _ok.Start();

            // ユーザー登録、ログイン、検索
            _db.user_enter("yamada", "pass1");
            _db.user_enter("suzuki", "pass2");
            Print(_db, "SELECT * FROM User;");
            Console.WriteLine("login_check(yamada, pass1): " + _db.login_check("yamada", "pass1"));
            Console.WriteLine("login_check(yamada, wrong): " + _db.login_check("yamada", "wrong"));
            Console.WriteLine("select_user(suzuki): " + _db.select_user("suzuki"));

            // 保険薬局情報（1回目は新規登録、2回目は更新）
            _db.pharma_enter("さくら薬局", "駅前店", "東京都中央区1-1", "さくらビル1F", "03-1111-2222", "03-1111-3333", "薬剤 花子");
            Print(_db, "SELECT * FROM P_Info;");
            _db.pharma_enter("さくら薬局", "本店", "東京都港区2-2", "", "03-4444-5555", "03-4444-6666", "薬剤 花子");
            Print(_db, "SELECT * FROM P_Info;");

            // 印刷履歴（HistNo 0で新規登録、HistNo指定で更新）
            CommonData _data = new CommonData();
            // yamada was registered first, so this returns 1, which matches the UserID 1 in the
            // delete further down.
            _data.Plist.UserID = _db.select_user("yamada");
            _data.Plist.UserName = "yamada";
            _data.Plist.PrintName = "患者 太郎";
            _data.Plist.Hospital_Name = "中央病院";
            _data.Plist.PrintFromDate = "2026/12/13";
            _data.Plist.CntOfDay = "3";
            _data.Plist.ShohoDays = "7";
            _data.Plist.J1C_A = 255;
            // Storing the returned number in HistNo makes the second History_enter call update
            // this record instead of adding a new one.
            _data.Plist.HistNo = _db.History_enter(_data);
            Print(_db, "SELECT UserID, HisNo, UserName, P_Name, Hospital, Days, J1C_1 FROM PRN_HISTORY;");
            _data.Plist.ShohoDays = "14";
            _db.History_enter(_data);
            Print(_db, "SELECT UserID, HisNo, UserName, P_Name, Hospital, Days, J1C_1 FROM PRN_HISTORY;");

            // 1件削除、テーブル全削除
            _db.Delete_OneRec("DELETE FROM PRN_HISTORY WHERE UserID = 1 AND HisNo = 1;");
            Print(_db, "SELECT COUNT(*) FROM PRN_HISTORY;");
            _db.Delete_DBTBL("P_Info");
            Print(_db, "SELECT COUNT(*) FROM P_Info;");
        }

        /// <summary>
        /// DBOpen、ExecQueryReaderで検索結果を表示
        /// </summary>
        static void Print(DBManage db, string sql)
        {
            Console.WriteLine(sql);
            db.DBOpen(@"C:\PakkunTool", db.dbname);

            // The reader is read to the end and closed before DBClose, so the connection is never
            // closed while the reader is still open.
            SQLiteDataReader _reader = db.ExecQueryReader(sql);
            while (_reader.Read())
            {
                object[] _values = new object[_reader.FieldCount];
                _reader.GetValues(_values);
                // Joining the GetValues output prints every column of the row, whatever the query
                // selected.
                Console.WriteLine("  " + string.Join(" | ", _values));
            }
            _reader.Close();

            db.DBClose();
        }
    }
}
