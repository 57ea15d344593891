/*
 * Checks, against the sample plant, the calls that hand out and store a serial's codes. These are
 * the address and IMEI pools drawn per work order, the writes of addresses, IMEIs and keys, and
 * the whole-record reads. Each test uses serials of its own, and several tests read back through
 * GetMobileAllInfo what a setter wrote. Outputs that a test does not assert are still passed as
 * out variables, since every call requires them.
 */
using System.Data;
using Xunit;

namespace RALLEREL.MES.Tests
{
    public class AllocationTests : PlantTest
    {
        [Fact]
        public void GetAddressRangeByMO_HandsEachSerialARowOfItsOwn()
        {
            MESHelper mes = new MESHelper();
            string wifi6, wifi7, wifi, bt, code1, code2, code3, message;
            // Allocation sticks to a serial. SN006 and SN007 receive different Wi-Fi addresses,
            // and asking again for SN006 returns the one it got first, not a new row. Only the
            // wifi output is compared; bt and the codes are overwritten by each call.
            Assert.True(mes.GetAddressRangeByMO("SN006", out wifi6, out bt, out code1, out code2, out code3, out message));
            Assert.True(mes.GetAddressRangeByMO("SN007", out wifi7, out bt, out code1, out code2, out code3, out message));
            Assert.NotEqual(wifi6, wifi7);
            Assert.True(mes.GetAddressRangeByMO("SN006", out wifi, out bt, out code1, out code2, out code3, out message));
            Assert.Equal(wifi6, wifi);

            // The test expects MO1's address pool to be spent after three serials (SN006, SN007,
            // SN008). The fourth, SN009, fails with the message that work order MO1 has no address
            // left to allocate.
            Assert.True(mes.GetAddressRangeByMO("SN008", out wifi, out bt, out code1, out code2, out code3, out message));
            Assert.False(mes.GetAddressRangeByMO("SN009", out wifi, out bt, out code1, out code2, out code3, out message));
            Assert.Equal("工单MO1无可分配的地址", message);
            // An unknown serial yields the message that NOSN belongs to no work order, and the
            // empty check comes before any lookup. Note that this wording differs from the "does
            // not exist" text that the setters and GetMobileAllInfo use for the same serial.
            Assert.False(mes.GetAddressRangeByMO("NOSN", out wifi, out bt, out code1, out code2, out code3, out message));
            Assert.Equal("序列号NOSN未归属工单", message);
            Assert.False(mes.GetAddressRangeByMO("", out wifi, out bt, out code1, out code2, out code3, out message));
            Assert.Equal("SN不能为空", message);
        }

        [Fact]
        public void SetAddressInfo_StoresTheAddressesOnTheSerial()
        {
            MESHelper mes = new MESHelper();
            string wifi, bt, code1, code2, code3, imei1, imei2, meid, netCode, psn, id1, id2, id3, id4, id5, message;
            // The five values are written in order wifi, bt, code1, code2, code3, and the read at
            // 234 must give them back in those same positions.
            Assert.True(mes.SetAddressInfo("SN010", "AA:00:00:00:00:10", "BB:00:00:00:00:10", "X1", "X2", "X3", out message));
            Assert.True(mes.GetMobileAllInfo("SN010", out wifi, out bt, out code1, out code2, out code3, out imei1, out imei2, out meid, out netCode, out psn, out id1, out id2, out id3, out id4, out id5, out message));
            Assert.Equal(new[] { "AA:00:00:00:00:10", "BB:00:00:00:00:10", "X1", "X2", "X3" }, new[] { wifi, bt, code1, code2, code3 });
            Assert.False(mes.SetAddressInfo("NOSN", "", "", "", "", "", out message));
            Assert.Equal("序列号NOSN不存在", message);

            // The server is made to close the helper's shared session after one idle second. The
            // write at 240 must still succeed and leave that field's connection Open, so the
            // helper has to open a working connection instead of reusing the dropped one.
            DropSharedConnection(mes);
            Assert.True(mes.SetAddressInfo("SN010", "AA:00:00:00:00:11", "BB:00:00:00:00:11", "", "", "", out message));
            Assert.Equal(ConnectionState.Open, SharedConnection(mes).State);
        }

