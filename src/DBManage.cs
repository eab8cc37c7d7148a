/*
 * Reads and writes the SQLite database in C:\PakkunTool: users, the pharmacy info row and per-user
 * print history. Most methods open the shared dBcon through DBOpen, build a SQLiteDataAdapter on
 * it with ExecQueryAdapter, then write through ExecNoneQuery, which always closes and disposes
 * dBcon in its finally block. Each DBOpen therefore serves at most one write, and a caller using
 * ExecQueryAdapter or ExecQueryReader directly must open first and call DBClose afterwards. The
 * two delete methods use their own local connection instead. Write errors are shown in a
 * MessageBox rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;

namespace CalPrin
{
    internal class DBManage
    {
        // ローカルDB設定
        private string workfolder = @"C:\PakkunTool";
        /// <summary>
        /// Used with workfolder only by login_check and select_user; the other methods build the
        /// same path from their own local strings.
        /// </summary>
        public string dbname = "PkCal.sqlite3";

        // DB関数群
        public SQLiteConnection dBcon;

        // ########## メソッド等 ####################
        /// <summary>
        /// DB接続オープン
        /// </summary>
        public void DBOpen(string dbpath, string dbname)
        {
            // パス、DB名はこちらで指定したものを渡す
            dBcon = new SQLiteConnection("Data Source = " + dbpath + @"\"
                + dbname + ";Version=3;");
            dBcon.Open();
        }

        /// <summary>
        /// ログインチェック
        /// </summary>
        public bool login_check(string username, string passwd)
        {
            // Null name or password is bound as an empty string, and the result is true only when
            // exactly one User row matches both; no match or duplicate matches give false.
            DBOpen(workfolder, dbname);

            DataTable _wktbl = new DataTable("wktbl");
            SQLiteDataAdapter _Adapter = ExecQueryAdapter("SELECT * FROM User WHERE name = @name AND pass = @pass;");
            _Adapter.SelectCommand.Parameters.AddWithValue("@name", username ?? "");
            _Adapter.SelectCommand.Parameters.AddWithValue("@pass", passwd ?? "");
            // Fill runs on the already open dBcon and leaves it open, which is why both branches
            // call DBClose.
            _Adapter.Fill(_wktbl);

            if (_wktbl.Rows.Count == 1)
            {
                DBClose();
                return true;
            }
            else
            {
                DBClose();
                return false;
            }
        }
        /// <summary>
        /// ユーザーの検索
        /// </summary>
        public int select_user(string username)
        {
            // Stays 0 when the name matches no row or more than one, so callers cannot tell those
            // two cases apart.
            int retval = 0;

            DBOpen(workfolder, dbname);

            DataTable _wktbl = new DataTable("wktbl");
            SQLiteDataAdapter _Adapter = ExecQueryAdapter("SELECT * FROM User WHERE name = @name;");
            _Adapter.SelectCommand.Parameters.AddWithValue("@name", username ?? "");
            _Adapter.Fill(_wktbl);

            if (_wktbl.Rows.Count == 1)
            {
                // The id column is read through its string form and parsed, so a non-integer value
                // throws FormatException.
                retval = int.Parse(_wktbl.Rows[0]["id"].ToString());
            }

            DBClose();

            return retval;
        }
        /// <summary>
        /// ユーザーの新規登録
        /// </summary>
        public bool user_enter(string username, string passwd)
        {
            bool retval = false;
            string _workfolder = @"C:\PakkunTool";
            string _dbfile = "PkCal.sqlite3";
            DataTable _wktbl1 = new DataTable("wktbl");

            DBOpen(_workfolder, _dbfile);

            string _sql = "SELECT COUNT(*) as cnt from User;";

            SQLiteDataAdapter _Adapter = ExecQueryAdapter(_sql);
            _Adapter.Fill(_wktbl1);  // 必要テーブル

            // The new id is the current row count plus one, e.g. 3 users give id 4; it is not the
            // highest existing id.
            int _no = int.Parse(_wktbl1.Rows[0]["cnt"].ToString());
            _no++;

            // The positional VALUES list must follow the User table's column order: id, then name,
            // then password.
            _sql = "INSERT into User values (" + _no + ", @name, @pass);";

            // ExecNoneQuery closes dBcon in its finally block, so no DBClose follows here; the
            // result is false when the insert throws.
            retval = ExecNoneQuery(_sql, new SQLiteParameter[]
            {
                new SQLiteParameter("@name", username ?? ""),
                new SQLiteParameter("@pass", passwd ?? "")
            });

            return retval;
        }

        /// <summary>
        /// 保険薬局情報新規登録
        /// 保険薬局名、その他の登録すべての情報に対応
        /// </summary>
        public void pharma_enter(string pharma1, string pharma2, string addr1, string addr2, string tel, string fax, string phamacist)
        {
            string _workfolder = @"C:\PakkunTool";
            string _dbfile = "PkCal.sqlite3";
            DataTable _wktbl1 = new DataTable("wktbl");

            DBOpen(_workfolder, _dbfile);

            // P_Info is kept as a single-row table: with no rows an INSERT is made, otherwise an
            // UPDATE without WHERE overwrites every row.
            string _sql = "SELECT COUNT(*) as cnt from P_Info;";

            SQLiteDataAdapter _Adapter = ExecQueryAdapter(_sql);
            _Adapter.Fill(_wktbl1);  // 必要テーブル

            // One parameter array serves both statements, since both use the same seven names;
            // null arguments become empty strings.
            SQLiteParameter[] _params = new SQLiteParameter[]
            {
                new SQLiteParameter("@pharma1", pharma1 ?? ""),
                new SQLiteParameter("@pharma2", pharma2 ?? ""),
                new SQLiteParameter("@addr1", addr1 ?? ""),
                new SQLiteParameter("@addr2", addr2 ?? ""),
                new SQLiteParameter("@tel", tel ?? ""),
                new SQLiteParameter("@fax", fax ?? ""),
                new SQLiteParameter("@phamacist", phamacist ?? "")
            };

            if (int.Parse(_wktbl1.Rows[0]["cnt"].ToString()) == 0)
            {
                _sql = "INSERT into P_Info values (@pharma1, @pharma2, @addr1, @addr2, @tel, @fax, @phamacist);";

                ExecNoneQuery(_sql, _params);
            }
            else
            {
                _sql = "UPDATE P_Info SET Name = @pharma1, Name2 = @pharma2, Addr1 = @addr1, Addr2 = @addr2, TEL = @tel, FAX = @fax, Pharmacist = @phamacist;";

                ExecNoneQuery(_sql, _params);
            }
        }
        /// <summary>
        /// HistNo 0 inserts a new PRN_HISTORY row numbered one past the user's highest HisNo; any
        /// other HistNo updates that row. Returns the inserted number, 0 if the insert fails, or in
        /// the update branch the user's highest HisNo.
        /// </summary>
        public int History_enter(CommonData pdata)
        {
            string _workfolder = @"C:\PakkunTool";
            string _dbfile = "PkCal.sqlite3";
            DataTable _wktbl1 = new DataTable("wktbl");

            string _sql = "";
            int _wkuserid = pdata.Plist.UserID;
            int _wkhisno = 0;

            DBOpen(_workfolder, _dbfile);

            if (pdata.Plist.HistNo == 0)
            {
                // UserID is an int, so concatenation yields a plain numeric literal in the query.
                _sql = "select max(HisNo) as Hisno from PRN_HISTORY where UserID = " + _wkuserid + ";";

                SQLiteDataAdapter _Adapter = ExecQueryAdapter(_sql);
                _Adapter.Fill(_wktbl1);  // 必要テーブル

                // MAX over no rows gives NULL, which the DataTable holds as DBNull and whose
                // string form is empty; that case starts numbering at 1, while e.g. a max of 5
                // gives 6.
                string _wkno = _wktbl1.Rows[0]["Hisno"].ToString();

                if (_wkno != "")
                {
                    _wkhisno = int.Parse(_wkno);
                    _wkhisno++;
                }
                else
                {
                    _wkhisno = 1;
                }

                // Positional VALUES: UserID, HisNo, @UserName, thirteen string parameters, Layout,
                // Delflg, then twenty colour ints J1 to J5 in A, R, G, B order; this must match
                // PRN_HISTORY's column order.
                _sql = "INSERT into PRN_HISTORY values (";
                _sql += pdata.Plist.UserID + "," + _wkhisno.ToString() + ", @UserName, ";
                _sql += "@PrintName, @JitenPtn, @JikiPtn, ";
                _sql += "@Hospital_Name, @Hospital_Dept, @Hospital_DrName, ";
                _sql += "@PrintFromDate, @CntOfDay, @ShohoDays,";
                _sql += "@NamePrnFlag, @DatePrnFlag, ";
                _sql += "@Credit, @Gender, ";
                _sql += pdata.Plist.Layout + ", " + pdata.Plist.Delflg + ", ";
                _sql += pdata.Plist.J1C_A + "," + pdata.Plist.J1C_R + "," + pdata.Plist.J1C_G + "," + pdata.Plist.J1C_B + ", ";
                _sql += pdata.Plist.J2C_A + "," + pdata.Plist.J2C_R + "," + pdata.Plist.J2C_G + "," + pdata.Plist.J2C_B + ", ";
                _sql += pdata.Plist.J3C_A + "," + pdata.Plist.J3C_R + "," + pdata.Plist.J3C_G + "," + pdata.Plist.J3C_B + ", ";
                _sql += pdata.Plist.J4C_A + "," + pdata.Plist.J4C_R + "," + pdata.Plist.J4C_G + "," + pdata.Plist.J4C_B + ", ";
                _sql += pdata.Plist.J5C_A + "," + pdata.Plist.J5C_R + "," + pdata.Plist.J5C_G + "," + pdata.Plist.J5C_B + "); ";

                List<SQLiteParameter> _params = history_params(pdata);
                // @UserName is only used by the insert, so it is added here rather than in
                // history_params.
                _params.Add(new SQLiteParameter("@UserName", pdata.Plist.UserName ?? ""));

                if (ExecNoneQuery(_sql, _params.ToArray()))
                {
                    MessageBox.Show("登録しました。", "新規");
                }
                else
                {
                    // Resets the return value so callers see 0 when the insert threw.
                    _wkhisno = 0;
                }
            }
            else
            {
                // 総レコード数に関係なく検索
                _sql = "select max(HisNo) as Hisno from PRN_HISTORY where UserID = " + _wkuserid + ";";

                SQLiteDataAdapter _Adapter = ExecQueryAdapter(_sql);
                _Adapter.Fill(_wktbl1);  // 必要テーブル

                // An aggregate without GROUP BY returns exactly one row, so this check holds
                // whenever the query runs.
                if (_wktbl1.Rows.Count == 1)
                {
                    // This is the user's highest HisNo, not Plist.HistNo, and it is what the
                    // update branch returns.
                    _wkhisno = int.Parse(_wktbl1.Rows[0]["Hisno"].ToString());

                    _sql = "UPDATE PRN_HISTORY set P_Name = @PrintName, P_JITEN = @JitenPtn, ";
                    _sql += "P_JIKI = @JikiPtn, ";
                    _sql += "Hospital = @Hospital_Name, Dept = @Hospital_Dept, DrName = @Hospital_DrName, ";
                    _sql += "StartDate = @PrintFromDate, TimesPDays = @CntOfDay, Days = @ShohoDays,";
                    _sql += "NamePrnFlag = @NamePrnFlag, DatePrnFlag = @DatePrnFlag, ";
                    _sql += "Title = @Credit, Gender = @Gender, ";
                    _sql += "Layout = " + pdata.Plist.Layout + ", Delflg = " + pdata.Plist.Delflg + ", ";
                    _sql += "J1C_1 = " + pdata.Plist.J1C_A + ", J1C_2 = " + pdata.Plist.J1C_R + ", J1C_3 = " + pdata.Plist.J1C_G + ", J1C_4 = " + pdata.Plist.J1C_B + ", ";
                    _sql += "J2C_1 = " + pdata.Plist.J2C_A + ", J2C_2 = " + pdata.Plist.J2C_R + ", J2C_3 = " + pdata.Plist.J2C_G + ", J2C_4 = " + pdata.Plist.J2C_B + ", ";
                    _sql += "J3C_1 = " + pdata.Plist.J3C_A + ", J3C_2 = " + pdata.Plist.J3C_R + ", J3C_3 = " + pdata.Plist.J3C_G + ", J3C_4 = " + pdata.Plist.J3C_B + ", ";
                    _sql += "J4C_1 = " + pdata.Plist.J4C_A + ", J4C_2 = " + pdata.Plist.J4C_R + ", J4C_3 = " + pdata.Plist.J4C_G + ", J4C_4 = " + pdata.Plist.J4C_B + ", ";
                    _sql += "J5C_1 = " + pdata.Plist.J5C_A + ", J5C_2 = " + pdata.Plist.J5C_R + ", J5C_3 = " + pdata.Plist.J5C_G + ", J5C_4 = " + pdata.Plist.J5C_B;
                    // Only a row with this HistNo and DELflg 0 is changed; if none matches, the
                    // statement still succeeds with zero rows and the message is shown.
                    _sql += " Where DELflg = 0 AND UserID = " + _wkuserid + " and HisNo = " + pdata.Plist.HistNo + ";";

                    if (ExecNoneQuery(_sql, history_params(pdata).ToArray()))
                    {
                        MessageBox.Show("更新しました。", "更新");
                    }
                }
            }
            // 最終登録番号を返却（新規登録できなかった時は0）
            return _wkhisno;
        }

        /// <summary>
        /// 履歴登録用パラメータ
        /// </summary>
        private List<SQLiteParameter> history_params(CommonData pdata)
        {
            // The thirteen string parameters shared by the insert and update in History_enter;
            // each null field is bound as an empty string.
            return new List<SQLiteParameter>
            {
                new SQLiteParameter("@PrintName", pdata.Plist.PrintName ?? ""),
                new SQLiteParameter("@JitenPtn", pdata.Plist.JitenPtn ?? ""),
                new SQLiteParameter("@JikiPtn", pdata.Plist.JikiPtn ?? ""),
                new SQLiteParameter("@Hospital_Name", pdata.Plist.Hospital_Name ?? ""),
                new SQLiteParameter("@Hospital_Dept", pdata.Plist.Hospital_Dept ?? ""),
                new SQLiteParameter("@Hospital_DrName", pdata.Plist.Hospital_DrName ?? ""),
                new SQLiteParameter("@PrintFromDate", pdata.Plist.PrintFromDate ?? ""),
                new SQLiteParameter("@CntOfDay", pdata.Plist.CntOfDay ?? ""),
                new SQLiteParameter("@ShohoDays", pdata.Plist.ShohoDays ?? ""),
                new SQLiteParameter("@NamePrnFlag", pdata.Plist.NamePrnFlag ?? ""),
                new SQLiteParameter("@DatePrnFlag", pdata.Plist.DatePrnFlag ?? ""),
                new SQLiteParameter("@Credit", pdata.Plist.Credit ?? ""),
                new SQLiteParameter("@Gender", pdata.Plist.Gender ?? "")
            };
        }

        /// <summary>
        /// 登録更新削除用SQL実行
        /// </summary>
        public void ExecNoneQuery(string sql)
        {
            // Runs SQL without parameters on dBcon; an error is shown and swallowed, and dBcon is
            // closed and disposed whatever happens.
            SQLiteCommand _command = new SQLiteCommand(sql, dBcon);
            try
            {
                _command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Exec NonQuery.\n" + e.Message,
                    "Error");
            }
            finally
            {
                DBClose();
            }
        }

        /// <summary>
        /// パラメータ付き登録更新削除用SQL実行
        /// </summary>
        private bool ExecNoneQuery(string sql, SQLiteParameter[] parameters)
        {
            // Returns true on success and false after showing the error; either way the finally
            // block closes and disposes dBcon.
            SQLiteCommand _command = new SQLiteCommand(sql, dBcon);
            _command.Parameters.AddRange(parameters);
            try
            {
                _command.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Exec NonQuery.\n" + e.Message,
                    "Error");
                return false;
            }
            finally
            {
                DBClose();
            }
        }

        /// <summary>
        /// ExecQueryAdapter
        /// </summary>
        public SQLiteDataAdapter ExecQueryAdapter(string sql)
        {
            //　検索情報取得用
            // DB接続で実行
            return new SQLiteDataAdapter(sql, dBcon);
        }

        /// <summary>
        /// ExecQueryReader
        /// </summary>
        public SQLiteDataReader ExecQueryReader(string sql)
        {
            // SELECTのみ
            // DB接続で実行
            SQLiteCommand _comm = new SQLiteCommand(sql, dBcon);

            // The returned reader reads through dBcon, so the caller must finish reading before
            // calling DBClose.
            return _comm.ExecuteReader();
        }

        /// <summary>
        /// DBクローズ処理
        /// </summary>
        public void DBClose()
        {
            // After Dispose, dBcon cannot be reused; the next operation must call DBOpen to create
            // a new connection.
            dBcon.Close();
            dBcon.Dispose();
        }

        /// <summary>
        /// 1件削除
        /// </summary>
        public void Delete_OneRec(string sql)
        {
            // SQL検索結果を返さないコマンド

            string _workfolder = @"C:\PakkunTool";

            string _dbName = "PkCal.sqlite3";

            // A local connection independent of dBcon, so this works whether or not dBcon is open.
            SQLiteConnection _con = new SQLiteConnection("Data Source = " +
                _workfolder + @"\" + _dbName + ";Version=3;");
            _con.Open();

            SQLiteCommand _command = new SQLiteCommand(sql, _con);
            try
            {
                _command.ExecuteNonQuery();
            }
            catch (SQLiteException)
            {
                // SQLite errors are ignored without notice while the finally block still closes
                // the connection; other exception types propagate.
                return;
            }
            finally
            {
                _con.Close();
            }
        }

        /// <summary>
        /// ユーザー登録内容を削除
        /// </summary>
        public void Delete_DBTBL(string TBLname)
        {

            // 全削除のみ

            string _workfolder = @"C:\PakkunTool";

            string _dbName = "PkCal.sqlite3";

            SQLiteConnection _con = new SQLiteConnection("Data Source = " +
                _workfolder + @"\" + _dbName + ";Version=3;");
            _con.Open();

            // The table name is concatenated as is, since identifiers cannot be bound as
            // parameters, and with no WHERE every row of that table is deleted.
            SQLiteCommand _command = new SQLiteCommand("Delete from " + TBLname + ";", _con);
            try
            {
                _command.ExecuteNonQuery();
            }
            catch (SQLiteException)
            {
                return;
            }
            finally
            {
                _con.Close();
            }
        }
    }
}
