/*
 * Exercises DBManage against a freshly installed database in each test, with every class
 * inheriting WorkFolder for setup. The user tests pin down numbering and lookup, and the pharmacy
 * test pins down the single-row replace. The history tests cover insert, per-user numbering,
 * update, deleted flags and failure. Message boxes raised by History_enter and ExecNoneQuery are
 * dismissed through CloseMessageBox, and their captions are asserted as the success or error
 * signal.
 */
using System;
using System.Data;
using System.Data.SQLite;
using Xunit;

namespace CalPrin.Tests
{
    public class UserTests : WorkFolder
    {
        private readonly DBManage _db = new DBManage();

        [Fact]
        public void user_enter_NumbersUsersByCount()
        {
            // user_enter reports true on success. Ids follow registration order, so the second
            // user gets 2.
            Assert.True(_db.user_enter("yamada", "pass1"));
            _db.user_enter("suzuki", "pass2");

            Assert.Equal(1, _db.select_user("yamada"));
            Assert.Equal(2, _db.select_user("suzuki"));
        }

        [Fact]
        public void select_user_UnknownNameIsZero()
        {
            _db.user_enter("yamada", "pass1");

            // A name that was never registered yields 0 rather than an exception.
            Assert.Equal(0, _db.select_user("suzuki"));
        }

        [Fact]
        public void login_check_NeedsNameAndPasswordToMatch()
        {
            _db.user_enter("yamada", "pass1");

            Assert.True(_db.login_check("yamada", "pass1"));
            Assert.False(_db.login_check("yamada", "pass2"));
            Assert.False(_db.login_check("suzuki", "pass1"));
        }
    }

    public class PharmaTests : WorkFolder
    {
        [Fact]
        public void pharma_enter_InsertsOnceThenUpdates()
        {
            DBManage _db = new DBManage();

            _db.pharma_enter("A薬局", "本店", "住所1", "住所2", "03-1111-2222", "03-1111-3333", "薬剤師A");
            Assert.Equal("A薬局", Query("SELECT * FROM P_Info;").Rows[0]["Name"]);

            _db.pharma_enter("B薬局", "支店", "住所3", "住所4", "03-4444-5555", "03-4444-6666", "薬剤師B");
            DataTable _tbl = Query("SELECT * FROM P_Info;");
            // The second call replaces the first row instead of adding one. The table still holds
            // exactly one row, with all seven new values in column order.
            Assert.Single(_tbl.Rows);
            Assert.Equal(new object[] { "B薬局", "支店", "住所3", "住所4", "03-4444-5555", "03-4444-6666", "薬剤師B" }, _tbl.Rows[0].ItemArray);
        }
    }

    public class HistoryTests : WorkFolder
    {
        private readonly DBManage _db = new DBManage();

        /// <summary>
        /// Builds a history payload. A histNo of 0 asks for a new record, and any other value names
        /// the record to update. J5C_B is set so the insert can be checked against column J5C_4.
        /// </summary>
        private static CommonData History(int userId, int histNo, string days)
        {
            CommonData _data = new CommonData();
            _data.Plist.UserID = userId;
            _data.Plist.UserName = "user" + userId;
            _data.Plist.HistNo = histNo;
            _data.Plist.PrintName = "患者 太郎";
            _data.Plist.ShohoDays = days;
            _data.Plist.J5C_B = 200;
            return _data;
        }

        /// <summary>
        /// Runs History_enter while closing its message box, asserts the caption, and returns the
        /// number History_enter gave back.
        /// </summary>
        private int Save(CommonData data, string caption)
        {
            int _no = 0;
            Assert.Equal(caption, CloseMessageBox(() => _no = _db.History_enter(data)));
            return _no;
        }

        [Fact]
        public void History_enter_NewRecord()
        {
            Assert.Equal(1, Save(History(1, 0, "7"), "新規"));

            DataRow _row = Query("SELECT * FROM PRN_HISTORY;").Rows[0];
            Assert.Equal("user1", _row["UserName"]);
            Assert.Equal("患者 太郎", _row["P_Name"]);
            Assert.Equal("7", _row["Days"]);
            Assert.Equal(200L, _row["J5C_4"]);
        }

        [Fact]
        public void History_enter_NumbersEachUsersRecords()
        {
            // Numbering is per user: after two saves for user 1 the third gets 3, while user 2
            // starts again at 1.
            Save(History(1, 0, "7"), "新規");
            Save(History(1, 0, "7"), "新規");

            Assert.Equal(3, Save(History(1, 0, "7"), "新規"));
            Assert.Equal(1, Save(History(2, 0, "7"), "新規"));
        }