        [Fact]
        public void GetMEIOrNetCodeRange_HandsOutPoolRowsByCodeOrInTurn()
        {
            MESHelper mes = new MESHelper();
            string imei1, imei2, meid, netCode, psn, id1, id2, id3, id4, id5, message;
            // With both the IMEI and net-code arguments empty, the serial takes the next pool row
            // in turn. In this test that is the row with NET0001, whose eight codes are checked
            // together.
            Assert.True(mes.GetMEIOrNetCodeRange("SN006", "", "", out imei1, out imei2, out meid, out netCode, out psn, out id1, out id2, out id3, out id4, out id5, out message));
            Assert.Equal(new[] { "861000000000011", "861000000000012", "A1000000000001", "NET0001", "PSN0001", "ID1-1", "ID2-1", "ID3-1" },
                new[] { imei1, imei2, meid, netCode, psn, id1, id2, id3 });
            // The third argument picks the pool row by net code: NET0003 gives the row whose first
            // IMEI is 861000000000031. At 254, the second argument picks by IMEI: 861000000000021
            // gives NET0002.
            Assert.True(mes.GetMEIOrNetCodeRange("SN007", "", "NET0003", out imei1, out imei2, out meid, out netCode, out psn, out id1, out id2, out id3, out id4, out id5, out message));
            Assert.Equal("861000000000031", imei1);
            Assert.True(mes.GetMEIOrNetCodeRange("SN008", "861000000000021", "", out imei1, out imei2, out meid, out netCode, out psn, out id1, out id2, out id3, out id4, out id5, out message));
            Assert.Equal("NET0002", netCode);
            // A repeated request for SN006 returns NET0001 again, so pool rows stick to a serial
            // in the same way addresses do.
            Assert.True(mes.GetMEIOrNetCodeRange("SN006", "", "", out imei1, out imei2, out meid, out netCode, out psn, out id1, out id2, out id3, out id4, out id5, out message));
            Assert.Equal("NET0001", netCode);

            // NET0003 is already held by SN007, so SN009 is refused with a message naming the
            // holder. At 261, an unknown code gets the same "no IMEI or net code left for MO1"
            // text as an empty pool.
            Assert.False(mes.GetMEIOrNetCodeRange("SN009", "", "NET0003", out imei1, out imei2, out meid, out netCode, out psn, out id1, out id2, out id3, out id4, out id5, out message));
            Assert.Equal("IMEI或网标已被序列号SN007使用", message);
            Assert.False(mes.GetMEIOrNetCodeRange("SN009", "", "NET9999", out imei1, out imei2, out meid, out netCode, out psn, out id1, out id2, out id3, out id4, out id5, out message));
            Assert.Equal("工单MO1无可分配的IMEI或网标", message);
            // With NET0001 to NET0003 handed out to SN006, SN008 and SN007, an in-turn request for
            // SN009 is expected to fail. Its message is not checked.
            Assert.False(mes.GetMEIOrNetCodeRange("SN009", "", "", out imei1, out imei2, out meid, out netCode, out psn, out id1, out id2, out id3, out id4, out id5, out message));
            Assert.False(mes.GetMEIOrNetCodeRange("NOSN", "", "", out imei1, out imei2, out meid, out netCode, out psn, out id1, out id2, out id3, out id4, out id5, out message));
            Assert.Equal("序列号NOSN不存在", message);
        }

        [Fact]
        public void SetIMEIInfoAndSetKeyInfo_StoreTheirValuesSideBySide()
        {
            MESHelper mes = new MESHelper();
            string wifi, bt, code1, code2, code3, imei1, imei2, meid, netCode, psn, id1, id2, id3, id4, id5, message;
            // The three IMEI values are written, but only the first two are asserted; they come
            // back as imei1 and imei2.
            Assert.True(mes.SetIMEIInfo("SN009", "862000000000091", "862000000000092", "862000000000093", out message));
            // The keys come back through GetMobileAllInfo as id1, id2 and id3, next to the IMEIs
            // written just before.
            Assert.True(mes.SetKeyInfo("SN009", "KEY1", "KEY2", "KEY3", out message));
            Assert.True(mes.GetMobileAllInfo("SN009", out wifi, out bt, out code1, out code2, out code3, out imei1, out imei2, out meid, out netCode, out psn, out id1, out id2, out id3, out id4, out id5, out message));
            Assert.Equal(new[] { "862000000000091", "862000000000092", "KEY1", "KEY2", "KEY3" }, new[] { imei1, imei2, id1, id2, id3 });
            Assert.False(mes.SetKeyInfo("NOSN", "KEY1", "", "", out message));
            Assert.Equal("序列号NOSN不存在", message);
        }

        [Fact]
        public void GetSNAllInfo_GivesTheSerialsOrderProductAndCodes()
        {
            MESHelper mes = new MESHelper();
            string mo, sale, prod, soft1, soft2, soft3, mat1, mat2, mat3, mat4, mat5, mac, bt, imei1, imei2, imei3, meid, netCode, psn, id1, id2, id3, item1, item2, item3, item4, message;
            Assert.True(mes.GetSNAllInfo("SN005", out mo, out sale, out prod, out soft1, out soft2, out soft3, out mat1, out mat2, out mat3, out mat4, out mat5, out mac, out bt, out imei1, out imei2, out imei3, out meid, out netCode, out psn, out id1, out id2, out id3, out item1, out item2, out item3, out item4, out message));
            // The expected array skips soft2, soft3, mat5, imei2, imei3, meid, psn and the four
            // items. The empty string for mat4 means the read gives "" rather than null for a
            // missing material.
            Assert.Equal(new[] { "MO1", "SO1", "PROD1", "V1.0.3", "MAT-PCB", "MAT-LCD", "MAT-BAT", "", "00:11:22:33:44:05", "00:11:22:33:55:05", "860000000000051", "NET0005", "KEY0005" },
                new[] { mo, sale, prod, soft1, mat1, mat2, mat3, mat4, mac, bt, imei1, netCode, id1 });
            // The linked test serial TSN002 resolves to MO1, as it does in GetRcardMOInfo.
            Assert.True(mes.GetSNAllInfo("TSN002", out mo, out sale, out prod, out soft1, out soft2, out soft3, out mat1, out mat2, out mat3, out mat4, out mat5, out mac, out bt, out imei1, out imei2, out imei3, out meid, out netCode, out psn, out id1, out id2, out id3, out item1, out item2, out item3, out item4, out message));
            Assert.Equal("MO1", mo);
            Assert.False(mes.GetSNAllInfo("NOSN", out mo, out sale, out prod, out soft1, out soft2, out soft3, out mat1, out mat2, out mat3, out mat4, out mat5, out mac, out bt, out imei1, out imei2, out imei3, out meid, out netCode, out psn, out id1, out id2, out id3, out item1, out item2, out item3, out item4, out message));
            Assert.Equal("序列号NOSN不存在", message);
        }
    }
}
