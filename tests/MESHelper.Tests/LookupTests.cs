/*
 * Checks the login check and the read-only lookups against the sample plant, asserting both the
 * boolean and the exact message text of each refusal. Login is tested for the administrator, who
 * needs an audited resource, and for operators, who must also belong to the resource's group. The
 * other tests resolve a serial to its work order, version and codes, and one writes test-detail
 * rows.
 */
using System.Data;
using Xunit;

namespace RALLEREL.MES.Tests
{
    public class LookupTests : PlantTest
    {
        [Fact]
        public void CheckUserAndResourcePassed_AdminPassesAtAuditedResourcesOnly()
        {
            MESHelper mes = new MESHelper();
            string message;
            Assert.True(mes.CheckUserAndResourcePassed("ADMIN", "RES3", "admin123", out message));
            // RES9 fails the resource check with the "resource code wrong or not audited" message,
            // even for the administrator.
            Assert.False(mes.CheckUserAndResourcePassed("ADMIN", "RES9", "admin123", out message));
            Assert.Equal("岗位资源编号错误或者未审核！", message);
        }

        [Fact]
        public void CheckUserAndResourcePassed_OperatorPassesAtResourcesOfTheGroupOnly()
        {
            MESHelper mes = new MESHelper();
            string message;
            Assert.True(mes.CheckUserAndResourcePassed("OP1", "RES2", "op1pass", out message));
            Assert.False(mes.CheckUserAndResourcePassed("OP1", "RES3", "op1pass", out message));
            Assert.Equal("用户不处于当前资源所属分组!", message);
            // OP2 at RES1 gets the resource message, not the group message that OP1 gets at RES3.
            // Both the text and which check answers first are part of what the test pins.
            Assert.False(mes.CheckUserAndResourcePassed("OP2", "RES1", "op2pass", out message));
            Assert.Equal("岗位资源编号错误或者未审核！", message);
        }

        [Fact]
        public void CheckUserAndResourcePassed_RefusesWrongPasswordAndEmptyField()
        {
            MESHelper mes = new MESHelper();
            string message;
            Assert.False(mes.CheckUserAndResourcePassed("OP1", "RES1", "wrong", out message));
            Assert.Equal("用户名或者密码不正确!", message);
            // A single empty field, here the resource, is refused with the "must all be filled in"
            // message before the password is checked.
            Assert.False(mes.CheckUserAndResourcePassed("OP1", "", "op1pass", out message));
            Assert.Equal("用户名,密码,岗位资源必须填写", message);
        }

        [Fact]
        public void CheckUserAndResourcePassed_LogsInOnAFreshConnectionWhenTheOldOneDropped()
        {
            MESHelper mes = new MESHelper();
            string message;
            Assert.True(mes.CheckUserAndResourcePassed("OP1", "RES1", "op1pass", out message));
            // The server closes the shared session after a one-second idle timeout, and the second
            // login must still pass on a fresh connection.
            DropSharedConnection(mes);
            Assert.True(mes.CheckUserAndResourcePassed("OP1", "RES1", "op1pass", out message));
        }

        [Fact]
        public void GetRcardMOInfo_FindsTheWorkOrderAlsoThroughALinkedSN()
        {
            MESHelper mes = new MESHelper();
            string mo, message;
            Assert.True(mes.GetRcardMOInfo("SN001", out mo, out message));
            Assert.Equal("MO1", mo);
            Assert.True(mes.GetRcardMOInfo("TSN002", out mo, out message));
            Assert.Equal("MO1", mo);
            Assert.False(mes.GetRcardMOInfo("NOSN", out mo, out message));
            // This refusal uses the form with a colon and a space after 序列号, unlike
            // GetAddressRangeByMO's message for the same serial; the asserts compare the text
            // exactly.
            Assert.Equal("序列号:NOSN 未归属工单", message);
        }

        [Fact]
        public void GetSoftVersion_GivesTheWorkOrdersVersion()
        {
            string version, message;
            Assert.True(new MESHelper().GetSoftVersion("SN001", out version, out message));
            // V1.0.3 is also the soft1 that GetSNAllInfo gives for SN005 in the same work order
            // MO1.
            Assert.Equal("V1.0.3", version);
        }

        [Fact]
        public void GetMobileAllInfo_GivesStoredCodes()
        {
            MESHelper mes = new MESHelper();
            string wifi, bt, code1, code2, code3, imei1, imei2, meid, netCode, psn, id1, id2, id3, id4, id5, message;
            Assert.True(mes.GetMobileAllInfo("SN005", out wifi, out bt, out code1, out code2, out code3, out imei1, out imei2, out meid, out netCode, out psn, out id1, out id2, out id3, out id4, out id5, out message));
            Assert.Equal(new[] { "00:11:22:33:44:05", "00:11:22:33:55:05", "C105", "860000000000051", "860000000000052", "A0000000000005", "NET0005", "PSN0005", "KEY0005" },
                new[] { wifi, bt, code1, imei1, imei2, meid, netCode, psn, id1 });
            Assert.False(mes.GetMobileAllInfo("NOSN", out wifi, out bt, out code1, out code2, out code3, out imei1, out imei2, out meid, out netCode, out psn, out id1, out id2, out id3, out id4, out id5, out message));
            Assert.Equal("序列号NOSN不存在", message);
        }

        [Fact]
        public void SetTestDetail_StoresOneRowPerValue()
        {
            string message;
            // Each element of the values array becomes its own row, in array order. Its class is
            // ITEM followed by the element's index, its make code is the serial's work order, and
            // the result is copied to every row. The query orders rows by std_id, so they come
            // back in insert order.
            Assert.True(new MESHelper().SetTestDetail("SN001", "PASS", "RES1", new[] { "3.71", "-25dB" }, out message));
            DataTable rows = Query("select std_class, std_makecode, std_actualvalue, std_testresult from steptestdetail where std_sn = :sn order by std_id", "SN001");
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal(new object[] { "ITEM0", "MO1", "3.71", "PASS" }, rows.Rows[0].ItemArray);
            Assert.Equal(new object[] { "ITEM1", "MO1", "-25dB", "PASS" }, rows.Rows[1].ItemArray);
        }
    }
}
