/*
 * Carries one print-history record: CommonData wraps a single PersonalData struct in Plist, whose
 * fields DBManage.History_enter binds or concatenates into its PRN_HISTORY insert or update.
 */
namespace CalPrin
{
    class CommonData
    {
        public PersonalData Plist;

        // 背景色表示基本情報保持構造体
        public struct PersonalData
        {
            public int UserID;
            public string UserName;
            /// <summary>
            /// Zero makes History_enter insert a row under the next number; any other value makes
            /// it update the row with this HisNo.
            /// </summary>
            public int HistNo;

            public string PrintName;
            public string Credit;
            public string Gender;
            public string PrintFromDate;
            public string CntOfDay;
            public string ShohoDays;
            public string NamePrnFlag;
            public string DatePrnFlag;
            public string Hospital_Name;
            public string Hospital_Dept;
            public string Hospital_DrName;

            public string JitenPtn;
            public string JikiPtn;

            public int Layout;
            public int Delflg;

            /// <summary>
            /// Five groups of four; History_enter writes each group to its J?C_1 to J?C_4 columns
            /// in A, R, G, B order.
            /// </summary>
            public int J1C_A;
            public int J1C_R;
            public int J1C_G;
            public int J1C_B;
            public int J2C_A;
            public int J2C_R;
            public int J2C_G;
            public int J2C_B;
            public int J3C_A;
            public int J3C_R;
            public int J3C_G;
            public int J3C_B;
            public int J4C_A;
            public int J4C_R;
            public int J4C_G;
            public int J4C_B;
            public int J5C_A;
            public int J5C_R;
            public int J5C_G;
            public int J5C_B;
        }

    }

}
