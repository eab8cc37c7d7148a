/*
 * Gives each test a new temporary working folder and a freshly installed database at the fixed
 * path the tests open. The constructor finds where Install reads the shipped database from by
 * letting a first Install fail, then copies the database there and installs again. Query and
 * CloseMessageBox are shared helpers: one reads query results into a DataTable, the other
 * dismisses message boxes raised during a call.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// テストは作業フォルダを切り替えるため、並列実行しない
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalPrin.Tests
{
    /// <summary>
    /// テストごとの新しい作業フォルダ
    /// DBはCustomAction.Installで配置する
    /// </summary>
    public abstract class WorkFolder : IDisposable
    {
        protected const string DbFile = @"C:\PakkunTool\PkCal.sqlite3";
        protected static readonly string Shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PkCal.sqlite3");
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected WorkFolder()
        {
            Directory.CreateDirectory(_dir);
            Environment.CurrentDirectory = _dir;

            // 配布DBがなければFileNotFoundException、そのFileNameがコピー元
            string _srcPath = Assert.Throws<FileNotFoundException>(() => Install()).FileName;
            File.Copy(Shipped, _srcPath);
            Install();
        }

        public void Dispose()
        {
            // Moving the current directory off the folder first lets Directory.Delete remove it.
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(_dir, true);
        }

        protected static void Install()
        {
            new CustomAction().Install(new Hashtable());
        }

        /// <summary>
        /// DBOpen、ExecQueryAdapterで検索
        /// </summary>
        protected static DataTable Query(string sql)
        {
            DBManage _db = new DBManage();
            _db.DBOpen(@"C:\PakkunTool", _db.dbname);
            DataTable _tbl = new DataTable();
            _db.ExecQueryAdapter(sql).Fill(_tbl);
            _db.DBClose();
            return _tbl;
        }

        /// <summary>
        /// 表示されたメッセージボックスを閉じ、そのキャプションを返す
        /// </summary>
        protected static string CloseMessageBox(Action show)
        {
            string _caption = null;
            // A WinForms Timer ticks on the calling thread's message loop, so it fires while
            // show() is blocked in a modal box. Disposing the timer afterwards stops the ticks.
            using (Timer _timer = new Timer { Interval = 100 })
            {
                _timer.Tick += (s, e) =>
                {
                    // OpenForms is copied with ToList because closing a form changes the
                    // collection being enumerated. If several forms close, the last caption wins,
                    // and null is returned if none appeared.
                    foreach (Form _form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        _caption = _form.Text;
                        _form.Close();
                    }
                };
                _timer.Start();
                show();
            }
            return _caption;
        }
    }
}