        [Fact]
        public void History_enter_UpdatesTheNumberedRecordUnlessDeleted()
        {
            Save(History(1, 0, "7"), "新規");
            Save(History(1, 0, "7"), "新規");
            Save(History(2, 0, "7"), "新規");
            // With user 1's record 2 flagged as deleted, the later update to HisNo 2 leaves its
            // Days at 7, while HisNo 1 changes from 7 to 14. Read in UserID then HisNo order, the
            // rows give 14, 7, 7.
            _db.Delete_OneRec("UPDATE PRN_HISTORY SET Delflg = 1 WHERE UserID = 1 AND HisNo = 2;");

            Assert.Equal(2, Save(History(1, 1, "14"), "更新"));
            Save(History(1, 2, "14"), "更新");

            DataTable _tbl = Query("SELECT Days FROM PRN_HISTORY ORDER BY UserID, HisNo;");
            Assert.Equal(new[] { "14", "7", "7" }, new[] { _tbl.Rows[0][0], _tbl.Rows[1][0], _tbl.Rows[2][0] });
        }

        [Fact]
        public void History_enter_ShowsNoSuccessWhenTheSaveFails()
        {
            Save(History(1, 0, "7"), "新規");
            Save(History(1, 0, "14"), "新規");
            // The unique index on Days makes any save that would repeat 7 or 14 fail at the
            // database.
            _db.Delete_OneRec("CREATE UNIQUE INDEX OneEachDays ON PRN_HISTORY(Days);");

            // A failed insert shows the Error caption and returns 0. A failed update of record 1
            // to Days 14 also shows Error and returns 2, and neither attempt adds a row.
            Assert.Equal(0, Save(History(1, 0, "7"), "Error"));
            Assert.Equal(2, Save(History(1, 1, "14"), "Error"));
            Assert.Equal(2, Query("SELECT * FROM PRN_HISTORY;").Rows.Count);
        }
    }

    public class ExecTests : WorkFolder
    {
        private readonly DBManage _db = new DBManage();

        [Fact]
        public void ExecNoneQuery_RunsOnTheOpenedDatabase()
        {
            // ExecNoneQuery runs on a connection opened beforehand. The database is opened again
            // before the reader step, which reads the inserted id 5 back as a 64-bit integer, as
            // SQLite returns integers.
            _db.DBOpen(@"C:\PakkunTool", _db.dbname);
            _db.ExecNoneQuery("INSERT INTO User VALUES (5, 'yamada', 'pass1');");

            _db.DBOpen(@"C:\PakkunTool", _db.dbname);
            SQLiteDataReader _reader = _db.ExecQueryReader("SELECT id FROM User WHERE name = 'yamada';");
            Assert.True(_reader.Read());
            Assert.Equal(5L, _reader["id"]);
            _reader.Close();
            _db.DBClose();
        }

        [Fact]
        public void ExecNoneQuery_ShowsTheErrorAndClosesTheConnection()
        {
            _db.DBOpen(@"C:\PakkunTool", _db.dbname);

            // After the failing insert shows Error, the connection is disposed, so the next reader
            // call throws ObjectDisposedException.
            Assert.Equal("Error", CloseMessageBox(() => _db.ExecNoneQuery("INSERT INTO NoTable VALUES (1);")));
            Assert.Throws<ObjectDisposedException>(() => _db.ExecQueryReader("SELECT 1;"));
        }
    }

    public class DeleteTests : WorkFolder
    {
        private readonly DBManage _db = new DBManage();

        [Fact]
        public void Delete_OneRec_RunsTheStatement()
        {
            _db.user_enter("yamada", "pass1");
            _db.user_enter("suzuki", "pass2");

            // The statement runs exactly as given, so a DELETE works too: yamada's id 1 is gone
            // while suzuki keeps 2.
            _db.Delete_OneRec("DELETE FROM User WHERE id = 1;");

            Assert.Equal(0, _db.select_user("yamada"));
            Assert.Equal(2, _db.select_user("suzuki"));
        }

        [Fact]
        public void Delete_OneRec_IgnoresAFaultyStatement()
        {
            // Passes as long as a statement against a missing table returns without throwing.
            _db.Delete_OneRec("DELETE FROM NoTable;");
        }

        [Fact]
        public void Delete_DBTBL_ClearsTheTable()
        {
            _db.user_enter("yamada", "pass1");
            _db.user_enter("suzuki", "pass2");

            _db.Delete_DBTBL("User");

            Assert.Empty(Query("SELECT * FROM User;").Rows);
        }
    }
}
