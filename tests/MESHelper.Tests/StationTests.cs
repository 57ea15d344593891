/*
 * Checks the station calls that move a serial along its route: the route and work-order checks, OK
 * passes through SetPcbaData, NG and OK results through SetStepFinish, and SetMobileData, which
 * moves a test serial onto a formal one. After each call, the tests read the serial's status,
 * current step and next step straight from makeserial, and NG results also from makebad. As the
 * asserts trace it, RES1 collects S10, RES2 collects S20 and RES3 collects S30. The status is 1
 * after an OK pass, 2 when the route is finished, and 3 while NG holds the serial.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace RALLEREL.MES.Tests
{
    public class StationTests : PlantTest
    {
        /// <summary>
        /// Rows[0] assumes that the serial's row exists. The ItemArray is compared with boxed ints,
        /// so ms_status must read back as Int32 for those asserts to hold.
        /// </summary>
        private static DataRow Serial(string sn)
        {
            return Query("select ms_status, ms_stepcode, ms_nextstepcode from makeserial where ms_sncode = :sn", sn).Rows[0];
        }

        [Fact]
        public void CheckRoutePassed_PassesAtTheNextStepOnly()
        {
            MESHelper mes = new MESHelper();
            string message;
            Assert.True(mes.CheckRoutePassed("SN001", "RES1", out message));
            // SN001's next step is S10, so RES2 is refused with a message naming that step. The
            // empty check at 472 comes before any lookup.
            Assert.False(mes.CheckRoutePassed("SN001", "RES2", out message));
            Assert.Equal("序列号下一工序S10,前岗位资源不允许采集", message);
            Assert.False(mes.CheckRoutePassed("", "RES1", out message));
            Assert.Equal("SN不能为空", message);
        }

        [Fact]
        public void GoMo_PassesForTheSerialsOwnWorkOrderOnly()
        {
            MESHelper mes = new MESHelper();
            string message;
            Assert.True(mes.GoMo("MO1", "SN001", "RES1", out message));
            // GoMo passes only when the serial belongs to the given work order; MO2 is refused
            // with a message naming both.
            Assert.False(mes.GoMo("MO2", "SN001", "RES1", out message));
            Assert.Equal("序列号SN001不属于工单MO2", message);
        }

        [Fact]
        public void SetPcbaData_PassesTheSerialAlongItsRouteToTheEnd()
        {
            MESHelper mes = new MESHelper();
            string message;
            Assert.True(mes.SetPcbaData("SN011", "RES1", "OP1", "OK", "", out message));
            // After the OK at RES1, the status is 1, the current step is S10 and the next step is
            // S20.
            Assert.Equal(new object[] { 1, "S10", "S20" }, Serial("SN011").ItemArray);
            Assert.True(mes.SetPcbaData("SN011", "RES2", "OP1", "OK", "", out message));
            Assert.True(mes.SetPcbaData("SN011", "RES3", "OP1", "OK", "", out message));
            // The OK at the last resource, RES3, sets status 2, and after that CheckRoutePassed
            // refuses the serial as finished.
            Assert.Equal(2, Serial("SN011")["ms_status"]);
            Assert.False(mes.CheckRoutePassed("SN011", "RES3", out message));
            Assert.Equal("序列号SN011已完工", message);
        }

        [Fact]
        public void SetStepFinish_NgHoldsTheSerialAtTheStepUntilItPassesThere()
        {
            MESHelper mes = new MESHelper();
            string message;
            Assert.True(mes.SetPcbaData("SN003", "RES1", "OP1", "OK", "", out message));
            // An NG result without bad codes is refused before anything is written.
            Assert.False(mes.SetStepFinish("MO1", "RES2", "SN003", "", "NG", "OP1", "", out message));
            Assert.Equal("测试结果为NG时必须传递不良代码", message);

            // Comma-separated bad codes give one makebad row each, with status 0, the step S20,
            // and the step's group and material. The serial gets status 3 with both steps at S20,
            // so RES2 stays the resource that may collect it.
            Assert.True(mes.SetStepFinish("MO1", "RES2", "SN003", "", "NG", "OP1", "E01,E02", out message));
            DataTable bad = Query("select mb_badcode, mb_stepcode, mb_bgcode, mb_soncode, mb_status from makebad where mb_sncode = :sn order by mb_badcode", "SN003");
            Assert.Equal(2, bad.Rows.Count);
            Assert.Equal(new object[] { "E01", "S20", "BG20", "MAT-LCD", 0 }, bad.Rows[0].ItemArray);
            Assert.Equal("E02", bad.Rows[1]["mb_badcode"]);
            Assert.Equal(new object[] { 3, "S20", "S20" }, Serial("SN003").ItemArray);
            Assert.True(mes.CheckRoutePassed("SN003", "RES2", out message));
            Assert.Equal("", message);
            // Sessions counts the plant user's server sessions, including its own query
            // connection, both before and after. Equal counts across three repeated NG calls mean
            // those calls leave no extra session open; their results are not asserted.
            int sessions = Sessions();
            for (int i = 0; i < 3; i++)
                mes.SetStepFinish("MO1", "RES2", "SN003", "", "NG", "OP1", "E03", out message);
            Assert.Equal(sessions, Sessions());

            // An OK at the holding step moves the serial on to S30 and sets each of its bad rows
            // to status -1.
            Assert.True(mes.SetStepFinish("MO1", "RES2", "SN003", "", "OK", "OP1", "", out message));
            Assert.Equal(new object[] { 1, "S20", "S30" }, Serial("SN003").ItemArray);
            Assert.All(Query("select mb_status from makebad where mb_sncode = :sn", "SN003").Rows.Cast<DataRow>(), row => Assert.Equal(-1, row[0]));
        }

        [Fact]
        public void SetMobileData_GivesTheSerialItsFormalSNAndPassesTheStep()
        {
            MESHelper mes = new MESHelper();
            string mo, message, wifi, bt, code1, code2, code3, imei1, imei2, meid, netCode, psn, id1, id2, id3, id4, id5;
            // After the move, the codes are read under FSN004, while the old SN004 still resolves
            // to MO1, and FSN004 is due at RES2.
            Assert.True(mes.SetMobileData("SN004", "FSN004", "RES1", "OP1", "OK", "", "", out message));
            Assert.True(mes.GetMobileAllInfo("FSN004", out wifi, out bt, out code1, out code2, out code3, out imei1, out imei2, out meid, out netCode, out psn, out id1, out id2, out id3, out id4, out id5, out message));
            Assert.True(mes.GetRcardMOInfo("SN004", out mo, out message));
            Assert.Equal("MO1", mo);
            Assert.True(mes.CheckRoutePassed("FSN004", "RES2", out message));

            Assert.False(mes.SetMobileData("NOSN", "FSN999", "RES1", "OP1", "OK", "", "", out message));
            Assert.Equal("测试序列号NOSN不存在", message);
            // A formal SN that already belongs to a serial, here SN001, is refused.
            Assert.False(mes.SetMobileData("SN012", "SN001", "RES1", "OP1", "OK", "", "", out message));
            Assert.Equal("序列号SN001已被其它序列号使用", message);

            // With NG, the bad codes are recorded under the formal SN, and the serial is held with
            // status 3 at S10.
            Assert.True(mes.SetMobileData("SN012", "FSN012", "RES1", "OP1", "NG", "E05,E06", "", out message));
            Assert.Equal(2, Query("select mb_id from makebad where mb_sncode = :sn", "FSN012").Rows.Count);
            Assert.Equal(new object[] { 3, "S10", "S10" }, Serial("FSN012").ItemArray);
        }
    }
}
